/*
 * Request for work orders by service date and technician key; IncludeImages defaults to false.
 */
namespace TelviRia.Models.Api;

public class GetWorkOrdersRequest
{
    public required string ServiceDate { get; set; }
    public required int TechnicianPK { get; set; }
    public bool IncludeImages { get; set; } = false;
}
