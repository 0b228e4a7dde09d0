/*
 * Pairs a technician key with a required nested object that holds the optional first and last
 * name.
 */
namespace TelviRia.Models.Bradezo;

public class TechnicianObject
{
    public int TechnicianPk { get; set; }
    public required TechnicianObjectUserNavigation UserPkNavigation { get; set; }
}

public class TechnicianObjectUserNavigation
{
    public string? FirstName { get; set; }
    public string? LastName { get; set; }
}
