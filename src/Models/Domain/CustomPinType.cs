/*
 * Pin colours; each name, lowercased after "pin_", forms CustomPin.ResourcePath.
 */
namespace TelviRia.Models.Domain;

public enum CustomPinType
{
    Blue,
    Green,
    Orange,
    Purple,
    Yellow,
    GreenArrow
}
