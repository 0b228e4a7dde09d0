/*
 * Request body identifying a technician by the EntraObjectID string it carries.
 */
namespace TelviRia.Models.Api;

public class GetTechnicianRequest
{
    public required string EntraObjectID { get; set; }
}
