/*
 * Gets access tokens by interactive sign-in or silently, and clears them.
 */
namespace TelviRia.Services.AccessToken;

public interface IAccessTokenProvider
{
    Task<string> AcquireTokenInteractiveAsync();

    Task<string> AcquireTokenSilentAsync();

    Task ClearTokens();
}
