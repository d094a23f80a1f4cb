using Alsatix.Contracts;
using Alsatix.Client;
using Alsatix.Presentation.Services;

namespace Alsatix.AccessibilityLab.Services;

/// <summary>
/// Public remembered-device age declaration. Birth-year profile data belongs to
/// the signed-in account record and never leaves an unverified device.
/// </summary>
static class AdultDeclaration
{
    internal const string LegacyBirthKey = "ryvo.age-declaration.v1";
    const string ConfirmedKey = "ryvo.adult-confirmed.v2";

    internal static bool Confirmed => Preferences.Default.Get(ConfirmedKey, false);

    /// <summary>Records the narrower guest adult attestation.</summary>
    internal static void Confirm() =>
        Preferences.Default.Set(ConfirmedKey, true);

    /// <summary>Restores a pre-update full birth date for store-switch eligibility.</summary>
    internal static async Task<bool> Migrate() =>
        !Confirmed
        && BirthDateInput.TryRestore(
            await LegacyCarrier(),
            DateOnly.FromDateTime(DateTime.UtcNow),
            out _);

    /// <summary>The protected pre-update date, kept as a migration carrier.</summary>
    internal static async Task<string?> LegacyCarrier()
    {
        try { return await SecureStorage.Default.GetAsync(LegacyBirthKey); }
        catch (Exception ex)
        {
            AppFaultLog.Report("age.read_failed", ex);
            return null;
        }
    }
}
