/*
 * Lookup entry for a wind direction, with a key, description and active flag.
 */
namespace TelviRia.Models.Bradezo;

public class WindDirection
{
    public required int WindDirectionPk { get; set; }

    public required string Description { get; set; }

    public required bool IsActive { get; set; }
}
