/*
 * Response holding the minimum version string, empty until a value is set.
 */
namespace TelviRia.Models.Api;

public class GetMinimumVersionResponse
{
    public string MinimumVersion { get; set; } = string.Empty;
}
