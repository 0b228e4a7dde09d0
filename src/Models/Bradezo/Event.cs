/*
 * Describes one technician event: a type key, optional work order and location links, a position
 * fix, audit fields and an upload flag. The TYPE_ constants supply the type keys. Timestamp
 * defaults to the creation time in UTC. ToString writes every field for logging.
 */
namespace TelviRia.Models.Bradezo;

public class Event
{
    /// <summary>
    /// Intended values for EventTypePK; because that property is a plain string, it is not limited
    /// to these.
    /// </summary>
    public const string TYPE_LOGIN = "login";
    public const string TYPE_LOGOUT = "logout";
    public const string TYPE_STARTJOB = "startjob";
    public const string TYPE_ENDJOB = "endjob";
    public const string TYPE_STARTSITE = "startsite";
    public const string TYPE_ENDSITE = "endsite";
    public const string TYPE_TRACKTRAVEL = "tracktravel";
    public const string TYPE_TRACKJOB = "trackjob";
    public const string TYPE_TRACKSITE = "tracksite";
    public const string TYPE_SMARTFLOW = "smartflow";
    public const string TYPE_TREATMENT = "treatment";
    public const string TYPE_AQUAFLOW = "aquaflow";
    public const string TYPE_AQUAFLOW2 = "aquaflow2";

    /// <summary>
    /// Init-only, so an event's type cannot change after construction; it must be set together with
    /// TechnicianPK.
    /// </summary>
    public required string EventTypePK { get; init; }
    public required int TechnicianPK { get; set; }
    public string? DeviceId { get; set; }
    public int? WorkOrderTicketPK { get; set; }
    public int? WorkOrderTicketLocationPK { get; set; }
    /// <summary>
    /// Read from the clock in UTC when the object is built, unless an object initializer supplies a
    /// value.
    /// </summary>
    public DateTime Timestamp { get; init; } = DateTime.UtcNow;
    /// <summary>
    /// The position fields are init-only and may stay null.
    /// </summary>
    public double? Latitude { get; init; }
    public double? Longitude { get; init; }
    public double? Accuracy { get; init; }
    public double? Altitude { get; init; }
    public double? Bearing { get; init; }
    public double? Speed { get; init; }
    public string? ModifiedBy { get; set; }
    public DateTimeOffset? ModifiedDate { get; set; }
    public string? CreatedBy { get; set; }
    public DateTimeOffset? CreatedDate { get; set; }

    /// <summary>
    /// New events start as false; because the property is nullable, a caller or deserializer can
    /// still set it to null.
    /// </summary>
    public bool? IsUploaded { get; set; } = false;

    /// <summary>
    /// Builds a multi-line raw string that names each field. Null values print as the word "null".
    /// Timestamp uses the "O" round-trip format, which ends in Z for a UTC time.
    /// </summary>
    public override string ToString()
    {
        return
            $"""
            Event[
                EventTypePK={EventTypePK},
                TechnicianPK={TechnicianPK},
                DeviceId={DeviceId ?? "null"},
                WorkOrderTicketPK={WorkOrderTicketPK?.ToString() ?? "null"},
                WorkOrderTicketLocationPK={WorkOrderTicketLocationPK?.ToString() ?? "null"},
                Timestamp={Timestamp:O},
                Latitude={Latitude?.ToString() ?? "null"},
                Longitude={Longitude?.ToString() ?? "null"},
                Accuracy={Accuracy?.ToString() ?? "null"},
                Altitude={Altitude?.ToString() ?? "null"},
                Bearing={Bearing?.ToString() ?? "null"},
                Speed={Speed?.ToString() ?? "null"}
                CreatedBy={CreatedBy?.ToString() ?? "null"}
                CreatedDate={CreatedDate?.ToString() ?? "null"}
                ModifiedBy={ModifiedBy?.ToString() ?? "null"}
                ModifiedDate={ModifiedDate?.ToString() ?? "null"}
            ]
            """;
    }
}
