using Microsoft.Identity.Client;
using TelviRia.Exceptions;
using TelviRia.Config;
using Platform = Microsoft.Maui.ApplicationModel.Platform;

namespace TelviRia.Services.AccessToken;

public class MsalAccessTokenProvider : IAccessTokenProvider
{
    private readonly IPublicClientApplication _pca;

    private readonly string[] _scopes =
    [
        $"api://{AppConfigs.MsalClientId}/access_as_user"
    ];

    public MsalAccessTokenProvider()
    {
        _pca = PublicClientApplicationBuilder
            .Create(AppConfigs.MsalClientId)
            .WithAuthority(
                // Cloud global instance
                AzureCloudInstance.AzurePublic,
                AppConfigs.MsalTenantId,
                true
            )
            .WithRedirectUri($"msal{AppConfigs.MsalClientId}://auth")
#if ANDROID
            .WithParentActivityOrWindow(() => Platform.CurrentActivity!)
#endif
            .Build();
    }

    public async Task<string> AcquireTokenInteractiveAsync()
    {
        try
        {
            var authResult = await _pca.AcquireTokenInteractive(_scopes)
                .WithPrompt(Prompt.SelectAccount)
                .WithUseEmbeddedWebView(false)
                .ExecuteAsync();
            return authResult.AccessToken;
        }
        catch (MsalClientException ex) when (ex.ErrorCode == "authentication_canceled")
        {
            throw new AuthException(AuthFailureReason.UserCancelled, ex);
        }
        catch (MsalServiceException ex)
        {
            throw new AuthException(AuthFailureReason.SessionInvalid, ex);
        }
        catch (MsalException ex)
        {
            throw new AuthException(AuthFailureReason.Transient, ex);
        }
    }

    public async Task<string> AcquireTokenSilentAsync()
    {
        try
        {
            var accounts = await _pca.GetAccountsAsync();
            if (!accounts.Any()) throw new MsalUiRequiredException("", "");

            var firstAccount = accounts.First();
            var authResult = await _pca.AcquireTokenSilent(_scopes, firstAccount).ExecuteAsync();
            return authResult.AccessToken;
        }
        catch (MsalUiRequiredException ex)
        {
            throw new AuthException(AuthFailureReason.InteractionRequired, ex);
        }
        catch (MsalServiceException ex)
        {
            throw new AuthException(AuthFailureReason.SessionInvalid, ex);
        }
    }
    

    public async Task ClearTokens()
    {
        try
        {
            var accounts = await _pca.GetAccountsAsync();
            foreach (var a in accounts)
                await _pca.RemoveAsync(a);
        }
        catch { }
    }
}   
