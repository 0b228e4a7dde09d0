/*
 * Page for one ticket, bound to its view model. When the input, start-travel or end-travel sheet
 * opens, focus moves to that sheet's entry, and the subscription that does this is removed when
 * the page unloads. The first appearance asks the view model for the required start information,
 * and every later appearance refreshes the data instead.
 */
using System.ComponentModel;
using TelviRia.ViewModels;

namespace TelviRia.Pages;

public partial class TicketInfoPage : ContentPage
{
    TicketInfoPageViewModel ViewModel => (TicketInfoPageViewModel)BindingContext;
    bool _isFirstLoad = true;

    public TicketInfoPage(TicketInfoPageViewModel vm) : this()
    {
        BindingContext = vm;

        var handler = new PropertyChangedEventHandler((_, e) =>
        {
            if (e.PropertyName == nameof(vm.IsInputSheetOpen) && vm.IsInputSheetOpen)
                InputSheetValueBox.Focus();
            else if (e.PropertyName == nameof(vm.IsStartTravelSheetOpen) && vm.IsStartTravelSheetOpen)
                StartTravelMilesInput.Focus();
            else if (e.PropertyName == nameof(vm.IsEndTravelSheetOpen) && vm.IsEndTravelSheetOpen)
                EndTravelMilesInput.Focus();
        });

        vm.PropertyChanged += handler;
        Unloaded += (_, _) => vm.PropertyChanged -= handler;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();

        if (_isFirstLoad)
        {
            _isFirstLoad = false;
            ViewModel.RequestRequiredStartInformation();
        }
        else
        {
            ViewModel.RefreshData();
        }
    }
}
