/*
 * Page code that binds a view model passed to its constructor, forwards its ticket command, and
 * refreshes the list whenever the page appears.
 */
using TelviRia.ViewModels;

namespace TelviRia.Pages;

public partial class TicketsPage : ContentPage
{
    /// <summary>
    /// The cast is evaluated on each access, so it throws if BindingContext is later set to another
    /// type.
    /// </summary>
    private TicketsPageViewModel ViewModel => (TicketsPageViewModel)BindingContext;

    public System.Windows.Input.ICommand TicketPressedCommand => ViewModel.TicketPressedCommand;


    public TicketsPage(TicketsPageViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        ViewModel.RefreshList();
    }
}
