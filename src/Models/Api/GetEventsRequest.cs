/*
 * Request body listing the work order ticket keys to fetch events for.
 */
using TelviRia.Models.Bradezo;

namespace TelviRia.Models.Api;

public class GetEventsRequest
{
    public required List<int> WorkOrderTicketPKs { get; set; }
}
