/*
 * Runs a first-run walkthrough as a carousel of slides and closes itself when the user finishes.
 * ShouldShow reads a saved flag, and every way out (Next on the last slide, Skip, or the back
 * button) goes through CompleteOnboarding. That method saves the flag before popping the modal
 * page, so the walkthrough is not offered again.
 */
using Microsoft.Maui.Storage;

namespace TelviRia.Pages;

public partial class OnboardingPage : ContentPage
{
    /// <summary>
    /// Changing this key shows the walkthrough again to users who finished it, because a missing
    /// key reads as false.
    /// </summary>
    const string PreferenceKey = "onboarding_v1_complete";

    public static bool ShouldShow()
        => !Preferences.Default.Get(PreferenceKey, false);

    static void MarkComplete()
        => Preferences.Default.Set(PreferenceKey, true);

    public List<OnboardingSlide> Slides { get; } = new()
    {
        new(
            Step:        "WELCOME",
            Title:       "TelviRia",
            Description: "Minovio Environmental's field service app for managing daily work orders, recording section data, and syncing with the office — online or offline.",
            Image:       "minovio_mark.png"),

        new(
            Step:        "STEP 1 OF 3",
            Title:       "Sync Your Work Orders",
            Description: "Tap the Sync button to download today's assigned work orders. The green badge means uploaded; orange means data is still waiting to send.",
            Image:       "ob_sync.png"),

        new(
            Step:        "STEP 2 OF 3",
            Title:       "Fill Out Each Section",
            Description: "Open a work order, then tap a section to enter start/end mileage, temperature, wind speed, precipitation, wind direction, and product usage.",
            Image:       "ob_sections.png"),

        new(
            Step:        "STEP 3 OF 3",
            Title:       "Complete the Ticket",
            Description: "After all sections are done, tap Complete on the ticket. You'll confirm travel miles and end time — then data uploads immediately if you're online.",
            Image:       "ob_complete.png"),
    };

    public OnboardingPage()
    {
        InitializeComponent();
        // Binding to the page itself lets the XAML read Slides directly.
        BindingContext = this;
    }

    // The page is kept by the work orders page: each opening starts again from the first slide.
    protected override void OnAppearing()
    {
        base.OnAppearing();
        Carousel.Position = 0;
    }

    protected override bool OnBackButtonPressed()
    {
        CompleteOnboarding();
        // Returning true suppresses the default back navigation, and the page is closed by
        // CompleteOnboarding instead, so leaving by back counts as finishing.
        return true;
    }

    void OnPositionChanged(object? sender, PositionChangedEventArgs e)
    {
        // With four slides the last index is 3, so at that position the button reads "Get Started"
        // and Skip is hidden.
        bool isLast = e.CurrentPosition == Slides.Count - 1;
        NextButton.Text      = isLast ? "Get Started" : "Next";
        SkipButton.IsVisible = !isLast;
    }

    void OnNextTapped(object? sender, EventArgs e)
    {
        if (Carousel.Position < Slides.Count - 1)
            Carousel.Position++;
        else
            CompleteOnboarding();
    }

    void OnSkipTapped(object? sender, EventArgs e)
        => CompleteOnboarding();

    void CompleteOnboarding()
    {
        MarkComplete();
        // The pop is not awaited, but the flag has already been saved by then.
        _ = Navigation.PopModalAsync(animated: false);
    }
}
