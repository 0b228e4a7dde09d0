/*
 * Work order holding its tickets, snapshots and commutes. Locations flattens every ticket's
 * location list into a new list on each read and is excluded from JSON.
 */
using System.Text.Json.Serialization;

namespace TelviRia.Models.Bradezo;

public class WorkOrder
{
    public int WorkOrderPk { get; set; }
    public List<WorkOrderTicket> WorkOrderTickets { get; set; } = [];
    public List<WorkOrderSnapshot> WorkOrderSnapShots { get; set; } = [];
    public List<WorkOrderCommute> WorkOrderCommutes { get; set; } = [];

    [JsonIgnore]
    public List<WorkOrderTicketLocation> Locations =>
        WorkOrderTickets.SelectMany(t => t.WorkOrderTicketLocations).ToList();
}
