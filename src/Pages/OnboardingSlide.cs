/*
 * Positional record grouping a slide's step, title, description and image strings, compared by
 * value.
 */
namespace TelviRia.Pages;

public record OnboardingSlide(string Step, string Title, string Description, string Image);
