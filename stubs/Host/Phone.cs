// Stands in for the phone: Android plus MAUI's platform layer. It boots the app as the OS would, gives its window and
// elements handlers carrying a MauiContext, shows Shell's current page, and performs a user's gestures (see Run).
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Dispatching;
using TelviRia.Services.AccessToken;
using TelviRia.Services.Geolocation;
using TelviRia.Services.Permission;

namespace TelviRia.Host;

public sealed class PhoneOptions
{
    public string? ApiUrl;
    public string DataDir = Path.Combine(Path.GetTempPath(), "telviria-phone-" + Guid.NewGuid().ToString("N")[..8]);
    public bool Online = true, DenyPermissions, EmailApp = true;
    public string AppVersion = "1.0", AppBuild = "1";
    public string TechnicianOid = "11111111-1111-1111-1111-111111111111", TechnicianName = "Alex Rivera", TechnicianEmail = "alex.rivera@telviria.example";
    public Action<MauiAppBuilder>? Configure;
}

public sealed partial class Phone : IDisposable
{
    public readonly PhoneOptions Options;
    public readonly UiThread Ui = new();
    public readonly Device Device;
    public readonly Gps Gps;
    public readonly Permissions Permissions;
    public readonly SignIn SignIn;
    public MauiApp App = null!;
    public Window Window = null!;
    public string ApiUrl = null!;
    // The stub API, run in-process unless PhoneOptions.ApiUrl names one.
    public Microsoft.AspNetCore.Builder.WebApplication? Api;
    readonly List<string> _log = [];

    Phone(PhoneOptions options)
    {
        Options = options;
        Directory.CreateDirectory(options.DataDir);
        Device = new Device(options, Log);
        Permissions = new Permissions(options, Log);
        Gps = new Gps(Permissions);
        SignIn = new SignIn(options, Log);
        Ui.Crashed += e => Log("CRASH " + e);
    }

    void Log(string line) { lock (_log) _log.Add(line); }

    public static Phone Start(Action<PhoneOptions>? configure = null)
    {
        var options = new PhoneOptions();
        configure?.Invoke(options);
        var phone = new Phone(options);
        phone.Ui.Invoke(phone.Boot);
        return phone;
    }

    int Boot()
    {
        Device.Install();
        typeof(MainThread).GetMethod("SetCustomImplementation", BindingFlags.Static | BindingFlags.NonPublic)!
            .Invoke(null, [(Func<bool>)(() => !Ui.IsDispatchRequired), (Action<Action>)(a => Ui.Dispatch(a))]);
        DispatcherProvider.SetCurrent(Ui);
        if (Options.ApiUrl == null) Api = ApiServer.StubApi.Start("http://127.0.0.1:0");
        ApiUrl = Options.ApiUrl ?? Api!.Urls.First() + "/";
        App = MauiProgram.CreateMauiApp(b =>
        {
            b.Services.AddSingleton<IGeolocationService>(Gps);
            b.Services.AddSingleton<IPermissionsService>(Permissions);
            b.Services.AddSingleton<IAccessTokenProvider>(SignIn);
            b.Services.AddHttpClient<Services.Http.RestClient>(c => c.BaseAddress = new Uri(ApiUrl))
                .AddHttpMessageHandler(() => new Network(Device, Ui));
            Options.Configure?.Invoke(b);
        });
        var context = new MauiContext(App.Services);
        var application = (Application)App.Services.GetRequiredService<IApplication>();
        application.Handler = new Handler(context, Log);
        Window = (Window)((IApplication)application).CreateWindow(new ActivationState(context));
        Window.Handler = new Handler(context);
        ((IWindow)Window).Created();
        ((IWindow)Window).Activated();
        Present();
        return 0;
    }

    // Waits until the app is idle; a Shell item it navigated to is then shown, which may start more work.
    void Settle()
    {
        do Ui.WaitIdle(() => Modal != null || Current is { } page && All([page]).OfType<Telerik.Maui.Controls.RadPopup>().Any());
        while (Ui.Invoke(Present));
    }

    public void Dispose()
    {
        Ui.Invoke(() => { ((IWindow)Window).Destroying(); return 0; });
        // The app's process ends here: its tracking timer must not go on writing into the next phone's files.
        Ui.Invoke(() => App.Services.GetRequiredService<Services.Events.IEventsService>().StopTrackingAsync()).Wait();
        App.Dispose();
        Api?.DisposeAsync().AsTask().GetAwaiter().GetResult();
    }

    // The phone's network: when offline, requests fail as they would with no connection.
    // A request in flight keeps the phone from counting as idle.
    sealed class Network(Device device, UiThread ui) : DelegatingHandler
    {
        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct)
        {
            if (device.NetworkAccess != Microsoft.Maui.Networking.NetworkAccess.Internet)
                throw new HttpRequestException("Network is unreachable");
            ui.Hold(1);
            try { return await base.SendAsync(request, ct); } finally { ui.Hold(-1); }
        }
    }

    // What a platform handler gives an element: its MauiContext (Shell builds pages through its services).
    sealed class Handler(IMauiContext context, Action<string>? log = null) : IViewHandler, Microsoft.Maui.Handlers.IWindowHandler
    {
        public IElement? VirtualView { get; private set; }
        public IMauiContext? MauiContext { get; private set; } = context;
        public object PlatformView => VirtualView!;
        public bool HasContainer { get; set; }
        public object? ContainerView => null;
        IView? IViewHandler.VirtualView => VirtualView as IView;
        IWindow Microsoft.Maui.Handlers.IWindowHandler.VirtualView => (IWindow)VirtualView!;
        public void SetMauiContext(IMauiContext mauiContext) => MauiContext = mauiContext;
        public void SetVirtualView(IElement view) => VirtualView = view;
        public void UpdateValue(string property) { }
        public void Invoke(string command, object? args = null)
        {
            if (command == "Terminate") log?.Invoke("app closed");
            if (command is nameof(IView.Focus) or nameof(IView.Unfocus) && VirtualView is IView view) view.IsFocused = command == nameof(IView.Focus);
            (args as RetrievePlatformValueRequest<bool>)?.TrySetResult(true);
        }
        public void DisconnectHandler() => VirtualView = null;
        public Size GetDesiredSize(double w, double h) => Size.Zero;
        public void PlatformArrange(Rect frame) { }
    }
}
