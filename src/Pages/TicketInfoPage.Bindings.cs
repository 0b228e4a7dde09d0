/*
 * Wires the ticket page's controls to TicketInfoPageViewModel with typed, lambda-based bindings.
 * The constructor first runs InitializeComponent, which places the field controls into the layout,
 * and then attaches these bindings. They fall into groups: ticket details, then five popup sheets
 * (start travel, end travel, incomplete locations, complete ticket, and a generic input sheet).
 * Each sheet is opened by a view-model flag bound to the popup's IsOpen and is answered through
 * bound commands. No binding sets a source, so all of them resolve against the page's
 * BindingContext and take effect once a TicketInfoPageViewModel is assigned there.
 */
using Telerik.Maui.Controls;
using TelviRia.ViewModels;

namespace TelviRia.Pages;

public partial class TicketInfoPage : ContentPage
{
    /// <summary>
    /// Private constructor: the fields are already created by their initializers,
    /// InitializeComponent arranges them, and the bindings come last.
    /// </summary>
    private TicketInfoPage()
    {
        InitializeComponent();

        ApplyTicketSheetBindings();
    }

    private void ApplyTicketSheetBindings()
    {
        // Ticket details
        CustomerSiteCombo.SetBinding(RadComboBox.TextProperty,
            static (TicketInfoPageViewModel viewModel) => viewModel.CustomerSite);

        // The same SiteName feeds the combo, the entry and the label.
        SiteNameCombo.SetBinding(RadComboBox.TextProperty,
            static (TicketInfoPageViewModel viewModel) => viewModel.SiteName);

        // SiteNameEntry is created read-only in the layout, so it only shows SiteName.
        SiteNameEntry.SetBinding(Entry.TextProperty,
            static (TicketInfoPageViewModel viewModel) => viewModel.SiteName);

        SiteNameLabel.SetBinding(Label.TextProperty,
            static (TicketInfoPageViewModel viewModel) => viewModel.SiteName);

        ServiceKitCombo.SetBinding(RadComboBox.TextProperty,
            static (TicketInfoPageViewModel viewModel) => viewModel.ServiceKit);

        ServiceDescriptionCombo.SetBinding(RadComboBox.TextProperty,
            static (TicketInfoPageViewModel viewModel) => viewModel.ServiceDescription);

        // Completing the work order is entirely up to the view model's command; the page only
        // forwards the tap.
        CompleteWorkOrderButton.SetBinding(Button.CommandProperty,
            static (TicketInfoPageViewModel viewModel) => viewModel.CompleteWorkOrderCommand);

        // Start Travel panel
        StartTravelSheet.SetBinding(RadPopup.IsOpenProperty,
            static (TicketInfoPageViewModel viewModel) => viewModel.IsStartTravelSheetOpen);

        CancelStartTravelButton.SetBinding(Button.CommandProperty,
            static (TicketInfoPageViewModel viewModel) => viewModel.CancelStartTravelCommand);

        ConfirmStartTravelButton.SetBinding(Button.CommandProperty,
            static (TicketInfoPageViewModel viewModel) => viewModel.ConfirmStartTravelCommand);

        // With a command bound as well, the button is enabled only when both this flag and the
        // command's CanExecute allow it.
        ConfirmStartTravelButton.SetBinding(VisualElement.IsEnabledProperty,
            static (TicketInfoPageViewModel viewModel) => viewModel.ConfirmStartTravelEnabled);

        // Entry.Text binds two-way by default, so the typed miles flow back into
        // StartTravelMilesValue. The numeric keyboard only shapes input and does not validate it.
        StartTravelMilesInput.SetBinding(Entry.TextProperty,
            static (TicketInfoPageViewModel viewModel) => viewModel.StartTravelMilesValue);

        // The hint under the miles box is shown or hidden by ShowStartTravelMilesHint.
        StartTravelMilesHint.SetBinding(VisualElement.IsVisibleProperty,
            static (TicketInfoPageViewModel viewModel) => viewModel.ShowStartTravelMilesHint);

        // The chosen start date and time go to StartTravelDateTime.
        StartTravelDatePicker.SetBinding(RadDateTimePicker.DateProperty,
            static (TicketInfoPageViewModel viewModel) => viewModel.StartTravelDateTime);

        // End Travel panel
        EndTravelSheet.SetBinding(RadPopup.IsOpenProperty,
            static (TicketInfoPageViewModel viewModel) => viewModel.IsEndTravelSheetOpen);

        CancelEndTravelButton.SetBinding(Button.CommandProperty,
            static (TicketInfoPageViewModel viewModel) => viewModel.CancelEndTravelCommand);

        ConfirmEndTravelButton.SetBinding(Button.CommandProperty,
            static (TicketInfoPageViewModel viewModel) => viewModel.ConfirmEndTravelCommand);

        ConfirmEndTravelButton.SetBinding(VisualElement.IsEnabledProperty,
            static (TicketInfoPageViewModel viewModel) => viewModel.ConfirmEndTravelEnabled);

        // Two-way by default, like the start miles, so the typed value reaches
        // EndTravelMilesValue.
        EndTravelMilesInput.SetBinding(Entry.TextProperty,
            static (TicketInfoPageViewModel viewModel) => viewModel.EndTravelMilesValue);

        // The hint text in the layout says end miles must be greater than start miles; when it
        // shows depends only on ShowEndTravelMilesHint.
        EndTravelMilesHint.SetBinding(VisualElement.IsVisibleProperty,
            static (TicketInfoPageViewModel viewModel) => viewModel.ShowEndTravelMilesHint);

        EndTravelDatePicker.SetBinding(RadDateTimePicker.DateProperty,
            static (TicketInfoPageViewModel viewModel) => viewModel.EndTravelDateTime);

        // Incomplete Locations panel
        IncompleteLocationsSheet.SetBinding(RadPopup.IsOpenProperty,
            static (TicketInfoPageViewModel viewModel) => viewModel.IsIncompleteLocationsSheetOpen);

        ConfirmIncompleteLocationsButton.SetBinding(Button.CommandProperty,
            static (TicketInfoPageViewModel viewModel) => viewModel.ConfirmIncompleteLocationsCommand);

        CancelIncompleteLocationsButton.SetBinding(Button.CommandProperty,
            static (TicketInfoPageViewModel viewModel) => viewModel.CancelIncompleteLocationsCommand);

        // Complete Ticket panel
        CompleteTicketSheet.SetBinding(RadPopup.IsOpenProperty,
            static (TicketInfoPageViewModel viewModel) => viewModel.IsCompleteTicketSheetOpen);

        // The date text comes straight from CompleteTicketDateTime.
        CompleteTicketDateLabel.SetBinding(Label.TextProperty,
            static (TicketInfoPageViewModel viewModel) => viewModel.CompleteTicketDateTime);

        CompleteTicketTechLabel.SetBinding(Label.TextProperty,
            static (TicketInfoPageViewModel viewModel) => viewModel.CompleteTicketTechName);

        // Complete and Incomplete are separate commands, so the view model learns the choice from
        // which command runs.
        ChooseCompleteTicketButton.SetBinding(Button.CommandProperty,
            static (TicketInfoPageViewModel viewModel) => viewModel.ChooseCompleteTicketCommand);

        ChooseIncompleteTicketButton.SetBinding(Button.CommandProperty,
            static (TicketInfoPageViewModel viewModel) => viewModel.ChooseIncompleteTicketCommand);

        CancelCompleteTicketButton.SetBinding(Button.CommandProperty,
            static (TicketInfoPageViewModel viewModel) => viewModel.CancelCompleteTicketCommand);

        // Input sheet
        InputSheet.SetBinding(RadPopup.IsOpenProperty,
            static (TicketInfoPageViewModel viewModel) => viewModel.IsInputSheetOpen);

        CancelInputButton.SetBinding(Button.CommandProperty,
            static (TicketInfoPageViewModel viewModel) => viewModel.CancelInputCommand);

        // The title label is created with empty text and takes its text from InputSheetTitle.
        InputSheetTitleLabel.SetBinding(Label.TextProperty,
            static (TicketInfoPageViewModel viewModel) => viewModel.InputSheetTitle);

        ConfirmInputButton.SetBinding(Button.CommandProperty,
            static (TicketInfoPageViewModel viewModel) => viewModel.ConfirmInputCommand);

        // Save is enabled by ConfirmInputEnabled together with the command's CanExecute.
        ConfirmInputButton.SetBinding(VisualElement.IsEnabledProperty,
            static (TicketInfoPageViewModel viewModel) => viewModel.ConfirmInputEnabled);

        // Two-way by default, so typing updates InputSheetValue.
        InputSheetValueBox.SetBinding(Entry.TextProperty,
            static (TicketInfoPageViewModel viewModel) => viewModel.InputSheetValue);

        // Pressing return in the box runs the same ConfirmInputCommand as the Save button.
        InputSheetValueBox.SetBinding(Entry.ReturnCommandProperty,
            static (TicketInfoPageViewModel viewModel) => viewModel.ConfirmInputCommand);
    }
}
