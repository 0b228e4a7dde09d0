/*
 * Contract for the backend API. Get calls fetch the technician, work orders, option lists, event
 * configs, events and app properties. Send calls post events, ticket locations, tickets and
 * commutes, and each returns a bool.
 */
using TelviRia.Models.Api;
using TelviRia.Models.Bradezo;

namespace TelviRia.Services.Api;

public interface IApiService
{
    /// <summary>
    /// AuthService takes the first item of the response, and an empty response means the account
    /// has no registered technician.
    /// </summary>
    Task<GetTechnicianResponse> GetTechnicianAsync(GetTechnicianRequest request);

    Task<GetWorkOrdersResponse> GetWorkOrdersAsync(GetWorkOrdersRequest request);

    Task<GetExitReasonOptionsResponse> GetExitReasonOptionsAsync();

    Task<GetPrecipitationOptionsResponse> GetPrecipitationOptionsAsync();

    Task<GetWindDirectionOptionsResponse> GetWindDirectionOptionsAsync();

    Task<GetProblemOptionsResponse> GetProblemOptionsAsync(GetProblemOptionsRequest request);

    Task<GetEventConfigsResponse> GetEventConfigsAsync();

    Task<GetEventsResponse> GetEvents(GetEventsRequest request);

    Task<bool> SendEventAsync(Event evt);

    Task<bool> SendWorkOrderTicketLocationAsync(WorkOrderTicketLocation location);

    Task<bool> SendWorkOrderTicketAsync(WorkOrderTicket ticket);

    Task<bool> SendWorkOrderCommuteAsync(WorkOrderCommute commute);

    Task<GetAppPropertyResponse> GetAppPropertyAsync(GetAppPropertyRequest request);
}
