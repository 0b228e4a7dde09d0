using System.Collections.ObjectModel;
using TelviRia.Models.Domain;
using TelviRia.Models.Bradezo;

namespace TelviRia.Services.Storage;

/// <summary>
/// Persistence service for storing/retrieving app state.
/// </summary>
public interface IStorageService : System.ComponentModel.INotifyPropertyChanged
{
    /// <summary>
    /// Current technician.
    /// </summary>
    Technician? Technician { get; set; }

    /// <summary>
    /// Active work orders.
    /// </summary>
    ObservableCollection<WorkOrder> WorkOrders { get; set; }

    /// <summary>
    /// Exit reason lookup options.
    /// </summary>
    List<ExitReason> ExitReasonOptions { get; set; }

    /// <summary>
    /// Precipitation lookup options.
    /// </summary>
    List<Precipitation> PrecipitationOptions { get; set; }

    /// <summary>
    /// Wind direction lookup options.
    /// </summary>
    List<WindDirection> WindDirectionOptions { get; set; }

    /// <summary>
    /// Problem lookup options.
    /// </summary>
    List<Problem> ProblemOptions { get; set; }

    /// <summary>
    /// Event configuration.
    /// </summary>
    List<EventConfig> EventConfigs { get; set; }

    /// <summary>
    /// Unsent events queue.
    /// </summary>
    List<Event> Events { get; set; }

    /// <summary>
    /// Raised while a sign-in is in progress.
    /// </summary>
    bool IsBusy { get; set; }

    /// <summary>
    /// Persists work orders.
    /// </summary>
    Task SaveWorkOrders();

    /// <summary>
    /// Persists the events queue (e.g. after events were marked uploaded).
    /// </summary>
    Task SaveEvents();

    /// <summary>
    /// Removes a technician's record, the work orders and that technician's events.
    /// </summary>
    Task DeleteTechnicianAsync(int technicianPK);

    /// <summary>
    /// Adds event to Events queue.
    /// </summary>
    void AddEvent(Event evt);

    /// <summary>
    /// Clears all stored data.
    /// </summary>
    void Clear();

    /// <summary>
    /// Sends backup email with debug logs and unsent events.
    /// </summary>
    Task EmailBackup();
}
