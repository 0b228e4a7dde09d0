/*
 * One ticket of a work order: job status and timestamps, comments, allocated quantity and its
 * unit, endangered-species and landing-rate settings, and its locations. Instructions and
 * ServiceDescription exist here but are not copied into PutWorkOrderTicketRequest.
 */
namespace TelviRia.Models.Bradezo;

public class WorkOrderTicket
{
    public int WorkOrderTicketPk { get; set; }
    public int WorkOrderPk { get; set; }
    public int WorkTypePk { get; set; }
    public string? WorkOrderNumber { get; set; }
    public string? JobStatus { get; set; }
    public DateTimeOffset? JobTimeStamp { get; set; }
    public DateTimeOffset? JobTimestampEnd { get; set; }
    public string? Comments { get; set; }
    public string? Instructions { get; set; }
    public string? ServiceDescription { get; set; }
    public string? SiteName { get; set; }
    public decimal? AllocatedQuantity { get; set; }
    public string? AllocatedQuantityUnitOfMeasure { get; set; }
    public bool IsEndangeredSpecies { get; set; }
    public string? EndangeredSpeciesInstruction { get; set; }
    public bool IsLandingRateRequired { get; set; }
    public int? LandingRateCount { get; set; }
    public bool IsUploaded { get; set; }
    /// <summary>
    /// Starts as an empty list, which WorkOrder.Locations relies on when it flattens every ticket's
    /// list.
    /// </summary>
    public List<WorkOrderTicketLocation> WorkOrderTicketLocations { get; set; } = [];
}
