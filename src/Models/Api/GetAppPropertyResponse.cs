/*
 * Response body: the list of app properties returned by the API.
 */
using TelviRia.Models.Bradezo;

namespace TelviRia.Models.Api;

public class GetAppPropertyResponse : List<AppProperty>
{
}
