/*
 * Wraps a REST client with one method per server endpoint, returning deserialized responses and
 * pushing locally edited records back with PUT or POST. Uploads walk records from the inside out.
 * A ticket sends its locations first, and each location sends its products and new images before
 * its own PUT. Each record's IsUploaded flag or primary key is updated only after its own request
 * completes. A failing call therefore leaves that record unmarked for a later retry, while
 * children already sent are skipped next time.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using TelviRia.Models.Api;
using TelviRia.Models.Bradezo;
using TelviRia.Services.Http;

namespace TelviRia.Services.Api
{
    public class ApiService : IApiService
    {
        private readonly RestClient _restClient;

        public ApiService(RestClient restClient)
        {
            _restClient = restClient;
        }

        public async Task<GetTechnicianResponse> GetTechnicianAsync(GetTechnicianRequest request)
        {
            return await _restClient.GetAsync<GetTechnicianResponse>("api/Technician", request);
        }

        public async Task<GetWorkOrdersResponse> GetWorkOrdersAsync(GetWorkOrdersRequest request)
        {
            return await _restClient.GetAsync<GetWorkOrdersResponse>("api/WorkOrder/GetWorkOrders", request);
        }

        public async Task<GetExitReasonOptionsResponse> GetExitReasonOptionsAsync()
        {
            return await _restClient.GetAsync<GetExitReasonOptionsResponse>("api/ExitReason");
        }

        public async Task<GetPrecipitationOptionsResponse> GetPrecipitationOptionsAsync()
        {
            return await _restClient.GetAsync<GetPrecipitationOptionsResponse>("api/Percipitation");
        }

        public async Task<GetWindDirectionOptionsResponse> GetWindDirectionOptionsAsync()
        {
            return await _restClient.GetAsync<GetWindDirectionOptionsResponse>("api/WindDirection");
        }

        /// <summary>
        /// Issues one GET per work type key, one after another, and concatenates the results. For
        /// keys 3 and 7 it calls the endpoint for 3, then for 7, and returns both lists merged. An
        /// empty key list returns an empty response without any request.
        /// </summary>
        public async Task<GetProblemOptionsResponse> GetProblemOptionsAsync(GetProblemOptionsRequest request)
        {
            var allProblems = new GetProblemOptionsResponse();
            foreach (int pk in request.WorkTypePKs)
            {
                string url = $"api/Problem/GetProblemByWorkTypePK/{pk}";
                var response = await _restClient.GetAsync<GetProblemOptionsResponse>(url);
                allProblems.AddRange(response);
            }
            return allProblems;
        }

        public async Task<GetEventConfigsResponse> GetEventConfigsAsync()
        {
            return await _restClient.GetAsync<GetEventConfigsResponse>("api/EventConfig");
        }

        public async Task<GetEventsResponse> GetEvents(GetEventsRequest request)
        {
            var allEvents = new GetEventsResponse();
            foreach (int pk in request.WorkOrderTicketPKs)
            {
                string url = $"api/Event/GetEventByWorkOrderTicket/{pk}";
                // Tickets are fetched one at a time, so the total time grows with the number of
                // ticket keys.
                var response = await _restClient.GetAsync<GetEventsResponse>(url, new { timeout = 10000 });
                allEvents.AddRange(response);
            }
             // Mark all as uploaded since API only returns uploaded events
            allEvents.ForEach(evt => evt.IsUploaded = true);
            return allEvents;
        }

        public async Task<bool> SendEventAsync(Event evt)
        {
            if (evt.IsUploaded == true) return true;

            try
            {
                // The flag is set before the POST and rolled back in the catch. If the request
                // throws, the event is left marked as not uploaded and the exception still reaches
                // the caller.
                evt.IsUploaded = true;
                await _restClient.PostAsync<object>("api/Event", evt);
                return true;
            }
            catch
            {
                evt.IsUploaded = false;
                throw;
            }
        }

        public async Task<bool> SendWorkOrderTicketLocationAsync(WorkOrderTicketLocation location)
        {
            if (location.IsUploaded)  return true;

            // Children are sent first, so the location's PUT happens only after its products and
            // images. An exception from any child stops here and leaves the location unmarked.
            foreach (var prod in location.WorkOrderTicketLocationProducts)
            {
                await SendProductAsync(prod);
            }

            foreach (var image in location.WorkOrderTicketLocationImages)
            {
                await SendImageAsync(image);
            }

            string url = $"api/WorkOrderTicketLocation/{location.WorkOrderTicketLocationPk}";
            var request = new PutWorkOrderTicketLocationRequest(location);
            await _restClient.PutAsync<object>(url, request);
            location.IsUploaded = true;
            return true;
        }

        private async Task SendProductAsync(WorkOrderTicketLocationProduct product)
        {
            if (product.IsUploaded) return;

            string url = $"api/WorkOrderTicketLocationProduct/{product.WorkOrderTicketLocationProductPk}";
            var request = new PutWorkOrderTicketLocationProductRequest(product);
            await _restClient.PutAsync<object>(url, request);
            product.IsUploaded = true;
        }

        private async Task SendImageAsync(WorkOrderTicketLocationImage image)
        {
            // Images that already have a PK exist on the server; only new images are posted
            if (image.WorkOrderTicketLocationImagePk != null) return;

            var request = new PostWorkOrderTicketLocationImageRequest(image);
            var response = await _restClient.PostAsync<WorkOrderTicketLocationImage>("api/WorkOrderTicketLocationImage", request);
            // If the response is null the key stays null, and the image is posted again on the
            // next upload.
            image.WorkOrderTicketLocationImagePk = response?.WorkOrderTicketLocationImagePk;
        }

        public async Task<bool> SendWorkOrderTicketAsync(WorkOrderTicket ticket)
        {
            if (ticket.IsUploaded) return true;

            // Every location is uploaded, or skipped if already marked, before the ticket itself.
            // Each location is marked as it succeeds, even if a later one fails.
            foreach (var location in ticket.WorkOrderTicketLocations)
            {
                await SendWorkOrderTicketLocationAsync(location);
            }

            string url = $"api/WorkOrderTicket/{ticket.WorkOrderTicketPk}";
            var request = new PutWorkOrderTicketRequest(ticket);
            await _restClient.PutAsync<object>(url, request);

            ticket.IsUploaded = true;
            return true;
        }

        public async Task<bool> SendWorkOrderCommuteAsync(WorkOrderCommute commute)
        {
            // A positive key means the server already holds the commute, so it is updated with a
            // PUT. A zero or negative key is treated as new.
            if (commute.WorkOrderCommutePk > 0)
            {
                string url = $"api/WorkOrderCommute/{commute.WorkOrderCommutePk}";
                await _restClient.PutAsync<object>(url, commute);
            }
            else
            {
                // send 0 as the pk, then take the server-assigned pk from the response
                commute.WorkOrderCommutePk = 0;
                // Keys such as -1 are reset to 0 before posting. The server key is copied back
                // only when it is positive, so a null or keyless response leaves the commute at 0,
                // and it is posted again next time.
                var response = await _restClient.PostAsync<WorkOrderCommute>("api/WorkOrderCommute", commute);
                if (response?.WorkOrderCommutePk > 0)
                    commute.WorkOrderCommutePk = response.WorkOrderCommutePk;
            }

            // Returns true whenever no exception is thrown. Failures reach the caller only as
            // exceptions from the REST client.
            return true;
        }

        public async Task<GetAppPropertyResponse> GetAppPropertyAsync(GetAppPropertyRequest request)
        {
            return await _restClient.GetAsync<GetAppPropertyResponse>("api/AppProperty/GetAppPropertyByName", request);
        }
    }
}
