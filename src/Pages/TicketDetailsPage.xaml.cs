/*
 * Page code-behind that binds an injected view model and has it save changes whenever the page
 * disappears.
 */
using TelviRia.ViewModels;

namespace TelviRia.Pages;

public partial class TicketDetailsPage : ContentPage
{
    private TicketDetailsPageViewModel ViewModel => (TicketDetailsPageViewModel)BindingContext;

    public TicketDetailsPage(TicketDetailsPageViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        // Runs after the base handler on every disappearance, so saving can happen more than once
        // per page.
        ViewModel.SaveChanges();
    }
}
