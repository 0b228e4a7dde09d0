// Stands in for CommunityToolkit.Maui's Popup, Popup<T> and the modal page a shown popup lives in.
namespace CommunityToolkit.Maui.Views;

public class Popup : ContentView
{
    internal Func<object?, Task>? Closer;

    public Task CloseAsync() => Close(null);

    /// <summary>
    /// A popup that is not shown has no closer, so closing it does nothing in this stub, unlike the
    /// toolkit, which throws when no PopupPage holds the popup.
    /// </summary>
    private protected Task Close(object? result) => Closer?.Invoke(result) ?? Task.CompletedTask;
}

public class Popup<T> : Popup
{
    public Task CloseAsync(T result) => Close(result);
}

public class PopupPage : ContentPage
{
    private readonly INavigation _navigation;
    private readonly TaskCompletionSource<(object? Result, bool Dismissed)> _closed = new();

    internal PopupPage(Popup popup, PopupOptions options, INavigation navigation)
    {
        Popup = popup;
        Options = options;
        _navigation = navigation;
        Content = new Border
        {
            StrokeShape = options.Shape,
            Shadow = options.Shadow!,
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center,
            Content = popup
        };
        popup.Closer = result => CloseAsync(result, false);
    }

    public Popup Popup { get; }

    public PopupOptions Options { get; }

    internal Task<(object? Result, bool Dismissed)> Closed => _closed.Task;

    // A tap outside the popup closes it as dismissed, when the options allow it.
    public Task TapOutsideAsync() =>
        Options.CanBeDismissedByTappingOutsideOfPopup ? CloseAsync(null, true) : Task.CompletedTask;

    protected override bool OnBackButtonPressed()
    {
        _ = TapOutsideAsync();
        return true;
    }

    private async Task CloseAsync(object? result, bool dismissed)
    {
        if (Popup.Closer is null)
            return;
        Popup.Closer = null;
        try
        {
            await _navigation.PopModalAsync();
        }
        finally
        {
            _closed.SetResult((result, dismissed));
        }
    }
}
