/*
 * Maps Farkle rule version strings to target values: three plain versions and three reveal
 * versions share the targets 1000, 1500 and 2000. Supports accepts exactly these six strings,
 * Target reads a version's target, and Current turns a target back into a version. Current only
 * ever returns reveal versions, so plain versions still resolve through Target but are never
 * produced.
 */
namespace Alsatix.Contracts;

public static class OnlineFarkleRules
{
    public const string Version = "farkle-v1";
    public const string MediumVersion = "farkle-1500-v1";
    public const string LongVersion = "farkle-2000-v1";
    public const string RevealVersion = "farkle-reveal-1000-v2";
    public const string RevealMediumVersion = "farkle-reveal-1500-v2";
    public const string RevealLongVersion = "farkle-reveal-2000-v2";
    public const int RevealStepMilliseconds = 900;

    /// <summary>
    /// Exact, case-sensitive string comparison, so any variation in spelling or case counts as not
    /// revealing.
    /// </summary>
    public static bool Reveals(string version)
    {
        return version == RevealVersion || version == RevealMediumVersion
            || version == RevealLongVersion;
    }

    public static bool Supports(string version)
    {
        return version == Version || version == MediumVersion || version == LongVersion ||
            Reveals(version);
    }

    /// <summary>
    /// Throws for any string Supports rejects; for example, "farkle-reveal-1500-v2" gives 1500.
    /// </summary>
    public static int Target(string version)
    {
        return version switch
        {
            Version or RevealVersion => 1000,
            MediumVersion or RevealMediumVersion => 1500,
            LongVersion or RevealLongVersion => 2000,
            _ => throw new ArgumentException("Unsupported Farkle rules.")
        };
    }

    /// <summary>
    /// Inverse of Target for the reveal versions only, so Current(1500) gives RevealMediumVersion;
    /// any target other than 1000, 1500 or 2000 throws.
    /// </summary>
    public static string Current(int target)
    {
        return target switch
        {
            1000 => RevealVersion,
            1500 => RevealMediumVersion,
            2000 => RevealLongVersion,
            _ => throw new ArgumentOutOfRangeException(nameof(target))
        };
    }
}
