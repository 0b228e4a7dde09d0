/*
 * Shows the work order list and opens the shared onboarding modal from a toolbar help button. The
 * first appearance after a "login" query value may show onboarding, then starts a sync and a
 * version warning; every other appearance only refreshes the list.
 */
using System.Windows.Input;
using TelviRia.Interfaces;
using TelviRia.ViewModels;

namespace TelviRia.Pages;

[QueryProperty(nameof(From), "from")]
public partial class WorkOrdersPage : ContentPage, IConfirmBackNavigation
{
    private readonly OnboardingPage _onboardingPage;
    /// <summary>
    /// Casts BindingContext, so it only works after the constructor assigns the view model.
    /// </summary>
    private WorkOrdersPageViewModel ViewModel => (WorkOrdersPageViewModel)BindingContext;
    public ICommand WorkOrderPressedCommand => ViewModel.WorkOrderPressedCommand;

    public string? From { get; set; }
    /// <summary>
    /// Keeps the login path to one run per page instance.
    /// </summary>
    private bool _isFirstLoad = true;

    public WorkOrdersPage(WorkOrdersPageViewModel vm, OnboardingPage onboardingPage)
    {
        _onboardingPage = onboardingPage;
        InitializeComponent();
        BindingContext = vm;

        ToolbarItems.Add(new ToolbarItem
        {
            IconImageSource = "icon_help.svg",
            Order = ToolbarItemOrder.Primary,
            Priority = 1,
            Command = new Command(async () =>
                await Navigation.PushModalAsync(_onboardingPage, false))
        });
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();

        if (From == "login" && _isFirstLoad)
        {
            _isFirstLoad = false;

            if (OnboardingPage.ShouldShow())
            {
                // Defers the modal push until the current OnAppearing call has returned.
                await Task.Yield();
                await Navigation.PushModalAsync(_onboardingPage, false);
            }

            ViewModel.SyncWorkOrders();
            ViewModel.ShowVersionWarningAsync();
        }
        else
        {
            ViewModel.RefreshList();
        }
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        // Clearing From means a later return takes the refresh path.
        From = null;
    }

    public async Task<bool> ConfirmBackNavigationAsync()
        => await ViewModel.ConfirmExitAsync();
}
