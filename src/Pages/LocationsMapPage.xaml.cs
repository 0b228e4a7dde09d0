/*
 * Builds the map page's XAML and binds it to the view model it receives through its constructor.
 */
using TelviRia.Resources.Strings;
using TelviRia.ViewModels;
using TelviRia.Views.Controls;

namespace TelviRia.Pages;

public partial class LocationsMapPage : ContentPage
{
    /// <summary>
    /// The cast throws if the binding context is later replaced by another type.
    /// </summary>
    LocationsMapPageViewModel ViewModel => (LocationsMapPageViewModel)BindingContext;

    public LocationsMapPage(LocationsMapPageViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }
}
