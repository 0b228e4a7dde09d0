/*
 * Image placed on the map within a south-west and north-east corner pair.
 */
namespace TelviRia.Models.Domain;

public class CustomMapOverlay
{
    public ImageSource Image { get; set; }
    public (Location SouthWest, Location NorthEast) Bounds { get; set; }
}
