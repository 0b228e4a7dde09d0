/*
 * Response body: a list of technician objects returned by the API.
 */
using TelviRia.Models.Bradezo;

namespace TelviRia.Models.Api;

public class GetTechnicianResponse : List<TechnicianObject>
{
}
