/*
 * Request body built from a ticket location image by copying its fields once, at construction. The
 * Image array is shared by reference, not cloned, so changing its bytes affects both objects.
 */
using TelviRia.Models.Bradezo;

namespace TelviRia.Models.Api;

public class PostWorkOrderTicketLocationImageRequest(WorkOrderTicketLocationImage image)
{
    public int WorkOrderTicketLocationPk { get; set; } = image.WorkOrderTicketLocationPk;
    public byte[]? Image { get; set; } = image.Image;
    public bool? IsIncludeOnExternalReports { get; set; } = image.IsIncludeOnExternalReports;
    public string? Comments { get; set; } = image.Comments;
    public string? ModifiedBy { get; set; } = image.ModifiedBy;
    public DateTime ModifiedDate { get; set; } = image.ModifiedDate;
}
