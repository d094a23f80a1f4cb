using Alsatix.Client;
using Alsatix.Contracts;
using Alsatix.Localization;

namespace Alsatix.AccessibilityLab.Pages;

/// <summary>The entry pages' ways into <see cref="CreatePage(string, int, bool, bool, string?)"/> and <see cref="Navigate"/>.</summary>
internal static partial class OnlineGameNavigation
{
    public static Page Create(string rulesVersion, int count, bool matchmake = false, bool startImmediately = false, string? timeControlInput = null) =>
        CreatePage(rulesVersion, count, matchmake, startImmediately, timeControlInput);

    public static Page For(string rulesVersion, int count, bool playsOwnHand = false, bool clientHost = false, string? timeControl = null) =>
        CreatePage(rulesVersion, count, playsOwnHand, clientHost, timeControl);

    public static Page ForMatch(string rulesVersion, int count, bool allowBots = false, bool startImmediately = false, string? timeControl = null) =>
        CreatePage(rulesVersion, count, allowBots, startImmediately, timeControl);

    public static Page Quick(string rulesVersion, int count, bool allowBots = false, bool startImmediately = false, string? timeControl = null) =>
        CreatePage(rulesVersion, count, allowBots, startImmediately, timeControl);

    public static Page CreatePublic(string rulesVersion, int count, bool shareLink = false, bool countdownEnabled = false, string? timeControl = null) =>
        CreatePage(rulesVersion, count, shareLink, countdownEnabled, timeControl);

    /// <summary>Searches a public backgammon table on the ordinary rules.</summary>
    public static Task OnlineAsync(int count, bool allowBots, bool startImmediately, string? timeControl) =>
        Shell.Current?.Navigation.PushAsync(CreatePage(BackgammonRules.Version, count, allowBots, startImmediately, timeControl))
        ?? Task.CompletedTask;

    /// <summary>Opens a private backgammon table, which plays the ordinary rules only.</summary>
    public static Task OpenPrivateTableAsync(int count, int points, string? timeControl) =>
        Shell.Current?.Navigation.PushAsync(new PrivateTablePage(null, null, count, BackgammonRules.Version, false))
        ?? Task.CompletedTask;

    public static Task OpenAsync(INavigation navigation, PlatformSession? session) =>
        Navigate(navigation, session ?? throw UserFacingError.Create(L.Errors_MatchViewMissing));

    public static string GameName(string rulesVersion) => DisplayName(rulesVersion);
}
