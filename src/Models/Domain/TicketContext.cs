/*
 * Bundles a work order, one of its tickets and a snapshot, all required and set once. The location
 * variant adds a Location that can be reassigned later.
 */
using TelviRia.Models.Bradezo;

namespace TelviRia.Models.Domain;

public class TicketContext
{
    public required WorkOrder WorkOrder { get; init; }
    public required WorkOrderTicket Ticket { get; init; }
    public required WorkOrderSnapshot Snapshot { get; init; }
}

public class TicketLocationContext : TicketContext
{
    public required WorkOrderTicketLocation Location { get; set; }
}
