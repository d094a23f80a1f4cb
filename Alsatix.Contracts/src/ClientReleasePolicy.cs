namespace Alsatix.Contracts;

/// <summary>
/// Client build gate, so every game client — web, Android, Windows — shares
/// ONE server-owned answer about whether it may play.
/// </summary>
public sealed record ClientReleasePolicy(
    /// <summary>
    /// Oldest build still allowed to play. 0 disables the gate so it can never
    /// strand a user with no way forward when its build cannot be determined.
    /// </summary>
    int MinimumBuild,
    /// <summary>Newest released build; informational.</summary>
    int LatestBuild,
    /// <summary>Message shown to the user.</summary>
    string Message)
{
    /// <summary>
    /// Sent by dedicated native clients such as Windows, which must never be
    /// steered to Google Play.
    /// </summary>
    public const string PlatformHeader = "X-Ryvo-Platform";
    public const string WindowsPlatform = "windows";
    public const string AndroidPlatform = "android";
    /// <summary>
    /// Android's player-facing destination: the Play store page.
    /// </summary>
    public const string StoreUrl =
        "https://play.google.com/store/apps/details?id=com.prinodor.ryvo";
    /// <summary>
    /// Download page for the Windows release.
    /// </summary>
    public const string WindowsDownloadUrl =
        "https://prinodor.example/download/board-games";

    public static string DownloadUrl(string? platform) =>
        platform == WindowsPlatform ? WindowsDownloadUrl : StoreUrl;

    /// <summary>
    /// The update prompt is NEVER SKIPPABLE. Canonical Arabic sentence.
    /// </summary>
    public const string RequiredMessage =
        "يلزم تحديث ryvo إلى الإصدار الجديد لمتابعة اللعب. " +
        "حسابك وتقدمك محفوظان؛ حدّث التطبيق دون حذفه.";

    /// <summary>True when <paramref name="build"/> predates the minimum and must update.</summary>
    public bool RequiresUpdate(int build) =>
        MinimumBuild > 0 && build < MinimumBuild;
}
