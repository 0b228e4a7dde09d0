/*
 * Lookup entry for a problem, linked to one work type through WorkTypePk, with a description and
 * an active flag.
 */
namespace TelviRia.Models.Bradezo;

public class Problem
{
    public required int ProblemPk { get; set; }

    public required string Description { get; set; }

    public required int WorkTypePk { get; set; }

    public required bool IsActive { get; set; }
}
