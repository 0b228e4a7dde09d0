using TelviRia.Models.Domain;

namespace TelviRia.Services.Auth;

public interface IAuthService
{
    /// <summary>Interactive sign-in; the technician registered for the signed-in account.</summary>
    Task<Technician> LoginAsync();

    /// <summary>Whether the signed-in account still gets a token without interaction.</summary>
    Task<bool> CheckAuthAsync();

    /// <summary>Renews the session silently; throws AuthException when that needs interaction.</summary>
    Task RefreshAsync();
}
