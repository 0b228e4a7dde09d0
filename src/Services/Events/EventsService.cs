/*
 * Records technician events stamped with the current location. Each event is queued in storage,
 * announced through EventFired, and then sent to the API when online; a failed send leaves it
 * queued. Tracking repeats one event type on a background loop, at the interval the event configs
 * give, and starts the geolocation service at that interval. Only one loop is held in _tracking,
 * and starting a new one first stops the old one.
 */
using TelviRia.Models.Bradezo;
using TelviRia.Services.Api;
using TelviRia.Services.Geolocation;
using TelviRia.Services.Storage;
using TelviRia.ViewModels;

namespace TelviRia.Services.Events;

public class EventsService : IEventsService
{
    private readonly IGeolocationService _geolocationService;
    private readonly IStorageService _storageService;
    private readonly IApiService _apiService;
    private CancellationTokenSource? _tracking;

    public event EventHandler<Event>? EventFired;

    public EventsService(IGeolocationService geolocationService, IStorageService storageService, IApiService apiService)
    {
        _geolocationService = geolocationService;
        _storageService = storageService;
        _apiService = apiService;
    }

    public async Task FireAsync(string eventType, int? workTypePk = null, int? workOrderPk = null,
        int? workOrderTicketPk = null, int? workOrderTicketLocationPk = null)
    {
        // Events belong to the signed-in technician; after sign-out there is nobody to record them for.
        if (_storageService.Technician is not { } technician)
            return;

        // A fresh fix is preferred. When GetCurrentAsync gives null, the last known fix is used,
        // and when both are null the event is still recorded without coordinates.
        var fix = await _geolocationService.GetCurrentAsync() ?? _geolocationService.LastKnown;
        var evt = new Event
        {
            EventTypePK = eventType,
            TechnicianPK = technician.TechnicianPK,
            WorkOrderTicketPK = workOrderTicketPk,
            WorkOrderTicketLocationPK = workOrderTicketLocationPk,
            Latitude = fix?.Latitude,
            Longitude = fix?.Longitude,
            Accuracy = fix?.Accuracy,
            Altitude = fix?.Altitude,
            Bearing = fix?.Course,
            Speed = fix?.Speed
        };

        // The event is queued before any send, so it is kept when the device is offline or the
        // send throws.
        _storageService.AddEvent(evt);
        EventFired?.Invoke(this, evt);

        if (!NetworkServiceViewModel.IsOnline)
            return;

        try
        {
            await _apiService.SendEventAsync(evt);
            await _storageService.SaveEvents();
        }
        catch (Exception)
        {
            // Stays queued unsent; the next sync (IWorkOrderQueryService.UploadTickets) sends it.
        }
    }

    public async Task StartTrackingAsync(string eventType, int? workTypePk = null, int? workOrderPk = null,
        int? workOrderTicketPk = null, int? workOrderTicketLocationPk = null)
    {
        // This runs first so that a type with no active interval still ends the previous tracking.
        await StopTrackingAsync();

        var interval = GetTrackingInterval(_storageService.EventConfigs, eventType, workTypePk);
        if (interval == null)
            return;

        // The loop keeps its own token, so a later StopTrackingAsync that clears _tracking still
        // cancels this loop.
        var tracking = _tracking = new CancellationTokenSource();
        await _geolocationService.StartAsync(intervalSeconds: interval.Value);

        // Not awaited. The loop waits first and then fires, so the first event comes one interval
        // after the start, and it runs until cancelled.
        _ = TrackAsync(tracking.Token);

        async Task TrackAsync(CancellationToken token)
        {
            try
            {
                while (true)
                {
                    await Task.Delay(TimeSpan.FromSeconds(interval.Value), token);
                    await FireAsync(eventType, workTypePk, workOrderPk, workOrderTicketPk, workOrderTicketLocationPk);
                }
            }
            catch (OperationCanceledException) { }
        }
    }

    public async Task StopTrackingAsync()
    {
        if (_tracking == null)
            return;

        _tracking.Cancel();
        _tracking = null;
        await _geolocationService.StopAsync();
    }

    /// <summary>
    /// Seconds between tracking events of a type: from the active config of that type for the work type,
    /// else the one for all work types; null when there is none or it is inactive.
    /// </summary>
    private static int? GetTrackingInterval(IEnumerable<EventConfig>? configs, string eventType, int? workTypePk)
    {
        // Configs for the exact work type sort ahead of the all-types ones. Example: with config A
        // for work type 3 (interval 30) and config B for all types (interval 60), work type 3
        // gives 30 and work type 5 gives 60. If A is inactive, work type 3 gives null rather than
        // B's 60.
        var config = configs?
            .Where(c => c.EventType == eventType && (c.WorkTypePk == null || c.WorkTypePk == workTypePk))
            .OrderBy(c => c.WorkTypePk == null)
            .FirstOrDefault();

        return config is { IsActive: true, Interval: > 0 } ? config.Interval : null;
    }
}
