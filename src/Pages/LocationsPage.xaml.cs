/*
 * Shows the locations view, passes its view model's commands to XAML bindings, and asks the view
 * model to reload data whenever the page reappears after its first showing.
 */
using System.Windows.Input;
using Microsoft.Maui.Controls;
using TelviRia.ViewModels;

namespace TelviRia.Pages;

public partial class LocationsPage : ContentPage
{
    /// <summary>
    /// Casts on each access, so a null or different BindingContext throws here.
    /// </summary>
    private LocationsPageViewModel ViewModel => (LocationsPageViewModel)BindingContext;

    // Properties used by bindings in the xaml file
    public ICommand LocationPressedCommand => ViewModel.LocationPressedCommand;
    public ICommand LocationLongPressedCommand => ViewModel.LocationLongPressedCommand;

    private bool _isFirstLoad = true;

    public LocationsPage(LocationsPageViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();

        // The first appearance skips the refresh; only later ones call RefreshData.
        if (_isFirstLoad)
        {
            _isFirstLoad = false;
            return;
        }

        ViewModel.RefreshData();
    }
}
