/*
 * Builds TicketInfoPage's control tree in code. Controls that the binding code also uses are
 * readonly fields; the rest are locals that InitializeComponent creates and binds. The content is
 * a Grid whose first child is a scrolling column of ticket, status, people and customer details,
 * followed by the five popup sheets. Sheet puts its children in a white, padded column aligned to
 * the bottom over a backdrop, and Buttons lines buttons up at the right edge.
 */
using CommunityToolkit.Maui.Converters;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Maps;
using Telerik.Maui.Controls;
using TelviRia.ViewModels;
using TelviRia.Views.Layouts;

namespace TelviRia.Pages;

public partial class TicketInfoPage : ContentPage
{
    /// <summary>
    /// Readonly fields so that ApplyTicketSheetBindings can reach the same instances that the
    /// layout places.
    /// </summary>
    private readonly RadComboBox CustomerSiteCombo = new(), SiteNameCombo = new(), ServiceKitCombo = new(), ServiceDescriptionCombo = new();
    private readonly Entry SiteNameEntry = new() { IsReadOnly = true };
    private readonly Label SiteNameLabel = new();
    private readonly Button EditSiteNameButton = new() { Text = "Edit Site Name" };
    private readonly Button CompleteWorkOrderButton = new() { Text = "Complete Work Order" };

    /// <summary>
    /// One popup per sheet; Sheet fills each with content, and their IsOpen bindings live in the
    /// binding code.
    /// </summary>
    private readonly RadPopup StartTravelSheet = new(), EndTravelSheet = new(), IncompleteLocationsSheet = new(), CompleteTicketSheet = new(), InputSheet = new();
    private readonly Entry StartTravelMilesInput = new() { Keyboard = Keyboard.Numeric, Placeholder = "Start miles" };
    private readonly Entry EndTravelMilesInput = new() { Keyboard = Keyboard.Numeric, Placeholder = "End miles" };
    private readonly Entry InputSheetValueBox = new();
    private readonly Label StartTravelMilesHint = new() { Text = "Enter the odometer miles" };
    private readonly Label EndTravelMilesHint = new() { Text = "End miles must be greater than start miles" };
    private readonly RadDateTimePicker StartTravelDatePicker = new(), EndTravelDatePicker = new();
    /// <summary>
    /// InputSheetTitleLabel starts with empty text from SheetTitle; its real text arrives through a
    /// binding.
    /// </summary>
    private readonly Label CompleteTicketDateLabel = new(), CompleteTicketTechLabel = new(), InputSheetTitleLabel = SheetTitle("");
    private readonly Button CancelStartTravelButton = new() { Text = "Cancel" }, ConfirmStartTravelButton = new() { Text = "Start Travel" };
    private readonly Button CancelEndTravelButton = new() { Text = "Cancel" }, ConfirmEndTravelButton = new() { Text = "End Travel" };
    private readonly Button CancelIncompleteLocationsButton = new() { Text = "Cancel" }, ConfirmIncompleteLocationsButton = new() { Text = "Continue" };
    private readonly Button CancelCompleteTicketButton = new() { Text = "Cancel" }, ChooseCompleteTicketButton = new() { Text = "Complete" }, ChooseIncompleteTicketButton = new() { Text = "Incomplete" };
    private readonly Button CancelInputButton = new() { Text = "Cancel" }, ConfirmInputButton = new() { Text = "Save" };

    /// <summary>
    /// Shared title style for every sheet: 18-point bold.
    /// </summary>
    private static Label SheetTitle(string text) => new() { Text = text, FontSize = 18, FontAttributes = FontAttributes.Bold };

    /// <summary>
    /// Replaces the popup's content and returns the same popup, so the call can sit inline in the
    /// Grid's Children. Children are added in argument order, top to bottom.
    /// </summary>
    private static RadPopup Sheet(RadPopup sheet, params View[] children)
    {
        var stack = new VerticalStackLayout { Padding = new Thickness(20), Spacing = 12, BackgroundColor = Colors.White, VerticalOptions = LayoutOptions.End };
        foreach (var child in children)
            stack.Children.Add(child);
        // The stack sits at the bottom of a Grid that fills the popup, so the rest of the popup
        // shows the backdrop colour.
        sheet.Content = new Grid { BackgroundColor = Color.FromArgb("#80000000"), Children = { stack } };
        return sheet;
    }

    /// <summary>
    /// Buttons keep argument order, so Cancel is leftmost in every sheet that passes it first.
    /// </summary>
    private static HorizontalStackLayout Buttons(params Button[] buttons)
    {
        var row = new HorizontalStackLayout { Spacing = 12, HorizontalOptions = LayoutOptions.End };
        foreach (var button in buttons)
            row.Children.Add(button);
        return row;
    }

    /// <summary>
    /// Binds the locals as it creates them, then assembles the page. The secondary technician,
    /// secondary licence and customer site rows hide their header and value when the text is null
    /// or empty, through IsStringNotNullOrEmptyConverter. Both supervisor labels run
    /// CallSupervisorCommand when tapped. The sheets are added after the scroll view, so they draw
    /// above it in the Grid.
    /// </summary>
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

        var productsView = new CollectionView { ItemTemplate = new DataTemplate(() => new ProductListItem()) };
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

        EditSiteNameButton.SetBinding(Button.CommandProperty, static (TicketInfoPageViewModel vm) => vm.EditSiteNameCommand);

        var scrollView = new ScrollView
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
                    customerSiteLabel,
                    CustomerSiteCombo,
                    new Label { Text = "Site Name", FontAttributes = FontAttributes.Bold },
                    SiteNameCombo,
                    SiteNameEntry,
                    new HorizontalStackLayout { Spacing = 8, Children = { SiteNameLabel, EditSiteNameButton } },
                    new Label { Text = "Service Kit", FontAttributes = FontAttributes.Bold },
                    ServiceKitCombo,
                    new Label { Text = "Service Description", FontAttributes = FontAttributes.Bold },
                    ServiceDescriptionCombo,
                    CompleteWorkOrderButton
                }
            }
        };

        Content = new Grid
        {
            Children =
            {
                scrollView,
                Sheet(StartTravelSheet, SheetTitle("Start Travel"), new Label { Text = "Start miles" }, StartTravelMilesInput, StartTravelMilesHint,
                    StartTravelDatePicker, Buttons(CancelStartTravelButton, ConfirmStartTravelButton)),
                Sheet(IncompleteLocationsSheet, SheetTitle("Incomplete Locations"),
                    new Label { Text = "Some locations are not complete. Continue anyway?" },
                    Buttons(CancelIncompleteLocationsButton, ConfirmIncompleteLocationsButton)),
                Sheet(CompleteTicketSheet, SheetTitle("Complete Ticket"), CompleteTicketDateLabel, CompleteTicketTechLabel,
                    Buttons(CancelCompleteTicketButton, ChooseIncompleteTicketButton, ChooseCompleteTicketButton)),
                Sheet(EndTravelSheet, SheetTitle("End Travel"), new Label { Text = "End miles" }, EndTravelMilesInput, EndTravelMilesHint,
                    EndTravelDatePicker, Buttons(CancelEndTravelButton, ConfirmEndTravelButton)),
                Sheet(InputSheet, InputSheetTitleLabel, InputSheetValueBox, Buttons(CancelInputButton, ConfirmInputButton))
            }
        };
    }
}
