/*
 * Decorates another IApiService so fetched data is also kept in the storage service and local
 * progress survives refreshes. Option and event lookups store their results as they are. The work
 * order fetch first snapshots what the technician already changed, then replaces the stored work
 * orders with the server's, merges the snapshot back and saves. Upload calls save the stored work
 * orders before delegating, so flag changes made by the inner service are persisted only by a
 * later save.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Maui.Core.Extensions;
using TelviRia.Models.Api;
using TelviRia.Models.Bradezo;
using TelviRia.Services.Storage;

namespace TelviRia.Services.Api
{
    public class ApiServiceWithStorage : IApiService
    {
        /// <summary>
        /// Performs all network calls; this class only adds storage reads and writes around them.
        /// </summary>
        private readonly IApiService _inner;
        private readonly IStorageService _storageService;

        public ApiServiceWithStorage(IApiService inner, IStorageService storageService)
        {
            _inner = inner;
            _storageService = storageService;
        }

        public Task<GetAppPropertyResponse> GetAppPropertyAsync(GetAppPropertyRequest request)
        {
            return _inner.GetAppPropertyAsync(request);
        }

        public Task<GetTechnicianResponse> GetTechnicianAsync(GetTechnicianRequest request)
        {
            return _inner.GetTechnicianAsync(request);
        }

        public async Task<GetWorkOrdersResponse> GetWorkOrdersAsync(GetWorkOrdersRequest request)
        {
            // Snapshot saved startDateTime, endDateTime, and local status for locations
            // the tech already began, so API refresh doesn't overwrite them
            var savedLocations = new Dictionary<int, WorkOrderTicketLocation>();
            var savedTicketStatuses = new Dictionary<int, string>();
            // Holds only tickets already marked uploaded, so the flag can be set again on the
            // fresh objects.
            var savedUploadedTicketPks = new HashSet<int>();
            // Whole commute lists per work order, kept only when non-empty.
            var savedCommutes = new Dictionary<int, List<WorkOrderCommute>>();
            if (_storageService.WorkOrders != null)
            {
                foreach (var wo in _storageService.WorkOrders)
                {
                    if (wo.WorkOrderCommutes?.Count > 0)
                        savedCommutes[wo.WorkOrderPk] = wo.WorkOrderCommutes;
                    foreach (var ticket in wo.WorkOrderTickets)
                    {
                        // Empty and NotStarted statuses are not saved, since they carry no local
                        // progress to preserve.
                        if (!string.IsNullOrEmpty(ticket.JobStatus) && ticket.JobStatus != "NotStarted")
                            savedTicketStatuses[ticket.WorkOrderTicketPk] = ticket.JobStatus!;
                        if (ticket.IsUploaded)
                            savedUploadedTicketPks.Add(ticket.WorkOrderTicketPk);
                        foreach (var loc in ticket.WorkOrderTicketLocations)
                        {
                            // Whole location objects are kept, with their products, images and
                            // flags, so they can be swapped in later.
                            if (!string.IsNullOrEmpty(loc.WorkingStatus) && loc.WorkingStatus != "NotStarted")
                                savedLocations[loc.WorkOrderTicketLocationPk] = loc;
                        }
                    }
                }
            }

            // If this call throws, storage is left as it was, because nothing is written before
            // this point.
            var response = await _inner.GetWorkOrdersAsync(request);
            // Stored work orders are replaced before merging, and the loop below edits the objects
            // in this new collection.
            _storageService.WorkOrders = response.ToObservableCollection();

            foreach (var wo in _storageService.WorkOrders)
            {
                // If API didn't bring back commutes,
                // preserve what was already in storage from the last successful fetch
                if ((wo.WorkOrderCommutes == null || wo.WorkOrderCommutes.Count == 0) &&
                    savedCommutes.TryGetValue(wo.WorkOrderPk, out var prevCommutes))
                {
                    // Example: the server returns no commutes for work order 12 while storage held
                    // two, so those two are put back.
                    wo.WorkOrderCommutes = prevCommutes;
                }
                foreach (var ticket in wo.WorkOrderTickets)
                {
                    // Preserve saved ticket status if the API returned NotStarted
                    if ((string.IsNullOrEmpty(ticket.JobStatus) || ticket.JobStatus == "NotStarted") &&
                        savedTicketStatuses.TryGetValue(ticket.WorkOrderTicketPk, out var savedStatus))
                    {
                        // Example: a local InProgress and a server NotStarted gives InProgress.
                        // Any server status other than empty or NotStarted wins over the saved
                        // one.
                        ticket.JobStatus = savedStatus;
                    }

                    // Preserve uploaded state
                    if (savedUploadedTicketPks.Contains(ticket.WorkOrderTicketPk))
                    {
                        // The flag is only ever set to true here, never cleared.
                        ticket.IsUploaded = true;
                    }

                    // An index loop is used because matching entries may be replaced in the list.
                    for (int i = 0; i < ticket.WorkOrderTicketLocations.Count; i++)
                    {
                        var loc = ticket.WorkOrderTicketLocations[i];
                        // A location absent from the new response is dropped together with its
                        // local progress.
                        if (savedLocations.TryGetValue(loc.WorkOrderTicketLocationPk, out var saved))
                        {
                            if (string.IsNullOrEmpty(loc.WorkingStatus) || loc.WorkingStatus == "NotStarted")
                            {
                                // API returned fresh state — safe to replace entirely
                                ticket.WorkOrderTicketLocations[i] = saved;
                            }
                            else
                            {
                                // API already has progress for this location — keep the API object
                                // but copy over the local uploaded state
                                loc.IsUploaded = saved.IsUploaded;
                            }
                        }
                    }
                }
            }

            // A single save after the merge means the merged state, not the raw response, is what
            // persists.
            await _storageService.SaveWorkOrders();
            return response;
        }

        public async Task<GetExitReasonOptionsResponse> GetExitReasonOptionsAsync()
        {
            var response = await _inner.GetExitReasonOptionsAsync();
            // Each option list replaces the stored one as a whole; no merge is done.
            _storageService.ExitReasonOptions = response;
            return response;
        }

        public async Task<GetPrecipitationOptionsResponse> GetPrecipitationOptionsAsync()
        {
            var response = await _inner.GetPrecipitationOptionsAsync();
            _storageService.PrecipitationOptions = response;
            return response;
        }

        public async Task<GetWindDirectionOptionsResponse> GetWindDirectionOptionsAsync()
        {
            var response = await _inner.GetWindDirectionOptionsAsync();
            _storageService.WindDirectionOptions = response;
            return response;
        }

        public async Task<GetProblemOptionsResponse> GetProblemOptionsAsync(GetProblemOptionsRequest request)
        {
            var problems = await _inner.GetProblemOptionsAsync(request);
            _storageService.ProblemOptions = problems;
            return problems;
        }

        public async Task<GetEventConfigsResponse> GetEventConfigsAsync()
        {
            var configs = await _inner.GetEventConfigsAsync();
            _storageService.EventConfigs = configs;
            return configs;
        }

        public async Task<GetEventsResponse> GetEvents(GetEventsRequest request)
        {
            var events = await _inner.GetEvents(request);
            // Replaces the stored events list with the fetched one.
            _storageService.Events = events;
            return events;
        }

        public Task<bool> SendEventAsync(Event evt)
        {
            // Passed straight through, and the event's flag change is not saved here.
            return _inner.SendEventAsync(evt);
        }

        public async Task<bool> SendWorkOrderTicketLocationAsync(WorkOrderTicketLocation location)
        {
            // Persist the local change immediately so it survives app restart before sync succeeds
            await _storageService.SaveWorkOrders();
            // IsUploaded is set by the inner service on success; storage persists on next save
            return await _inner.SendWorkOrderTicketLocationAsync(location);
        }

        public async Task<bool> SendWorkOrderTicketAsync(WorkOrderTicket ticket)
        {
            // Persist the local change immediately so it survives app restart before sync succeeds
            await _storageService.SaveWorkOrders();
            // If the ticket upload throws after some locations succeeded, their flags stay in
            // memory only until the next save.
            return await _inner.SendWorkOrderTicketAsync(ticket);
        }

        public async Task<bool> SendWorkOrderCommuteAsync(WorkOrderCommute commute)
        {
            // Persist the local change immediately so it survives app restart before sync succeeds
            await _storageService.SaveWorkOrders();
            // A key the server assigns on POST is written onto the commute object, but it is not
            // saved here.
            return await _inner.SendWorkOrderCommuteAsync(commute);
        }
    }
}
