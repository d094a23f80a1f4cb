/*
 * Caps private media; MaxBytes is a decimal 2,000,000, not 2 MiB.
 */
namespace Alsatix.Contracts;

public static class PrivateMediaLimits
{
    public const int MaxBytes = 2_000_000;
    public const int MaxDimension = 1600;
    public const int MaxVoiceSeconds = 30;
    public const int MaxCaption = 300;
}
