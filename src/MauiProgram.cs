using Microsoft.Extensions.DependencyInjection;

namespace TelviRia;

public static partial class MauiProgram
{
    public static MauiAppBuilder RegisterServices(this MauiAppBuilder builder)
    {
        builder.Services.AddHttpClient<Services.Http.RestClient>(client =>
        {
            client.BaseAddress = new Uri("https://api-test.example/");
            client.Timeout = TimeSpan.FromSeconds(30);
        }).ConfigurePrimaryHttpMessageHandler(() =>
        {
            return new SocketsHttpHandler()
            {
                PooledConnectionLifetime = TimeSpan.FromMinutes(5),
                PooledConnectionIdleTimeout = TimeSpan.FromMinutes(2),
            };
        });
        builder.Services.AddSingleton<Services.AlertDialog.IAlertDialogService, Services.AlertDialog.AlertDialogService>();
        builder.Services.AddSingleton<Services.Storage.IStorageService, Services.Storage.LocalStorageService>();
        builder.Services.AddSingleton<Services.AccessToken.IAccessTokenProvider, Services.AccessToken.MsalAccessTokenProvider>();
        builder.Services.AddSingleton<Services.WorkOrderQuery.IWorkOrderQueryService, Services.WorkOrderQuery.WorkOrderQueryService>();
        builder.Services.AddSingleton<Services.Permission.IPermissionsService, Services.Permission.PermissionsService>();
        builder.Services.AddSingleton<Services.EmailService.IEmailService, Services.EmailService.EmailService>();
        builder.Services.AddSingleton<Services.Api.ApiService>();
        builder.Services.AddSingleton<Services.Auth.AuthService>();

        //Decorator
        builder.Services.AddSingleton<Services.Auth.IAuthService>(sp =>
        {
            var inner = sp.GetRequiredService<Services.Auth.AuthService>();
            var storage = sp.GetRequiredService<Services.Storage.IStorageService>();
            return new Services.Auth.AuthServiceWithStorage(inner, storage);
        });

        builder.Services.AddSingleton<Services.Api.IApiService>(sp =>
        {
            var inner = sp.GetRequiredService<Services.Api.ApiService>();
            var storage = sp.GetRequiredService<Services.Storage.IStorageService>();
            return new Services.Api.ApiServiceWithStorage(inner, storage);
        });
#if ANDROID
        builder.Services.AddSingleton<Services.Geolocation.IGeolocationService>(sp =>
        {
            var permissionsService = sp.GetRequiredService<Services.Permission.IPermissionsService>();
            return new Platforms.Android.AndroidGeolocationService(permissionsService);
        });
#endif
        builder.Services.AddSingleton<Services.Events.IEventsService>(sp =>
        {
            var geo = sp.GetRequiredService<Services.Geolocation.IGeolocationService>();
            var storage = sp.GetRequiredService<Services.Storage.IStorageService>();
            var apiSvc = sp.GetRequiredService<Services.Api.IApiService>();
            return new Services.Events.EventsService(geo, storage, apiSvc);
        });
        return builder;
    }

    public static MauiAppBuilder RegisterViewModels(this MauiAppBuilder builder)
    {
        builder.Services.AddTransient<ViewModels.HelpPageViewModel>();
        builder.Services.AddTransient<ViewModels.MainPageViewModel>();
        builder.Services.AddTransient<ViewModels.SessionRecoveryPageViewModel>();
        builder.Services.AddTransient<ViewModels.LoginPageViewModel>();
        builder.Services.AddTransient<ViewModels.WorkOrdersPageViewModel>();
        builder.Services.AddTransient<ViewModels.TicketsPageViewModel>();
        builder.Services.AddTransient<ViewModels.TicketsSummaryPageViewModel>();
        builder.Services.AddTransient<ViewModels.TicketInfoPageViewModel>();
        builder.Services.AddTransient<ViewModels.TicketDetailsPageViewModel>();
        builder.Services.AddTransient<ViewModels.LocationsPageViewModel>();
        builder.Services.AddTransient<ViewModels.LocationsMapPageViewModel>();
        builder.Services.AddTransient<ViewModels.LocationTULVPageViewModel>();
        builder.Services.AddTransient<ViewModels.LocationImagesPageViewModel>();
        builder.Services.AddTransient<ViewModels.TrackPageViewModel>();
        return builder;
    }

    public static MauiAppBuilder RegisterViews(this MauiAppBuilder builder)
    {
        builder.Services.AddTransient<Pages.HelpPage>();
        builder.Services.AddTransient<Pages.OnboardingPage>();
        builder.Services.AddTransient<Pages.MainPage>();
        builder.Services.AddTransient<Pages.SessionRecoveryPage>();
        builder.Services.AddTransient<Pages.LoginPage>();
        builder.Services.AddTransient<Pages.WorkOrdersPage>();
        builder.Services.AddTransient<Pages.TicketsPage>();
        builder.Services.AddTransient<Pages.TicketsSummaryPage>();
        builder.Services.AddTransient<Pages.TicketInfoPage>();
        builder.Services.AddTransient<Pages.TicketDetailsPage>();
        builder.Services.AddTransient<Pages.LocationsPage>();
        builder.Services.AddTransient<Pages.LocationsMapPage>();
        builder.Services.AddTransient<Pages.LocationTULVPage>();
        builder.Services.AddTransient<Pages.LocationImagesPage>();
        builder.Services.AddTransient<Pages.TrackPage>();

        return builder;
    }

}
