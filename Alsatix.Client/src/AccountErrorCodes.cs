namespace Alsatix.Client;

/// <summary>Error codes the account service returns in <see cref="Alsatix.Contracts.AccountError"/>.</summary>
public static class AccountErrorCodes
{
    public const string InvalidCredentials = "invalid_credentials";
    public const string UserNameUnavailable = "user_name_unavailable";
    public const string RefreshBusy = "refresh_busy";
    public const string InvalidDeviceId = "invalid_device_id";
    public const string PrivacyChanged = "privacy_changed";
    public const string DeviceUnavailable = "device_unavailable";
    public const string ProviderUnavailable = "provider_unavailable";
    public const string InvalidAttempt = "invalid_attempt";
    public const string AuthenticationRequired = "authentication_required";
    public const string SessionConflict = "session_conflict";
    public const string IdentityInUse = "identity_in_use";
    public const string InvalidProvider = "invalid_provider";
    public const string LastSignInMethod = "last_sign_in_method";
    public const string RecentAuthenticationRequired = "recent_sign_in_required";
    public const string ProviderAlreadyLinked = "provider_already_linked";
    public const string DisplayNameUnavailable = "display_name_unavailable";
    public const string ExternalLoginFailed = "external_login_failed";
    public const string DeviceBanned = "device_banned";
    public const string DeviceAccountLimit = "device_account_limit";
    public const string IntegrityAttestationRequired = "integrity_attestation_required";
}
