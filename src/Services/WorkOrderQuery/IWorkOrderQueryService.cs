using TelviRia.Models.Domain;

namespace TelviRia.Services.WorkOrderQuery;

/// <summary>
/// Service for querying work order ticket context operations.
/// </summary>
public interface IWorkOrderQueryService
{
    /// <summary>
    /// Gets the ticket with its work order and snapshot, by the ticket's key; null when none matches.
    /// </summary>
    TicketContext GetTicketContext(string ticketPk);

    /// <summary>
    /// Gets the location with its ticket, work order and snapshot, by the location's key; null when none matches.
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
