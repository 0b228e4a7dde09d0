// Stands in for the phone's platform services behind MAUI Essentials (Android's preferences, files, network,
// camera/gallery, mail app, dialler, screen), given to Essentials through their internal SetDefault/SetCurrent.
using System.Globalization;
using System.Reflection;
using System.Text.Json;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.Communication;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Media;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Storage;

namespace TelviRia.Host;

public sealed class Device(PhoneOptions options, Action<string> log) : IPreferences, IFileSystem, IAppInfo, IDeviceInfo,
    IConnectivity, IMediaPicker, IEmail, IPhoneDialer, IDeviceDisplay
{
    public readonly List<EmailMessage> Emails = [];
    public readonly List<string> Dialled = [];
    public readonly Queue<string> Photos = new();
    Dictionary<string, string>? _prefs;
    NetworkAccess _access = options.Online ? NetworkAccess.Internet : NetworkAccess.None;
    bool _keepScreenOn;

    public void Install()
    {
        Directory.CreateDirectory(AppDataDirectory);
        Directory.CreateDirectory(CacheDirectory);
        foreach (var (type, setter) in new[] { (typeof(Preferences), "SetDefault"), (typeof(FileSystem), "SetCurrent"),
                     (typeof(AppInfo), "SetCurrent"), (typeof(DeviceInfo), "SetCurrent"), (typeof(Connectivity), "SetCurrent"),
                     (typeof(MediaPicker), "SetDefault"), (typeof(Email), "SetDefault"), (typeof(PhoneDialer), "SetDefault"),
                     (typeof(DeviceDisplay), "SetCurrent") })
            type.GetMethod(setter, BindingFlags.Static | BindingFlags.NonPublic)!.Invoke(null, [this]);
    }

    // Preferences: kept in prefs.json in the data folder, so they outlive a restart as on the phone.
    string PrefsFile => Path.Combine(options.DataDir, "prefs.json");
    Dictionary<string, string> Prefs => _prefs ??= File.Exists(PrefsFile)
        ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(PrefsFile))! : [];
    static string Key(string key, string? shared) => shared == null ? key : shared + "/" + key;
    void SavePrefs() => File.WriteAllText(PrefsFile, JsonSerializer.Serialize(Prefs));
    public bool ContainsKey(string key, string? sharedName) => Prefs.ContainsKey(Key(key, sharedName));
    public void Remove(string key, string? sharedName) { Prefs.Remove(Key(key, sharedName)); SavePrefs(); }
    public void Clear(string? sharedName)
    {
        foreach (var k in Prefs.Keys.Where(k => sharedName == null ? !k.Contains('/') : k.StartsWith(sharedName + "/")).ToList())
            Prefs.Remove(k);
        SavePrefs();
    }
    /// <summary>
    /// Any value that Convert.ToString can render is stored here, whereas Essentials preferences
    /// throw NotSupportedException for types outside their supported set.
    /// </summary>
    public void Set<T>(string key, T value, string? sharedName)
    {
        if (value == null) Prefs.Remove(Key(key, sharedName));
        else Prefs[Key(key, sharedName)] = value switch
        {
            DateTime d => d.ToString("o"),
            DateTimeOffset d => d.ToString("o"),
            _ => Convert.ToString(value, CultureInfo.InvariantCulture)!,
        };
        SavePrefs();
    }
    public T Get<T>(string key, T defaultValue, string? sharedName)
    {
        if (!Prefs.TryGetValue(Key(key, sharedName), out var s)) return defaultValue;
        var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
        return (T)(type == typeof(DateTime) ? DateTime.Parse(s, null, DateTimeStyles.RoundtripKind)
            : type == typeof(DateTimeOffset) ? DateTimeOffset.Parse(s, null, DateTimeStyles.RoundtripKind)
            : Convert.ChangeType(s, type, CultureInfo.InvariantCulture));
    }

    public string AppDataDirectory => Path.Combine(options.DataDir, "files");
    public string CacheDirectory => Path.Combine(options.DataDir, "cache");
    public Task<Stream> OpenAppPackageFileAsync(string filename) => Task.FromResult<Stream>(File.OpenRead(Path.Combine(AppContext.BaseDirectory, filename)));
    public Task<bool> AppPackageFileExistsAsync(string filename) => Task.FromResult(File.Exists(Path.Combine(AppContext.BaseDirectory, filename)));

    public string PackageName => "com.telviria.app";
    public string Name => "TelviRia";
    public string VersionString => options.AppVersion;
    public Version Version => Version.Parse(options.AppVersion.Contains('.') ? options.AppVersion : options.AppVersion + ".0");
    public string BuildString => options.AppBuild;
    /// <summary>
    /// This only writes a log line and opens nothing, where the platform shows the app's settings
    /// screen. The theme and layout direction below are also fixed rather than read from the
    /// system.
    /// </summary>
    public void ShowSettingsUI() => log("settings opened");
    public AppTheme RequestedTheme => AppTheme.Light;
    public AppPackagingModel PackagingModel => AppPackagingModel.Packaged;
    public LayoutDirection RequestedLayoutDirection => LayoutDirection.LeftToRight;

    /// <summary>
    /// These are fixed answers, so every run reports the same Android 14 phone whatever machine it
    /// runs on.
    /// </summary>
    public string Model => "Pixel 7";
    public string Manufacturer => "Google";
    string IDeviceInfo.Name => "Field phone";
    string IDeviceInfo.VersionString => "14";
    Version IDeviceInfo.Version => new(14, 0);
    public DevicePlatform Platform => DevicePlatform.Android;
    public DeviceIdiom Idiom => DeviceIdiom.Phone;
    public DeviceType DeviceType => DeviceType.Physical;

    public NetworkAccess NetworkAccess => _access;
    public IEnumerable<ConnectionProfile> ConnectionProfiles => _access == NetworkAccess.Internet ? [ConnectionProfile.WiFi] : [];
    public event EventHandler<ConnectivityChangedEventArgs>? ConnectivityChanged;
    public void SetOnline(bool online)
    {
        _access = online ? NetworkAccess.Internet : NetworkAccess.None;
        ConnectivityChanged?.Invoke(this, new ConnectivityChangedEventArgs(_access, ConnectionProfiles));
    }

    // Camera and gallery hand out the photos queued with "photo PATH"; none queued is the user backing out.
    public bool IsCaptureSupported => true;
    Task<FileResult?> NextPhoto() => Task.FromResult(Photos.TryDequeue(out var p) ? new FileResult(p) : null);
    public Task<FileResult?> CapturePhotoAsync(MediaPickerOptions? o = null) => NextPhoto();
    public Task<FileResult?> PickPhotoAsync(MediaPickerOptions? o = null) => NextPhoto();
    public async Task<List<FileResult>> PickPhotosAsync(MediaPickerOptions? o = null)
    {
        var list = new List<FileResult>();
        while (list.Count < (o?.SelectionLimit is > 0 ? o.SelectionLimit : int.MaxValue) && await NextPhoto() is { } f) list.Add(f);
        return list;
    }
    /// <summary>
    /// Videos are never offered: every video pick or capture gives null or an empty list without
    /// showing any picker.
    /// </summary>
    public Task<FileResult?> PickVideoAsync(MediaPickerOptions? o = null) => Task.FromResult<FileResult?>(null);
    public Task<List<FileResult>> PickVideosAsync(MediaPickerOptions? o = null) => Task.FromResult(new List<FileResult>());
    public Task<FileResult?> CaptureVideoAsync(MediaPickerOptions? o = null) => Task.FromResult<FileResult?>(null);

    public bool IsComposeSupported => options.EmailApp;
    public Task ComposeAsync(EmailMessage? message)
    {
        if (!options.EmailApp) throw new FeatureNotSupportedException("No e-mail app.");
        Emails.Add(message!);
        log($"e-mail to {string.Join(", ", message!.To ?? [])}: {message.Subject}"
            + string.Concat((message.Attachments ?? []).Select(a => $" [{Path.GetFileName(a.FullPath)}]")));
        return Task.CompletedTask;
    }

    public bool IsSupported => true;
    /// <summary>
    /// The number is not checked here, unlike the Essentials dialer, which throws
    /// ArgumentNullException for a null, empty or blank number.
    /// </summary>
    public void Open(string number) { Dialled.Add(number); log("dialled " + number); }

    public bool KeepScreenOn { get => _keepScreenOn; set { if (_keepScreenOn != value) log("keep screen on: " + value); _keepScreenOn = value; } }
    public DisplayInfo MainDisplayInfo => new(1080, 2400, 2.625, DisplayOrientation.Portrait, DisplayRotation.Rotation0);
    /// <summary>
    /// Handlers are dropped, so this event never fires here, whereas the platform raises it when
    /// the display rotates or changes.
    /// </summary>
    public event EventHandler<DisplayInfoChangedEventArgs>? MainDisplayInfoChanged { add { } remove { } }
}
