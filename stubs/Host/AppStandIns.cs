// Stands in for the phone's GPS receiver, the OS permission prompt and Entra ID sign-in (the MSAL broker),
// registered over the app's own services through MauiProgram.CreateMauiApp(configure).
using System.Text;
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

    public void Fix(double latitude, double longitude)
    {
        LastKnown = new Location(latitude, longitude) { Accuracy = 5, Timestamp = DateTimeOffset.Now };
        if (_tracking) LocationUpdated?.Invoke(this, LastKnown);
    }

    public async Task<Location?> GetCurrentAsync(GeolocationAccuracy accuracy = GeolocationAccuracy.Best)
        => await permissions.RequestLocationPermissionAsync() ? LastKnown : null;

    public async Task StartAsync(GeolocationAccuracy accuracy = GeolocationAccuracy.Best, int intervalSeconds = 5)
        => _tracking = await permissions.RequestLocationPermissionAsync();

    public Task StopAsync() { _tracking = false; return Task.CompletedTask; }
}

public sealed class Permissions(PhoneOptions options, Action<string> log) : IPermissionsService
{
    Task<bool> Ask(string what)
    {
        log($"permission {what}: {(options.DenyPermissions ? "denied" : "granted")}");
        return Task.FromResult(!options.DenyPermissions);
    }
    public Task<bool> CheckLocationPermissionAsync() => Task.FromResult(!options.DenyPermissions);
    public Task<bool> RequestLocationPermissionAsync() => Ask("location");
    public Task<bool> RequestCameraPermissionAsync() => Ask("camera");
    public Task<bool> RequestPhotoLibraryPermissionAsync() => Ask("photos");
}

// Signs the technician of PhoneOptions in; the token is an unsigned JWT carrying the claims Entra would.
public sealed class SignIn(PhoneOptions options, Action<string> log) : IAccessTokenProvider
{
    string? _token;
    public bool CancelNext;

    public Task<string> AcquireTokenInteractiveAsync()
    {
        if (CancelNext)
        {
            CancelNext = false;
            log("sign-in cancelled");
            throw new AuthException(AuthFailureReason.UserCancelled, null);
        }
        log("signed in as " + options.TechnicianEmail);
        return Task.FromResult(_token = Token());
    }

    public Task<string> AcquireTokenSilentAsync()
        => _token != null ? Task.FromResult(_token = Token()) : throw new AuthException(AuthFailureReason.InteractionRequired, null);

    public Task ClearTokens() { _token = null; return Task.CompletedTask; }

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
