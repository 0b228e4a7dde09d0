namespace TelviRia.Pages;

using System.ComponentModel;
using TelviRia.Interfaces;
using TelviRia.ViewModels;

/// <summary>
/// Page for editing TULV details for a unit at a location.
/// Implements <see cref="IConfirmBackNavigation"/> to confirm before discarding unsaved changes.
/// </summary>
public partial class LocationTULVPage : ContentPage, IConfirmBackNavigation
{
    private LocationTULVPageViewModel ViewModel => (LocationTULVPageViewModel)BindingContext;

    /// <summary>
    /// Initializes a new instance of <see cref="LocationTULVPage"/>.
    /// </summary>
    /// <param name="vm">The view model containing TULV form data and commands.</param>
    public LocationTULVPage(LocationTULVPageViewModel vm)
    {
        InitializeComponent();
        BindableLayout.SetItemTemplate(PrecipitationChipsLayout, CreatePrecipitationChipTemplate());
        BindableLayout.SetItemTemplate(WindDirectionChipsLayout, CreateWindDirectionChipTemplate());
        BindingContext = vm;

        PropertyChangedEventHandler propertyChangedHandler = (_, e) =>
        {
            if (e.PropertyName == nameof(LocationTULVPageViewModel.IsEditUsageSheetOpen)
                && vm.IsEditUsageSheetOpen)
            {
                EditUsageEntry.Focus();
            }
        };
        vm.PropertyChanged += propertyChangedHandler;

        Unloaded += (_, _) => vm.PropertyChanged -= propertyChangedHandler;
    }

    /// <summary>
    /// Exposes the view model's edit product usage command.
    /// </summary>
    /// <remarks>
    /// A computed property is used because <c>ViewModel</c> is resolved dynamically via
    /// <c>BindingContext</c>.
    /// </remarks>
    public System.Windows.Input.ICommand EditProductUsageCommand => ViewModel.EditProductUsageCommand;

    /// <inheritdoc />
    public async Task<bool> ConfirmBackNavigationAsync()
    {
        return await ViewModel.ConfirmExitAsync();
    }

    /// <summary>
    /// Opens the <see cref="EndDateTimePicker"/> when the end date cell is tapped.
    /// Sets <see cref="LocationTULVPageViewModel.EndDateTime"/> to the current date/time
    /// when the value is <see langword="null"/>, so the picker opens with a value.
    /// </summary>
    /// <param name="sender">The tapped view.</param>
    /// <param name="e">Event arguments.</param>
    private void OnEndDateTimeTapped(object sender, EventArgs e)
    {
        if (!ViewModel.EndDateTime.HasValue)
        {
            ViewModel.EndDateTime = DateTime.Now;
        }
        EndDateTimePicker.IsOpen = true;
    }

    /// <summary>
    /// Saves changes when the page disappears.
    /// </summary>
    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        ViewModel.SaveChanges();
    }
}
