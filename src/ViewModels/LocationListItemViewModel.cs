/*
 * Presents one work order ticket location as a list row, reading its values from the wrapped model
 * together with its work order and ticket. The style key comes from the two site flags, and the
 * status text and pill colour come from the working status string. The descriptions come from
 * model helper methods, keyed by the ticket's work type or given the ticket and work order.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using TelviRia.Models.Bradezo;
using TelviRia.XamlConverters;
using TelviRia.Resources.Strings;

namespace TelviRia.ViewModels;

#nullable enable

public class LocationListItemViewModel(
    WorkOrderTicketLocation model,
    WorkOrder workOrder,
    WorkOrderTicket ticket
    ) : ObservableObject
{
    private readonly WorkOrderTicketLocation _model = model;
    private readonly WorkOrder _workOrder = workOrder;
    private readonly WorkOrderTicket _ticket = ticket;

    /// <summary>
    /// These are public fields copied once at construction, so later model changes do not reach
    /// them, unlike the computed properties below.
    /// </summary>
    public double Latitude = model.Latitude;
    public double Longitude = model.Longitude;

    public WorkOrderTicketLocation Model => _model;

    #region Location

    /// <summary>
    /// Null flags count as false. Irrigation alone, endangered alone and both each map to their own
    /// key, and neither gives null.
    /// </summary>
    public LocationListItemStyleKey? BackgroundStyleResourceKey
    {
        get
        {
            bool isIrrigation = _model.IsIrrigationSite ?? false;
            bool isEndangered = _model.IsEndangerdSpeciesSite ?? false;
            if (isIrrigation && !isEndangered)
            {
                return LocationListItemStyleKey.Irrigation;
            }
            if (!isIrrigation && isEndangered)
            {
                return LocationListItemStyleKey.Endangered;
            }
            if (isIrrigation && isEndangered)
            {
                return LocationListItemStyleKey.IrrigationEndangered;
            }
            return null;
        }
    }

    public int PK => _model.WorkOrderTicketLocationPk;

    public string? Description => _model.GetLocationDescription(_ticket.WorkTypePk);
    /// <summary>
    /// The status "NotStarted" hides the pill: Status is null and StatusVisible is false.
    /// </summary>
    public string? Status => _model.WorkingStatus == "NotStarted" ? null : _model.WorkingStatus;
    public bool StatusVisible => _model.WorkingStatus != "NotStarted";
    /// <summary>
    /// "Incomplete" gives orange; any other status gives green.
    /// </summary>
    public Color StatusPillColor => _model.WorkingStatus == "Incomplete" ? Color.FromArgb("#E07810") : Color.FromArgb("#00A651");
    public string? SiteType => _model.GetLocationTypeDescription(_ticket.WorkTypePk);
    public string? SiteSize => _model.GetLocationSizeDescription(_ticket);
    public string? Units => _model.GetLocationUoMDescription(_workOrder, _ticket);


    #endregion
}
