/*
 * Photo attached to a ticket location as raw bytes, with comments, a flag for external reports,
 * and who modified it and when.
 */
namespace TelviRia.Models.Bradezo;

public class WorkOrderTicketLocationImage
{
    public int? WorkOrderTicketLocationImagePk { get; set; }
    public int WorkOrderTicketLocationPk { get; set; }
    public byte[]? Image { get; set; }
    public bool? IsIncludeOnExternalReports { get; set; }
    public string? Comments { get; set; }
    public string? ModifiedBy { get; set; }
    public DateTime ModifiedDate { get; set; }
}
