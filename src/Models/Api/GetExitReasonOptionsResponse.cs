/*
 * Response body: the exit reason options returned by the API.
 */
using TelviRia.Models.Bradezo;

namespace TelviRia.Models.Api;

public class GetExitReasonOptionsResponse : List<ExitReason>
{
}
