/*
 * Map pin: its position, label and address, plus an optional look (type, rotation, flat, anchor)
 * and a click command. ResourcePath turns the type into a drawable name and is null when no type
 * is set.
 */
using System.Windows.Input;

namespace TelviRia.Models.Domain;

public class CustomPin
{
    public Location Location { get; set; }
    public string? Label { get; set; }
    public string? Address { get; set; }
    public CustomPinType? PinType { get; set; }
    public float? Rotation { get; set; }
    public bool? IsFlat { get; set; }
    public (float U, float V)? Anchor { get; set; }
    public ICommand? OnClicked { get; set; }

    // Name of the platform drawable for the pin type, e.g. "pin_greenarrow".
    public string? ResourcePath => PinType is { } type ? $"pin_{type.ToString().ToLowerInvariant()}" : null;
}
