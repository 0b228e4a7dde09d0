/*
 * Answers lookups and upload requests over the work orders and events held by the storage service,
 * reading its live collections on every call rather than keeping its own copy. Lookups scan work
 * orders in order and return the first ticket or location whose key matches when compared as text,
 * bundled with its work order and that ticket's snapshot. Unsent data is anything past NotStarted
 * that is not marked uploaded, plus every event not marked uploaded. Uploading sends events first,
 * then, per ticket, its locations, its commutes and the ticket itself.
 */
using System.Linq;
using TelviRia.Models.Domain;
using TelviRia.Services.Api;
using TelviRia.Services.Storage;

namespace TelviRia.Services.WorkOrderQuery;

/// <summary>
/// Implementation of IWorkOrderQueryService.
/// Encapsulates data traversal and lookup logic for work order data.
/// </summary>
public class WorkOrderQueryService : IWorkOrderQueryService
{
    private readonly IStorageService _storageService;
    private readonly IApiService _apiService;

    public WorkOrderQueryService(IStorageService storageService, IApiService apiService)
    {
        _storageService = storageService;
        _apiService = apiService;
    }

    public TicketContext? GetTicketContext(string ticketPk)
    {
        if (_storageService.WorkOrders == null || _storageService.WorkOrders.Count == 0 || ticketPk == null)
            return null;

        foreach (var workOrder in _storageService.WorkOrders)
        {
            // Keys are compared as strings, so the caller passes the key's ToString form; if keys
            // repeat, the first matching work order wins.
            var ticket = workOrder.WorkOrderTickets.FirstOrDefault(t => t.WorkOrderTicketPk.ToString() == ticketPk);
            if (ticket != null)
            {
                // First throws if the work order has no snapshot for this ticket, so such a ticket
                // fails the lookup instead of returning null.
                return new TicketContext
                {
                    WorkOrder = workOrder,
                    Ticket = ticket,
                    Snapshot = workOrder.WorkOrderSnapShots.First(s => s.WorkOrderTicketPK.ToString() == ticketPk)
                };
            }
        }

        return null;
    }

    public TicketLocationContext? GetLocationContext(string locationPk)
    {
        if (_storageService.WorkOrders == null || _storageService.WorkOrders.Count == 0 || locationPk == null)
            return null;

        foreach (var workOrder in _storageService.WorkOrders)
        {
            foreach (var ticket in workOrder.WorkOrderTickets)
            {
                // Every ticket of every work order may be scanned, so cost grows with the total
                // number of locations.
                var location = ticket.WorkOrderTicketLocations.FirstOrDefault(l => l.WorkOrderTicketLocationPk.ToString() == locationPk);
                if (location != null)
                {
                    // The snapshot is matched on the numeric ticket key here, and First throws
                    // when none exists.
                    return new TicketLocationContext
                    {
                        WorkOrder = workOrder,
                        Ticket = ticket,
                        Snapshot = workOrder.WorkOrderSnapShots.First(s => s.WorkOrderTicketPK == ticket.WorkOrderTicketPk),
                        Location = location
                    };
                }
            }
        }

        return null;
    }

    public bool HasUnsentData()
    {
        // IsUploaded != true also counts events whose flag is null as unsent.
        if (_storageService.Events?.Any(e => e.IsUploaded != true) == true) return true;
        if (_storageService.WorkOrders == null) return false;

        foreach (var workOrder in _storageService.WorkOrders)
        {
            foreach (var ticket in workOrder.WorkOrderTickets)
            {
                // Tickets still NotStarted are never counted, whatever their upload flag.
                if (ticket.JobStatus != "NotStarted" && !ticket.IsUploaded) return true;
                
                foreach (var location in ticket.WorkOrderTicketLocations)
                {
                    if (location.WorkingStatus != "NotStarted" && !location.IsUploaded) return true;
                }
            }
        }
        return false;
    }

    public async Task UploadTickets()
    {
        // Events go out first; if a send throws, the exception leaves this method before any
        // ticket is sent.
        await UploadEvents();

        if (_storageService.WorkOrders == null) return;

        foreach (var workOrder in _storageService.WorkOrders)
        {
            foreach (var ticket in workOrder.WorkOrderTickets)
            {
                foreach (var location in ticket.WorkOrderTicketLocations)
                {
                    // Locations are sent before their ticket, and only those past NotStarted and
                    // not yet uploaded.
                    if (location.WorkingStatus != "NotStarted" && !location.IsUploaded)
                    {
                        await _apiService.SendWorkOrderTicketLocationAsync(location);
                    }
                }
                if (ticket.JobStatus != "NotStarted" && !ticket.IsUploaded)
                {
                    // The ticket's commute goes with it, first, as when a ticket is completed online.
                    foreach (var commute in workOrder.WorkOrderCommutes.Where(c => c.WorkOrderTicketPk == ticket.WorkOrderTicketPk))
                        await _apiService.SendWorkOrderCommuteAsync(commute);
                    // Sent after its commutes; an exception from any call stops the rest of the
                    // loop.
                    await _apiService.SendWorkOrderTicketAsync(ticket);
                }
            }
        }
    }

    // Events queued while offline (or whose sending failed) go out with the next upload.
    private async Task UploadEvents()
    {
        // ToList takes a snapshot, so the loop is not affected if Events is changed during the
        // awaits.
        var unsent = _storageService.Events?.Where(e => e.IsUploaded != true).ToList() ?? [];
        if (unsent.Count == 0) return;

        try
        {
            foreach (var evt in unsent)
                await _apiService.SendEventAsync(evt);
        }
        finally
        {
            // Placed in finally, so the events file is written even when a send throws part way
            // through.
            await _storageService.SaveEvents();
        }
    }
}
