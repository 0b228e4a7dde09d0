/*
 * Technician record; FullName joins first and last name with a single space, so "Ana" and "Lee"
 * give "Ana Lee".
 */
namespace TelviRia.Models.Domain;

public class Technician
{
    public required string FirstName { get; set; }
    public required string LastName{ get; set; }
    public required string MobileUserName { get; set; }
    public required int TechnicianPK { get; set; }
    public string? LoginEmail { get; set; }
    public string? EmailAddress { get; set; }
    public string FullName => FirstName + " " + LastName;
}
