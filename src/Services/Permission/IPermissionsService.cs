namespace TelviRia.Services.Permission;

/// <summary>
/// Service for checking and requesting device permissions.
/// </summary>
public interface IPermissionsService
{
    /// <summary>
    /// Checks if location permission is granted.
    /// </summary>
    /// <returns>True if permission granted, false otherwise</returns>
    Task<bool> CheckLocationPermissionAsync();

    /// <summary>
    /// Requests location permission from user.
    /// </summary>
    /// <returns>True if permission granted, false if denied</returns>
    Task<bool> RequestLocationPermissionAsync();

    /// <summary>
    /// Requests camera permission from user.
    /// </summary>
    /// <returns>True if permission granted, false if denied</returns>
    Task<bool> RequestCameraPermissionAsync();

    /// <summary>
    /// Requests photo library permission from user.
    /// </summary>
    /// <returns>True if permission granted, false if denied</returns>
    Task<bool> RequestPhotoLibraryPermissionAsync();
}
