using System.Diagnostics.CodeAnalysis;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Networking;

namespace TelviRia.Views.Controls;

/// <summary>
/// Displays an "Online" banner and version warning at the top of the
/// app. The banner turns red with a warning when offline; the version label
/// hides when the app is up to date.
/// </summary>
public partial class ConnectivityBannerView : ContentView
{
    /// <summary>Tracks whether device has gone offline to show sync reminder.</summary>
    private bool _hasGoneOffline;

    public ConnectivityBannerView()
    {
        InitializeComponent();
    }
    
    protected override void OnHandlerChanged()
    {
        base.OnHandlerChanged();

        if (Handler is not null)
        {
            UpdateBanner(Connectivity.Current.NetworkAccess);
            VersionLabel.IsVisible = Config.AppState.IsVersionOutdated;
            Connectivity.Current.ConnectivityChanged += OnConnectivityChanged;
        }
        else
        {
            Connectivity.Current.ConnectivityChanged -= OnConnectivityChanged;
        }
    }

    private void OnConnectivityChanged(object? sender, ConnectivityChangedEventArgs e)
    {
        MainThread.BeginInvokeOnMainThread(() => UpdateBanner(e.NetworkAccess));
    }

    private void UpdateBanner(NetworkAccess access)
    {
        bool online = access == NetworkAccess.Internet;

        if (!online)
        {
            _hasGoneOffline = true;
        }

        BannerIcon.Text = online
            ? "\uE63E"
            : "\uE648";
        BannerLabel.Text = online
            ? (_hasGoneOffline ? "Online - Remember to Sync your Data" : "Online")
            : "No Internet Connection - Data Not Sync";

        BannerGrid.BackgroundColor = online
            ? Color.FromArgb("#0095C8")  // Dalradex Blue
            : Color.FromArgb("#A30C0C"); // Dalradex Red
    }
}
