/*
 * Odometer start and end miles for one work order ticket; the commute's own key is nullable.
 */
namespace TelviRia.Models.Bradezo;

public class WorkOrderCommute
{
    public int? WorkOrderCommutePk { get; set; }
    public int WorkOrderTicketPk { get; set; }
    public double StartMiles { get; set; }
    public double EndMiles { get; set; }
}
