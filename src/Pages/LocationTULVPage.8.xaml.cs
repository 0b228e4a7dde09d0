using System.Threading;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Maps;
using TelviRia.Interfaces;
using TelviRia.Messages;
using TelviRia.Models.ReportModels;
using TelviRia.Services;
using Telerik.Maui.Controls.Compatibility;
using TelviRia.ViewModels;

namespace TelviRia.Pages;

public partial class LocationTULVPage : ContentPage, IConfirmBackNavigation
{
    private LocationTULVViewModel? _viewModel;
    private INavigationHelper? _navigationHelper;
    private CancellationTokenSource? _geolocationCancellation;

    // ------- Constructor -------

    public LocationTULVPage()
    {
        InitializeComponent();
        AttachProblemSelectionListener();
        PropertyChanged += (_, e) =>
        {
            if (e.PropertyName == BindingContextProperty.PropertyName &&
                BindingContext is LocationTULVViewModel vm)
            {
                _viewModel = vm;
                _viewModel.PropertyChanged += OnViewModelPropertyChanged;
            }
        };
    }

    // ------- Methods -------

    private void AttachProblemSelectionListener()
    {
        PropertyChanged += OnPagePropertyChanged;
    }

    private void OnPagePropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (e.PropertyName == BindingContextProperty.PropertyName)
        {
            if (BindingContext is LocationTULVViewModel vm)
                vm.PropertyChanged += OnViewModelSelectionChanged;
        }
    }

    private void OnViewModelSelectionChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e) { }

    private void OnViewModelPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        switch (e.PropertyName)
        {
            case nameof(LocationTULVViewModel.CalculationGroup):
                if (_viewModel?.CalculationGroup?.CalculationParameters is not null)
                    ApplyCalculationParameters(_viewModel.CalculationGroup.CalculationParameters);
                break;

            case nameof(LocationTULVViewModel.IsPlaceDetailsPanelVisible):
                if (_viewModel?.IsPlaceDetailsPanelVisible == true)
                    UpdatePlaceDetailsUI();
                break;

            case nameof(LocationTULVViewModel.Favorite):
                UpdateFavoriteButtonUI();
                break;
        }
    }
}
