/*
 * Customer, supervisor and technician details tied to one ticket by WorkOrderTicketPK, spelled
 * with an upper-case K unlike the Pk used by the other models. Every field is a nullable string,
 * so a missing detail is null rather than empty.
 */
namespace TelviRia.Models.Bradezo;

public class WorkOrderSnapshot
{
    public int WorkOrderTicketPK { get; set; }
    public string? CustomerName { get; set; }
    public string? CustomerSite { get; set; }
    public string? CustomerSiteName { get; set; }
    public string? SupervisorFirstName { get; set; }
    public string? SupervisorLastName { get; set; }
    public string? SupervisorPhoneNo { get; set; }
    public string? CustomerAddressLine1 { get; set; }
    public string? CustomerAddressLine2 { get; set; }
    public string? CustomerPermit { get; set; }
    public string? PrimaryTechnician { get; set; }
    public string? PrimaryLicense { get; set; }
    public string? SecondaryTechnician { get; set; }
    public string? SecondaryLicense { get; set; }
}
