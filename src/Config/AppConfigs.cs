namespace TelviRia.Config;

/// <summary>
/// Entra ID app registration used for sign-in. Placeholder identifiers: set the real ones for a deployment.
/// </summary>
public static class AppConfigs
{
    public const string MsalClientId = "00000000-0000-0000-0000-000000000000";
    public const string MsalTenantId = "00000000-0000-0000-0000-000000000000";
}
