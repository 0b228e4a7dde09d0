/*
 * Response body: the events returned for the requested work order tickets.
 */
using TelviRia.Models.Bradezo;

namespace TelviRia.Models.Api;

public class GetEventsResponse : List<Event>
{
}
