using TelviRia.Models.Bradezo;

namespace TelviRia.Services.Events;

public interface IEventsService
{
    /// <summary>Raised for every event fired, after it is queued in storage.</summary>
    event EventHandler<Event> EventFired;

    /// <summary>Fires an event of the given type at the current GPS fix: queued, then sent when online.</summary>
    Task FireAsync(string eventType, int? workTypePk = null, int? workOrderPk = null, int? workOrderTicketPk = null,
        int? workOrderTicketLocationPk = null);

    /// <summary>Fires events of the given type at the interval its active EventConfig gives, replacing any tracking.</summary>
    Task StartTrackingAsync(string eventType, int? workTypePk = null, int? workOrderPk = null,
        int? workOrderTicketPk = null, int? workOrderTicketLocationPk = null);

    Task StopTrackingAsync();
}
