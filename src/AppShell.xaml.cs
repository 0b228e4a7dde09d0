/*
 * Configures the app's navigation shell: it registers the route names pages are reached by, paints
 * the shell in staging colours and hooks three shell events. Each content page added without a
 * template gets the connectivity banner and, unless opted out, a help toolbar item. Each finished
 * navigation copies the new page's title into the title label. A pop away from a page implementing
 * IConfirmBackNavigation waits for that page's answer and is cancelled if it declines.
 */
using TelviRia.Interfaces;
using TelviRia.Pages;

namespace TelviRia;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class AppShell : Shell
{
    public AppShell()
    {
        InitializeComponent();
        ApplyEnvironmentTheme();

        Navigating += OnShellNavigating;
        Navigated += OnShellNavigated;
        DescendantAdded += OnDescendantAdded;
        Routing.RegisterRoute("HelpPage", typeof(HelpPage));
        Routing.RegisterRoute("WorkOrdersPage", typeof(WorkOrdersPage));
        Routing.RegisterRoute("TicketsPage", typeof(TicketsPage));
        Routing.RegisterRoute("TicketsSummaryPage", typeof(TicketsSummaryPage));
        Routing.RegisterRoute("TicketInfoPage", typeof(TicketInfoPage));
        Routing.RegisterRoute("TicketDetailsPage", typeof(TicketDetailsPage));
        Routing.RegisterRoute("LocationsPage", typeof(LocationsPage));
        Routing.RegisterRoute("LocationsMapPage", typeof(LocationsMapPage));
        Routing.RegisterRoute("LocationTULVPage", typeof(LocationTULVPage));
        Routing.RegisterRoute("LocationImagesPage", typeof(LocationImagesPage));
        Routing.RegisterRoute("TrackPage", typeof(TrackPage));
    }

    // Amber shell + STAGING badge.
    private void ApplyEnvironmentTheme()
    {
        BackgroundColor = Color.FromArgb("#C2410C"); // Amber
        EnvironmentBadge.IsVisible = true;
        EnvironmentBadge.BackgroundColor = Color.FromArgb("#FDE047"); // Yellow
        EnvironmentLabel.Text = "STAGING";
        EnvironmentLabel.TextColor = Colors.Black;
    }

    // Every page shows the connectivity banner on top. A first ControlTemplate does not pass the page's
    // BindingContext on to its content, so it is passed on here.
    private void OnDescendantAdded(object? sender, ElementEventArgs e)
    {
        // The property pattern matches only pages without a template, so a page that sets its own
        // ControlTemplate keeps it, and a page seen again is not wrapped twice.
        if (e.Element is ContentPage { ControlTemplate: null } page)
        {
            page.ControlTemplate = (ControlTemplate)Resources["ConnectivityBannerTemplate"];
            SetInheritedBindingContext(page.Content, page.BindingContext);
            // and the help button, unless the page hides it or carries its own help icon.
            if (page is not IHideHelpButton && !page.ToolbarItems.Any(t => t.IconImageSource is FileImageSource { File: "icon_help.svg" }))
                page.ToolbarItems.Insert(0, new Views.Controls.HelpToolbarItem());
        }
    }

    // Keep the title label in sync with whatever page is currently active.
    private void OnShellNavigated(object sender, ShellNavigatedEventArgs e) =>
        TitleLabel.Text = CurrentPage?.Title ?? string.Empty;

    private async void OnShellNavigating(object sender, ShellNavigatingEventArgs e)
    {
        // Not awaited: the deferral taken inside holds the navigation, so this handler may return
        // before the confirmation finishes.
        CheckIfShowsConfirmationOnBackNavigation(e);
    }

    private async void CheckIfShowsConfirmationOnBackNavigation(ShellNavigatingEventArgs e)
    {
        if (e.Source == ShellNavigationSource.Pop || e.Source == ShellNavigationSource.PopToRoot)
        {
            if (CurrentPage is IConfirmBackNavigation backNavigation)
            {
                // The deferral stops Shell from finishing the pop while the page's asynchronous
                // prompt is open; without it, the pop would complete before the answer arrives and
                // Cancel would come too late.
                ShellNavigatingDeferral deferral = e.GetDeferral();
                try
                {
                    if (!(await backNavigation.ConfirmBackNavigationAsync()))
                    {
                        e.Cancel();
                    }
                }
                finally 
                {
                    // This runs in finally, so an exception from the prompt still releases the
                    // navigation instead of leaving it pending.
                    deferral.Complete();
                }
            }
        }
    }
}
