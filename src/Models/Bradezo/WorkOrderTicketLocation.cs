/*
 * One location of a ticket: site details, weather, working times, a map point with optional
 * bounds, and its products and images. The Get...Description helpers produce display text.
 * GetLocationDescription and GetLocationTypeDescription ignore their work type and return SiteName
 * and SiteTypeDescription. The size text rounds SiteSize to two places with decimal.Round's
 * default to-even rule, so 2.345 becomes "2.34" and 2.355 becomes "2.36"; a null size gives null.
 * The unit of measure comes from the ticket, not the location.
 */
namespace TelviRia.Models.Bradezo;

public class WorkOrderTicketLocation
{
    public int WorkOrderTicketLocationPk { get; set; }
    public string? WorkingStatus { get; set; }
    public DateTime? StartDateTime { get; set; }
    public DateTime? EndDateTime { get; set; }
    public decimal? Temperature { get; set; }
    public decimal? WindSpeed { get; set; }
    public int? PercipitationPk { get; set; }
    public int? WindDirectionPk { get; set; }
    public int? ProblemPk { get; set; }
    public string? SiteName { get; set; }
    public int? SiteTypePk { get; set; }
    public string? SiteTypeDescription { get; set; }
    public decimal? SiteSize { get; set; }
    public bool? IsIrrigationSite { get; set; }
    public bool? IsEndangerdSpeciesSite { get; set; }
    public double Latitude { get; set; }
    public double Longitude { get; set; }
    public string? MobileLink { get; set; }
    public string? FileName { get; set; }
    /// <summary>
    /// The south-west and north-east corners give a bounding box; each is nullable, so a location
    /// may have none.
    /// </summary>
    public double? SouthWestLatitude { get; set; }
    public double? SouthWestLongitude { get; set; }
    public double? NorthEastLatitude { get; set; }
    public double? NorthEastLongitude { get; set; }
    public bool IsUploaded { get; set; }
    public List<WorkOrderTicketLocationProduct> WorkOrderTicketLocationProducts { get; set; } = [];
    public List<WorkOrderTicketLocationImage> WorkOrderTicketLocationImages { get; set; } = [];

    /// <summary>
    /// The work type argument is not read; the result is SiteName as it stands.
    /// </summary>
    public string? GetLocationDescription(int workTypePk) => SiteName;

    public string? GetLocationTypeDescription(int workTypePk) => SiteTypeDescription;

    // Work type 4 is measured in locations (see the ticket's allocated quantity), so each location counts as one.
    public string? GetLocationSizeDescription(WorkOrderTicket ticket) =>
        ticket.WorkTypePk == 4 ? "1" : SiteSize is { } size ? decimal.Round(size, 2).ToString() : null;

    /// <summary>
    /// The work order argument is not read; every location of a ticket gets that ticket's unit.
    /// </summary>
    public string? GetLocationUoMDescription(WorkOrder workOrder, WorkOrderTicket ticket) =>
        ticket.AllocatedQuantityUnitOfMeasure;
}
