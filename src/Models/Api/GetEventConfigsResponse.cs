using TelviRia.Models.Bradezo;

namespace TelviRia.Models.Api;

public class GetEventConfigsResponse : List<EventConfig>
{
}
