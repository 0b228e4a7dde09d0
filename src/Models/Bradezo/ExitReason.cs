/*
 * Lookup entry for an exit reason, with a key, a description and an active flag.
 */
using System.Text.Json.Serialization;

namespace TelviRia.Models.Bradezo;

public class ExitReason
{
    public required int ExitReasonPk { get; set; }

    /// <summary>
    /// System.Text.Json reads and writes this property under the JSON name "exitReason1".
    /// </summary>
    [JsonPropertyName("exitReason1")]
    public required string Description { get; set; }

    public required bool IsActive { get; set; }
}
