// Stands in for CommunityToolkit.Maui's PopupOptions, popup result and Page.ShowPopupAsync.
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.Views;
using Microsoft.Maui.Controls.Shapes;

namespace CommunityToolkit.Maui
{
    public class PopupOptions
    {
        public bool CanBeDismissedByTappingOutsideOfPopup { get; set; } = true;

        public Shape? Shape { get; set; }

        public Shadow? Shadow { get; set; }
    }
}

namespace CommunityToolkit.Maui.Core
{
    public record PopupResult<T>(T? Result, bool WasDismissedByTappingOutsideOfPopup);
}

namespace CommunityToolkit.Maui.Extensions
{
    public static class PopupExtensions
    {
        // Shows the popup in a modal page and completes when it closes, with what CloseAsync gave.
        public static async Task<PopupResult<T>> ShowPopupAsync<T>(this Page page, Popup<T> popup, PopupOptions? options = null)
        {
            var popupPage = new PopupPage(popup, options ?? new PopupOptions(), page.Navigation);
            await page.Navigation.PushModalAsync(popupPage);
            var (result, dismissed) = await popupPage.Closed;
            return new PopupResult<T>(result is T value ? value : default, dismissed);
        }
    }
}
