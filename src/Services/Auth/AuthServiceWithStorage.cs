using TelviRia.Models.Domain;
using TelviRia.Services.Storage;

namespace TelviRia.Services.Auth;

/// <summary>
/// Decorator over the sign-in service. The callers decide when the technician is stored
/// (the login page only after authorisation, session recovery never), so it passes through.
/// </summary>
public class AuthServiceWithStorage : IAuthService
{
    private readonly IAuthService _inner;
    private readonly IStorageService _storageService;

    public AuthServiceWithStorage(IAuthService inner, IStorageService storageService)
    {
        _inner = inner;
        _storageService = storageService;
    }

    public Task<Technician> LoginAsync() => _inner.LoginAsync();

    public Task<bool> CheckAuthAsync() => _inner.CheckAuthAsync();

    public Task RefreshAsync() => _inner.RefreshAsync();
}
