/*
 * Settings for one event type: its key and name, an optional work type, an interval and an active
 * flag. ToString lists these one per line, separated by CRLF breaks.
 */
namespace TelviRia.Models.Bradezo;

public class EventConfig
{
    /// <summary>
    /// An integer key here, whereas Event holds its type as a string.
    /// </summary>
    public required int EventTypePk { get; set; }
    public required string EventType { get; set; }
    public int? WorkTypePk { get; set; }
    public required int Interval { get; set; }
    public required bool IsActive { get; set; }

    public override string ToString()
    {
        return $"{nameof(EventConfig)}[\r\n" +
               $"    EventTypePK={EventTypePk},\r\n" +
               $"    {nameof(EventType)}={EventType},\r\n" +
               $"    {nameof(WorkTypePk)}={WorkTypePk},\r\n" +
               $"    {nameof(Interval)}={Interval},\r\n" +
               $"    {nameof(IsActive)}={IsActive},\r\n]";
    }
}
