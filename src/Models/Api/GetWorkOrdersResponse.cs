/*
 * Response body: the work orders returned for the requested date and technician.
 */
using TelviRia.Models.Bradezo;

namespace TelviRia.Models.Api;

public class GetWorkOrdersResponse : List<WorkOrder>
{
}
