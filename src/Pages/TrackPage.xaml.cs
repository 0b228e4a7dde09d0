/*
 * Ties the view model's event subscription and screen wake-lock to when the page is visible.
 */
using Microsoft.Maui.Controls.Maps;
using TelviRia.ViewModels;

namespace TelviRia.Pages;

public partial class TrackPage : ContentPage
{
    private TrackPageViewModel ViewModel => (TrackPageViewModel)BindingContext;

    public TrackPage(TelviRia.ViewModels.TrackPageViewModel vm)
    {
        InitializeComponent();
        // The ViewModel property casts this value, so the binding context must stay a
        // TrackPageViewModel.
        BindingContext = vm;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // Paired with UnsubscribeEventListener in OnDisappearing, so the view model only listens
        // while the page is shown.
        ViewModel.SubscribeEventListener();
        
        // Evita que la pantalla se apague
        DeviceDisplay.Current.KeepScreenOn = true;
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        ViewModel.UnsubscribeEventListener(); 
        
        // Restaura el bloqueo de pantalla normal
        DeviceDisplay.Current.KeepScreenOn = false;
    }
}
