/*
 * Lookup entry for a precipitation option, with a key, description and active flag.
 */
namespace TelviRia.Models.Bradezo;

public class Precipitation
{
    public required int PercipitationPk { get; set; }

    public required string Description { get; set; }

    public required bool IsActive { get; set; }
}
