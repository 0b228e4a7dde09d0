/*
 * Gives this partial page, declared as implementing IConfirmBackNavigation, a public settable
 * confirmation-modal flag.
 */
using TelviRia.Interfaces;
using TelviRia.ViewModels;

namespace TelviRia.Pages;

[Microsoft.Maui.Controls.Xaml.XamlCompilation(Microsoft.Maui.Controls.Xaml.XamlCompilationOptions.Skip)]
public partial class LocationTULVPage : ContentPage, IConfirmBackNavigation
{
    /// <summary>
    /// Defaults to false, and setting it raises no property-change notification.
    /// </summary>
    public bool ShowConfirmationModal { get; set; }
}
