/*
 * Response body: the problem options returned for the requested work types.
 */
using TelviRia.Models.Bradezo;

namespace TelviRia.Models.Api;

public class GetProblemOptionsResponse : List<Problem>
{
}
