/*
 * Request body listing the work type keys to fetch problem options for.
 */
namespace TelviRia.Models.Api;

public class GetProblemOptionsRequest
{
    public required List<int> WorkTypePKs { get; set; }
}
