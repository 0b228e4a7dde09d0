/*
 * Request body built from one WorkOrderTicketLocation by copying its fields through
 * primary-constructor initializers. Each value is read once, when the request is constructed, so
 * later changes to the source location do not reach an existing request. Only the scalar fields
 * are copied: IsUploaded and the product and image lists are not part of this body. The properties
 * stay settable, so a caller can adjust a value after construction.
 */
using TelviRia.Models.Bradezo;

namespace TelviRia.Models.Api;

public class PutWorkOrderTicketLocationRequest(WorkOrderTicketLocation location)
{
    public int WorkOrderTicketLocationPk { get; set; } = location.WorkOrderTicketLocationPk;
    public string? WorkingStatus { get; set; } = location.WorkingStatus;
    public DateTime? StartDateTime { get; set; } = location.StartDateTime;
    public DateTime? EndDateTime { get; set; } = location.EndDateTime;
    public decimal? Temperature { get; set; } = location.Temperature;
    public decimal? WindSpeed { get; set; } = location.WindSpeed;
    /// <summary>
    /// Names follow WorkOrderTicketLocation member for member, including the spellings
    /// PercipitationPk and IsEndangerdSpeciesSite.
    /// </summary>
    public int? PercipitationPk { get; set; } = location.PercipitationPk;
    public int? WindDirectionPk { get; set; } = location.WindDirectionPk;
    public int? ProblemPk { get; set; } = location.ProblemPk;
    public string? SiteName { get; set; } = location.SiteName;
    public int? SiteTypePk { get; set; } = location.SiteTypePk;
    public string? SiteTypeDescription { get; set; } = location.SiteTypeDescription;
    public decimal? SiteSize { get; set; } = location.SiteSize;
    public bool? IsIrrigationSite { get; set; } = location.IsIrrigationSite;
    public bool? IsEndangerdSpeciesSite { get; set; } = location.IsEndangerdSpeciesSite;
    /// <summary>
    /// Unlike the corner values below, latitude and longitude are not nullable, so every request
    /// carries a value for both.
    /// </summary>
    public double Latitude { get; set; } = location.Latitude;
    public double Longitude { get; set; } = location.Longitude;
    public string? MobileLink { get; set; } = location.MobileLink;
    public string? FileName { get; set; } = location.FileName;
    /// <summary>
    /// The two corners are nullable; a location without bounds is copied with all four as null.
    /// </summary>
    public double? SouthWestLatitude { get; set; } = location.SouthWestLatitude;
    public double? SouthWestLongitude { get; set; } = location.SouthWestLongitude;
    public double? NorthEastLatitude { get; set; } = location.NorthEastLatitude;
    public double? NorthEastLongitude { get; set; } = location.NorthEastLongitude;
}
