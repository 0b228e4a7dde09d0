using CommunityToolkit.Maui;
using CommunityToolkit.Maui.Core;
using FluentValidation;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.LifecycleEvents;
using Microsoft.Maui.Maps;
using TelviRia.Pages;
using TelviRia.Services;
using TelviRia.ViewModels;
#if ANDROID
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.OS;
using AndroidX.Core.Content;
using Microsoft.Maui.Handlers;
#endif

namespace TelviRia;

public static partial class MauiProgram
{
    public static MauiApp CreateMauiApp(Action<MauiAppBuilder>? configure = null)
    {

        var builder = MauiApp.CreateBuilder();
        builder
            .UseMauiApp<App>()
            .UseMauiCommunityToolkitCore()
            .UseMauiCommunityToolkit()
            .ConfigureFonts(fonts =>
            {
                fonts.AddFont("OpenSans-Regular.ttf", "OpenSansRegular");
                fonts.AddFont("OpenSans-Semibold.ttf", "OpenSansSemibold");
                fonts.AddFont("OpenSans-Bold.ttf", "OpenSansBold");
                fonts.AddFont("MauiMaterialAssets.ttf", "MauiMaterialAssets");
                fonts.AddFont("MaterialOutlined-Regular.otf", "MaterialOutlinedRegular");
            })
            .ConfigureLifecycleEvents(events =>
            {
#if ANDROID
                events.AddAndroid(android => android
                    .OnApplicationCreate(c =>
                    {
                        Android.Util.Log.Debug("AppLog", $"Receiving alarms permission: {c.CheckSelfPermission(Android.Manifest.Permission.ReceiveBootCompleted) == Android.Content.PM.Permission.Granted}");
                        Android.Util.Log.Debug("AppLog", $"Post notifications permission: {c.CheckSelfPermission(Android.Manifest.Permission.PostNotifications) == Android.Content.PM.Permission.Granted}");
                        Android.Util.Log.Debug("AppLog", $"Wake lock permission: {c.CheckSelfPermission(Android.Manifest.Permission.WakeLock) == Android.Content.PM.Permission.Granted}");
                    }))
#endif
                ;
            });

#if DEBUG
        builder.Logging.AddDebug();
        builder.Logging.SetMinimumLevel(LogLevel.Trace);
#endif

        builder.RegisterServices()
            .RegisterViewModels().RegisterViews();
#if ANDROID
        builder.ConfigureMauiHandlers(handlers =>
        {
            handlers.AddHandler<Microsoft.Maui.Controls.Maps.Map, CustomMapHandler>();
        });
#endif
        configure?.Invoke(builder);
        return builder.Build();
    }

#if ANDROID
    public class CustomMapHandler : Microsoft.Maui.Maps.Handlers.MapHandler
    {
        protected override async void ConnectHandler(MapView androidView)
        {
            base.ConnectHandler(androidView);
            var permission = await Permissions.RequestAsync<Permissions.LocationWhenInUse>();
            await Permissions.RequestAsync<Permissions.LocationAlways>();
            Android.Util.Log.Debug("AppLog", $"Location permission denied: {permission != Microsoft.Maui.ApplicationModel.PermissionStatus.Granted}");
            if (permission != Microsoft.Maui.ApplicationModel.PermissionStatus.Granted)
            {
                if (!await Permissions.ShouldShowRationaleAsync<Permissions.LocationWhenInUse>())
                {
                    Microsoft.Maui.ApplicationModel.AppInfo.Current.ShowSettingsUI();
                }

                await Shell.Current.DisplayAlertAsync("Error", "In order to success a ticket, you must enable location tracking", "OK");
                return;
            }
            PlatformView.GetMapAsync(new MapReadyCallback(
                onMapReady: googleMap => { googleMap.MyLocationEnabled = true; }
            ));
        }

        class MapReadyCallback(Action<GoogleMap> onMapReady) : Java.Lang.Object, IOnMapReadyCallback
        {
            public void OnMapReady(GoogleMap googleMap) => onMapReady?.Invoke(googleMap);
        }
    }
#endif

}
