using TelviRia.Models.Domain;

namespace TelviRia.Services.WorkOrderQuery;

/// <summary>
/// Service for querying work order ticket context operations.
/// </summary>
public interface IWorkOrderQueryService
{
    /// <summary>
    /// Gets ticket appointment availability context for calendar display.
    /// </summary>
    TicketContext GetTicketContext(string ticketPk);

    /// <summary>
    /// Gets location-specific ticket context summary for map overlay display.
    /// </summary>
    TicketLocationContext? GetLocationContext(string locationPk);

    /// <summary>
    /// Uploads completed work orders and events to the server.
    /// </summary>
    Task UploadTickets();

    /// <summary>
    /// Returns true if there is any unsent data (WorkOrders or Events queued for upload).
    /// </summary>
    bool HasUnsentData();
}
