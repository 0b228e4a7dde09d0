/*
 * Shows the page's view model and fills the grid's second row with a code-built list of its
 * filtered ticket groups.
 */
using Microsoft.Maui.Controls.Internals;
using Telerik.Maui.Controls;
using TelviRia.ViewModels;
using TelviRia.Views.Layouts;

namespace TelviRia.Pages;

public partial class TicketsSummaryPage : ContentPage
{
    public TicketsSummaryPage(TicketsSummaryPageViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;

        var ticketList = new RadListView()
        {
            ItemTemplate = new DataTemplate(() =>
            {
                var item = new ProductListItem();
                // Gives each row its own name scope, so names inside one item don't clash with
                // other rows.
                NameScope.SetNameScope(item, new NameScope());
                return item;
            })
        };
        // Resolves against the page's view model once the list joins the grid.
        ticketList.SetBinding(RadListView.ItemsSourceProperty, "FilteredTicketGroups");

        // Goes under the problem chips that InitializeComponent loaded from the XAML.
        SummaryGrid.Add(ticketList, 0, 1);
    }
}
