/*
 * Response body: the wind direction options returned by the API.
 */
using TelviRia.Models.Bradezo;

namespace TelviRia.Models.Api;

public class GetWindDirectionOptionsResponse : List<WindDirection>
{
}
