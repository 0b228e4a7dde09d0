/*
 * Response body: the precipitation options returned by the API.
 */
using TelviRia.Models.Bradezo;

namespace TelviRia.Models.Api;

public class GetPrecipitationOptionsResponse : List<Precipitation>
{
}
