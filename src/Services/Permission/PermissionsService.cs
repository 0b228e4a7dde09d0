/*
 * Wraps MAUI permission checks for location, camera and the photo library. The location check only
 * reads the current status. The request methods prompt only when the permission is not yet granted
 * and return true only for Granted.
 */
namespace TelviRia.Services.Permission;

public class PermissionsService : IPermissionsService
{
    public async Task<bool> CheckLocationPermissionAsync() =>
        await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>() == PermissionStatus.Granted;

    public Task<bool> RequestLocationPermissionAsync() => RequestAsync<Permissions.LocationWhenInUse>();

    public Task<bool> RequestCameraPermissionAsync() => RequestAsync<Permissions.Camera>();

    public Task<bool> RequestPhotoLibraryPermissionAsync() => RequestAsync<Permissions.Photos>();

    // Asks only when not yet granted.
    private static async Task<bool> RequestAsync<TPermission>() where TPermission : Permissions.BasePermission, new()
    {
        var status = await Permissions.CheckStatusAsync<TPermission>();
        if (status != PermissionStatus.Granted)
            status = await Permissions.RequestAsync<TPermission>();
        // Any other status, including Limited, gives false.
        return status == PermissionStatus.Granted;
    }
}
