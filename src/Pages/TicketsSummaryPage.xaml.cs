using Microsoft.Maui.Controls.Internals;
using Telerik.Maui.Controls;
using TelviRia.Views.Layouts;

namespace TelviRia.Pages;

[XamlFilePath("Pages\\TicketsSummaryPage.xaml")]
public partial class TicketsSummaryPage : ContentPage
{
    public TicketsSummaryPage()
    {
        InitializeComponent();

        var ticketList = new RadListView()
        {
            ItemTemplate = new DataTemplate(() =>
            {
                var item = new ProductListItem();
                // Each row gets its own name scope, so named elements inside one item never clash
                // with another row's.
                NameScope.SetNameScope(item, new NameScope());
                return item;
            })
        };
        ticketList.SetBinding(RadListView.ItemsSourceProperty, "FilteredTicketGroups");

        // Replaces any content InitializeComponent loaded from the XAML.
        Content = ticketList;
    }
}
