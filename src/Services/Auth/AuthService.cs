/*
 * Signs the technician in through the token provider, then reads the token's payload claims to
 * find the matching technician through the API and builds the domain Technician from both. Session
 * checks and renewals only ask the provider for a token silently.
 */
using System.Buffers.Text;
using System.Text.Json;
using TelviRia.Exceptions;
using TelviRia.Models.Api;
using TelviRia.Models.Domain;
using TelviRia.Services.AccessToken;
using TelviRia.Services.Api;

namespace TelviRia.Services.Auth;

public class AuthService : IAuthService
{
    private readonly IAccessTokenProvider _accessTokenProvider;
    private readonly IApiService _apiService;

    public AuthService(IAccessTokenProvider accessTokenProvider, IApiService apiService)
    {
        _accessTokenProvider = accessTokenProvider;
        _apiService = apiService;
    }

    public async Task<Technician> LoginAsync()
    {
        var token = await _accessTokenProvider.AcquireTokenInteractiveAsync();

        // The token's payload names the Entra account: its object id finds the technician.
        var claims = JsonDocument.Parse(Base64Url.DecodeFromChars(token.Split('.')[1])).RootElement;
        // An absent claim yields null, which lets each lookup below fall back to the next claim.
        string? Claim(string name) => claims.TryGetProperty(name, out var value) ? value.GetString() : null;

        var entraObjectId = Claim("oid");
        var response = await _apiService.GetTechnicianAsync(new GetTechnicianRequest { EntraObjectID = entraObjectId });
        // If there is no match, an AuthException with InvalidCredentials is thrown and sign-in
        // yields no Technician.
        var technician = response?.FirstOrDefault()
                         ?? throw new AuthException("No technician is registered for this account.", AuthFailureReason.InvalidCredentials);

        // Example of the fallbacks: a token with only an email claim gives MobileUserName and
        // EmailAddress that value and leaves LoginEmail null; with no name claims at all,
        // MobileUserName becomes the object id.
        var loginEmail = Claim("preferred_username") ?? Claim("upn");
        var emailAddress = Claim("email");
        return new Technician
        {
            TechnicianPK = technician.TechnicianPk,
            FirstName = technician.UserPkNavigation.FirstName,
            LastName = technician.UserPkNavigation.LastName,
            MobileUserName = loginEmail ?? emailAddress ?? entraObjectId,
            LoginEmail = loginEmail,
            EmailAddress = emailAddress ?? loginEmail
        };
    }

    public async Task<bool> CheckAuthAsync()
    {
        // Only AuthException means signed out; any other exception from the provider propagates.
        try
        {
            await _accessTokenProvider.AcquireTokenSilentAsync();
            return true;
        }
        catch (AuthException)
        {
            return false;
        }
    }

    /// <summary>
    /// The token itself is discarded, so only success or the exception matters.
    /// </summary>
    public Task RefreshAsync() => _accessTokenProvider.AcquireTokenSilentAsync();
}
