using CommunityToolkit.Maui.Converters;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Maps;
using TelviRia.Navigation;
using TelviRia.ViewModels;
using TelviRia.ViewModels.Models;

namespace TelviRia.Pages;

public partial class TicketInfoPage : ContentPage
{
    private void InitializeComponent()
    {
        var customerHeaderLabel = new Label { FontSize = 20, FontAttributes = FontAttributes.Bold };
        customerHeaderLabel.SetBinding(Label.TextProperty, static (TicketInfoPageViewModel vm) => vm.CustomerName);

        var detailsButton = new Button { Text = "Details" };
        detailsButton.SetBinding(Button.CommandProperty, static (TicketInfoPageViewModel vm) => vm.GoToDetailsCommand);

        var locationsButton = new Button { Text = "Locations" };
        locationsButton.SetBinding(Button.CommandProperty, static (TicketInfoPageViewModel vm) => vm.GoToLocationsCommand);

        var loadingIndicator = new ActivityIndicator();
        loadingIndicator.SetBinding(ActivityIndicator.IsRunningProperty, static (TicketInfoPageViewModel vm) => vm.Loading);

        var productsView = new CollectionView();
        productsView.SetBinding(ItemsView.ItemsSourceProperty, static (TicketInfoPageViewModel vm) => vm.Products);

        var instructionsLabel = new Label();
        instructionsLabel.SetBinding(Label.TextProperty, static (TicketInfoPageViewModel vm) => vm.Instructions);
        instructionsLabel.SetBinding(Label.MaxLinesProperty, static (TicketInfoPageViewModel vm) => vm.InstructionsMaxLines);
        instructionsLabel.SetBinding(Label.LineBreakModeProperty, static (TicketInfoPageViewModel vm) => vm.InstructionsLineBreakMode);

        var instructionsToggleButton = new Button();
        instructionsToggleButton.SetBinding(VisualElement.IsVisibleProperty, static (TicketInfoPageViewModel vm) => vm.ShowInstructionsToggle);
        instructionsToggleButton.SetBinding(Button.CommandProperty, static (TicketInfoPageViewModel vm) => vm.ToggleInstructionsCommand);
        instructionsToggleButton.SetBinding(Button.TextProperty, static (TicketInfoPageViewModel vm) => vm.InstructionsToggleText);

        var workOrderLabel = new Label { FontAttributes = FontAttributes.Bold };
        workOrderLabel.SetBinding(Label.TextProperty, static (TicketInfoPageViewModel vm) => vm.WorkOrderNumber);

        var statusLabel = new Label { TextColor = Colors.White };
        var statusPill = new Border { Padding = new Thickness(8, 2), Content = statusLabel };
        statusPill.SetBinding(VisualElement.BackgroundColorProperty, static (TicketInfoPageViewModel vm) => vm.StatusPillColor);
        statusLabel.SetBinding(Label.TextProperty, static (TicketInfoPageViewModel vm) => vm.Status);

        var locationsCompleteLabel = new Label();
        locationsCompleteLabel.SetBinding(VisualElement.IsVisibleProperty, static (TicketInfoPageViewModel vm) => vm.LocationsCompleteVisible);
        locationsCompleteLabel.SetBinding(Label.TextProperty, static (TicketInfoPageViewModel vm) => vm.LocationsCompleteLabel);

        var locationsIncompleteLabel = new Label();
        locationsIncompleteLabel.SetBinding(VisualElement.IsVisibleProperty, static (TicketInfoPageViewModel vm) => vm.LocationsIncompleteVisible);
        locationsIncompleteLabel.SetBinding(Label.TextProperty, static (TicketInfoPageViewModel vm) => vm.LocationsIncompleteLabel);

        var locationsNotStartedLabel = new Label();
        locationsNotStartedLabel.SetBinding(VisualElement.IsVisibleProperty, static (TicketInfoPageViewModel vm) => vm.LocationsNotStartedVisible);
        locationsNotStartedLabel.SetBinding(Label.TextProperty, static (TicketInfoPageViewModel vm) => vm.LocationsNotStartedLabel);

        var supervisorLabel = new Label();
        supervisorLabel.SetBinding(Label.TextProperty, static (TicketInfoPageViewModel vm) => vm.Supervisor);
        var supervisorTap = new TapGestureRecognizer();
        supervisorTap.SetBinding(TapGestureRecognizer.CommandProperty, static (TicketInfoPageViewModel vm) => vm.CallSupervisorCommand);
        supervisorLabel.GestureRecognizers.Add(supervisorTap);

        var supervisorPhoneLabel = new Label();
        supervisorPhoneLabel.SetBinding(Label.TextProperty, static (TicketInfoPageViewModel vm) => vm.SupervisorPhone);
        var supervisorPhoneTap = new TapGestureRecognizer();
        supervisorPhoneTap.SetBinding(TapGestureRecognizer.CommandProperty, static (TicketInfoPageViewModel vm) => vm.CallSupervisorCommand);
        supervisorPhoneLabel.GestureRecognizers.Add(supervisorPhoneTap);

        var primaryTechnicianLabel = new Label();
        primaryTechnicianLabel.SetBinding(Label.TextProperty, static (TicketInfoPageViewModel vm) => vm.PrimaryTechnician);

        var primaryLicenseLabel = new Label();
        primaryLicenseLabel.SetBinding(Label.TextProperty, static (TicketInfoPageViewModel vm) => vm.PrimaryLicense);

        var secondaryTechnicianHeader = new Label { Text = "Secondary Technician", FontAttributes = FontAttributes.Bold };
        secondaryTechnicianHeader.SetBinding(VisualElement.IsVisibleProperty, static (TicketInfoPageViewModel vm) => vm.SecondaryTechnician, converter: new IsStringNotNullOrEmptyConverter());
        var secondaryTechnicianLabel = new Label();
        secondaryTechnicianLabel.SetBinding(VisualElement.IsVisibleProperty, static (TicketInfoPageViewModel vm) => vm.SecondaryTechnician, converter: new IsStringNotNullOrEmptyConverter());
        secondaryTechnicianLabel.SetBinding(Label.TextProperty, static (TicketInfoPageViewModel vm) => vm.SecondaryTechnician);

        var secondaryLicenseHeader = new Label { Text = "Secondary License", FontAttributes = FontAttributes.Bold };
        secondaryLicenseHeader.SetBinding(VisualElement.IsVisibleProperty, static (TicketInfoPageViewModel vm) => vm.SecondaryLicense, converter: new IsStringNotNullOrEmptyConverter());
        var secondaryLicenseLabel = new Label();
        secondaryLicenseLabel.SetBinding(VisualElement.IsVisibleProperty, static (TicketInfoPageViewModel vm) => vm.SecondaryLicense, converter: new IsStringNotNullOrEmptyConverter());
        secondaryLicenseLabel.SetBinding(Label.TextProperty, static (TicketInfoPageViewModel vm) => vm.SecondaryLicense);

        var customerPermitLabel = new Label();
        customerPermitLabel.SetBinding(Label.TextProperty, static (TicketInfoPageViewModel vm) => vm.CustomerPermit);

        var customerNameLabel = new Label();
        customerNameLabel.SetBinding(Label.TextProperty, static (TicketInfoPageViewModel vm) => vm.CustomerName);

        var customerAddressLine1Label = new Label();
        customerAddressLine1Label.SetBinding(Label.TextProperty, static (TicketInfoPageViewModel vm) => vm.CustomerAddressLine1);

        var customerAddressLine2Label = new Label();
        customerAddressLine2Label.SetBinding(Label.TextProperty, static (TicketInfoPageViewModel vm) => vm.CustomerAddressLine2);

        var customerSiteHeader = new Label { Text = "Customer Site", FontAttributes = FontAttributes.Bold };
        customerSiteHeader.SetBinding(VisualElement.IsVisibleProperty, static (TicketInfoPageViewModel vm) => vm.CustomerSite, converter: new IsStringNotNullOrEmptyConverter());
        var customerSiteLabel = new Label();
        customerSiteLabel.SetBinding(VisualElement.IsVisibleProperty, static (TicketInfoPageViewModel vm) => vm.CustomerSite, converter: new IsStringNotNullOrEmptyConverter());
        customerSiteLabel.SetBinding(Label.TextProperty, static (TicketInfoPageViewModel vm) => vm.CustomerSite);

        Content = new ScrollView
        {
            Content = new VerticalStackLayout
            {
                Padding = new Thickness(16),
                Spacing = 8,
                Children =
                {
                    customerHeaderLabel,
                    new HorizontalStackLayout { Spacing = 8, Children = { detailsButton, locationsButton } },
                    loadingIndicator,
                    productsView,
                    instructionsLabel,
                    instructionsToggleButton,
                    new HorizontalStackLayout { Spacing = 8, Children = { workOrderLabel, statusPill } },
                    locationsCompleteLabel,
                    locationsIncompleteLabel,
                    locationsNotStartedLabel,
                    supervisorLabel,
                    supervisorPhoneLabel,
                    primaryTechnicianLabel,
                    primaryLicenseLabel,
                    secondaryTechnicianHeader,
                    secondaryTechnicianLabel,
                    secondaryLicenseHeader,
                    secondaryLicenseLabel,
                    customerPermitLabel,
                    customerNameLabel,
                    customerAddressLine1Label,
                    customerAddressLine2Label,
                    customerSiteHeader,
                    customerSiteLabel
                }
            }
        };
    }
}
