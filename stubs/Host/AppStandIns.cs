// Stands in for the phone's GPS receiver, the OS permission prompt and Entra ID sign-in (the MSAL broker),
// registered over the app's own services through MauiProgram.CreateMauiApp(configure).
using System.Text.Json;
using TelviRia.Exceptions;
using TelviRia.Services.AccessToken;
using TelviRia.Services.Geolocation;
using TelviRia.Services.Permission;

namespace TelviRia.Host;

public sealed class Gps(Permissions permissions) : IGeolocationService
{
    bool _tracking;
    public Location? LastKnown { get; set; }
    public event EventHandler<Location>? LocationUpdated;

    public void Fix(double latitude, double longitude, double? course = null, double? speed = null)
    {
        LastKnown = new Location(latitude, longitude) { Accuracy = 5, Course = course, Speed = speed, Timestamp = DateTimeOffset.Now };
        if (_tracking) LocationUpdated?.Invoke(this, LastKnown);
    }

    public async Task<Location?> GetCurrentAsync(GeolocationAccuracy accuracy = GeolocationAccuracy.Best)
        => await permissions.RequestLocationPermissionAsync() ? LastKnown : null;

    public async Task StartAsync(GeolocationAccuracy accuracy = GeolocationAccuracy.Best, int intervalSeconds = 5)
        => _tracking = await permissions.RequestLocationPermissionAsync();

    public Task StopAsync() { _tracking = false; return Task.CompletedTask; }
}

// Android prompts only until a permission is granted: a grant is logged once, each denial every time.
public sealed class Permissions(PhoneOptions options, Action<string> log) : IPermissionsService
{
    readonly HashSet<string> _granted = [];

    Task<bool> Ask(string what)
    {
        if (options.DenyPermissions) _granted.Remove(what);
        if (options.DenyPermissions || _granted.Add(what)) log($"permission {what}: {(options.DenyPermissions ? "denied" : "granted")}");
        return Task.FromResult(!options.DenyPermissions);
    }
    public Task<bool> CheckLocationPermissionAsync() => Task.FromResult(!options.DenyPermissions);
    public Task<bool> RequestLocationPermissionAsync() => Ask("location");
    public Task<bool> RequestCameraPermissionAsync() => Ask("camera");
    public Task<bool> RequestPhotoLibraryPermissionAsync() => Ask("photos");
}

// Signs the technician of PhoneOptions in; the token is an unsigned JWT carrying the claims Entra would. Like MSAL's
// token cache, the signed-in account outlives a restart (a file in the data folder).
public sealed class SignIn(PhoneOptions options, Action<string> log) : IAccessTokenProvider
{
    string Account => Path.Combine(options.DataDir, "account");
    public bool CancelNext;

    public Task<string> AcquireTokenInteractiveAsync()
    {
        if (CancelNext)
        {
            CancelNext = false;
            log("sign-in cancelled");
            throw new AuthException("The user cancelled the sign-in.", AuthFailureReason.UserCancelled);
        }
        log("signed in as " + options.TechnicianEmail);
        File.WriteAllText(Account, options.TechnicianEmail);
        return Task.FromResult(Token());
    }

    public Task<string> AcquireTokenSilentAsync() => File.Exists(Account)
        ? Task.FromResult(Token()) : throw new AuthException("No account is signed in.", AuthFailureReason.InteractionRequired);

    public Task ClearTokens() { File.Delete(Account); return Task.CompletedTask; }

    string Token()
    {
        var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        static string B64(object o) => Convert.ToBase64String(JsonSerializer.SerializeToUtf8Bytes(o)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        return B64(new { alg = "none", typ = "JWT" }) + "." + B64(new Dictionary<string, object>
        {
            ["oid"] = options.TechnicianOid, ["name"] = options.TechnicianName, ["preferred_username"] = options.TechnicianEmail,
            ["upn"] = options.TechnicianEmail, ["email"] = options.TechnicianEmail, ["iat"] = now, ["nbf"] = now, ["exp"] = now + 3600,
        }) + ".";
    }
}
