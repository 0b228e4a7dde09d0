using System.Windows.Input;
using CommunityToolkit.Maui.Views;
using TelviRia.Interfaces;
using TelviRia.ViewModels;
using TelviRia.Models.Odata;
using TelviRia.Models.Enums;
using TelviRia.Views.Controls.ListTemplates;
using TelviRia.Views.Layouts;
using TelviRia.Views.Popups;
using TelviRia.Models.Viewed;
using Telerik.Maui.Controls.ListView;
using TelviRia.Views.ConverterHelpers;
using TelviRia.Models.Common;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Controls;
using TelviRia.Services;
using TelviRia.Controllers;
using CommunityToolkit.Maui.Extensions;
using TelviRia.Helpers;
using TelviRia.Views.Converters;

namespace TelviRia.Pages;

public partial class LocationTULVPage : IConfirmBackNavigation
{
    #region Private Fields

    private readonly IGeolocationManager _geolocation;

    #endregion

    #region Construct

    public LocationTULVPage(LocationTULVPageViewModel viewModel, IGeolocationManager geolocationManager)
    {
        _geolocation = geolocationManager;

        InitializeComponent();
        BindingContext = viewModel;

        AddItemLongPressedCommand = new Command(AddItemLongPressed);

        ProductsListView.ItemTemplate = new DataTemplate(() =>
        {
            var content = new ProductListItem();

            var view = new PressableView
            {
                PressCommand = viewModel.EditProductUsageCommand,
                BackgroundColor = Colors.Transparent
            };

            view.Children.Add(content);
            return view;
        });
    }

    #endregion

    #region Binding Property

    public ICommand AddItemLongPressedCommand { get; }

    #endregion

    #region Private Methods

    private void AddItemLongPressed()
    {
        if (BindingContext is not LocationTULVPageViewModel viewModel)
        {
            return;
        }
    }

    #endregion
}
