/*
 * Request body built from one WorkOrderTicket by copying its fields once, at construction.
 * Instructions, ServiceDescription, IsUploaded and the location list are not copied, so a ticket's
 * locations are not part of this body; PutWorkOrderTicketLocationRequest covers a single location.
 * The properties stay settable after construction.
 */
using TelviRia.Models.Bradezo;

namespace TelviRia.Models.Api;

public class PutWorkOrderTicketRequest(WorkOrderTicket ticket)
{
    public int WorkOrderTicketPk { get; set; } = ticket.WorkOrderTicketPk;
    public int WorkOrderPk { get; set; } = ticket.WorkOrderPk;
    public int WorkTypePk { get; set; } = ticket.WorkTypePk;
    public string? WorkOrderNumber { get; set; } = ticket.WorkOrderNumber;
    public string? JobStatus { get; set; } = ticket.JobStatus;
    public DateTimeOffset? JobTimeStamp { get; set; } = ticket.JobTimeStamp;
    public DateTimeOffset? JobTimestampEnd { get; set; } = ticket.JobTimestampEnd;
    public string? Comments { get; set; } = ticket.Comments;
    public string? SiteName { get; set; } = ticket.SiteName;
    public decimal? AllocatedQuantity { get; set; } = ticket.AllocatedQuantity;
    public string? AllocatedQuantityUnitOfMeasure { get; set; } = ticket.AllocatedQuantityUnitOfMeasure;
    public bool IsEndangeredSpecies { get; set; } = ticket.IsEndangeredSpecies;
    public string? EndangeredSpeciesInstruction { get; set; } = ticket.EndangeredSpeciesInstruction;
    public bool IsLandingRateRequired { get; set; } = ticket.IsLandingRateRequired;
    public int? LandingRateCount { get; set; } = ticket.LandingRateCount;
}
