using TelviRia.Models.Bradezo;
using TelviRia.Services.Storage;

namespace TelviRia.ViewModels;

/// <summary>A ticket of the summary with its products as the group's rows.</summary>
public class TicketProductGroup(TicketListItemViewModel ticket, IEnumerable<ProductListItemViewModel> products)
    : List<ProductListItemViewModel>(products)
{
    public TicketListItemViewModel Ticket { get; } = ticket;
}

[QueryProperty(nameof(WorkOrderPK), "workOrderPK")]
public partial class TicketsSummaryPageViewModel(IStorageService storageService) : ObservableObject
{
    [ObservableProperty] private string? _workOrderPK;
    [ObservableProperty] private List<TicketProductGroup> _filteredTicketGroups = [];
    [ObservableProperty] private List<ProblemSummaryViewModel> _problemSummaries = [];

    partial void OnWorkOrderPKChanged(string? value)
    {
        var workOrder = storageService.WorkOrders.First(wo => wo.WorkOrderPk.ToString() == value);

        // Tickets without products have no rows, so they are left out.
        FilteredTicketGroups = workOrder.WorkOrderTickets
            .Select(t => new TicketProductGroup(new TicketListItemViewModel(t, workOrder), GetTicketProducts(t)))
            .Where(g => g.Count > 0)
            .ToList();

        ProblemSummaries = workOrder.Locations
            .Join(storageService.ProblemOptions ?? [], l => l.ProblemPk, p => (int?)p.ProblemPk, (_, p) => p.Description)
            .GroupBy(d => d)
            .Select(g => new ProblemSummaryViewModel(g.Key, g.Count()))
            .OrderByDescending(p => p.Count)
            .ToList();
    }

    /// <summary>
    /// The products of all the ticket's locations, one row per item number with the allocated and used
    /// amounts added up (an amount stays empty when no location has one).
    /// </summary>
    public static List<ProductListItemViewModel> GetTicketProducts(WorkOrderTicket ticket) =>
        ticket.WorkOrderTicketLocations
            .SelectMany(l => l.WorkOrderTicketLocationProducts)
            .GroupBy(p => p.ItemNumber)
            .Select(g => new ProductListItemViewModel(new WorkOrderTicketLocationProduct
            {
                ItemNumber = g.Key,
                Description = g.First().Description,
                EpaNumber = g.First().EpaNumber,
                DosageRateUnitOfMeasure = g.First().DosageRateUnitOfMeasure,
                AllocatedAmount = SumOf(g.Select(p => p.AllocatedAmount)),
                UsedQuantity = SumOf(g.Select(p => p.UsedQuantity))
            }))
            .ToList();

    private static decimal? SumOf(IEnumerable<decimal?> amounts) => amounts.Any(a => a != null) ? amounts.Sum() : null;
}
