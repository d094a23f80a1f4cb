/*
 * Turns session state, command codes and exceptions into localized messages for shared screens.
 * ConnectionProblem checks in a fixed priority. A non-current session reports an account change
 * even when online is null, and a null session otherwise gives null. After that it checks, in
 * order, recovery, reconnecting, not connected or the om.apj.IB()/om.apj.Ib() last errors, the
 * om.apj.IC() last error, and a weak connection. A session matching none of these gives null.
 * CommandError and Error are separate lookups.
 */
using System.Linq;
using Alsatix.Client;

namespace Alsatix.Presentation.Services;

/// <summary>Traduit les erreurs réseau et protocole pour les écrans compartagés.</summary>
public static class OnlineText
{
    /// <summary>Résume la connexion d'une session de façon non technique.</summary>
    public static string? ConnectionProblem(
        PlatformSession? online,
        bool isCurrentSession) => !isCurrentSession
            ? Localization.L.Connection_AccountChanged
            : online is null
                ? null
                : online.IsRecoveringFromInterruption
                    ? Localization.L.Connection_Restoring
                    : online.ConnectionState
                        == SessionConnectionState.Reconnecting
                        ? Localization.L.Connection_Reconnecting
                        : online.ConnectionState
                                    != SessionConnectionState.Connected
                                || online.LastError
                                    == om.apj.IB()
                                || online.LastError
                                    == om.apj.Ib()
                        ? Localization.L.Connection_Disconnected
                        : online.LastError == om.apj.IC()
                        ? Localization.L.Connection_Reconnecting
                        : online.ConnectionWeak
                        ? Localization.L.Connection_Weak
                        : null;

    /// <summary>
    /// Returns null for any unlisted code, which leaves the caller to choose its own text.
    /// </summary>
    public static string? CommandError(string code) => code switch
    {
        _ when code == om.apj.Ic() => Localization.L.Errors_MatchPaused,
        _ when code == om.apj.ID() => Localization.L.Errors_TemporaryBot,
        _ when code == om.apj.Id() => Localization.L.Errors_MoveExpired,
        _ when code == om.apj.IE() => Localization.L.Errors_ToolUnavailable,
        _ when code == om.apj.If() => Localization.L.Errors_ToolNotOwned,
        _ when code == om.apj.Ie() => Localization.L.Errors_TableFunds,
        _ when code == om.apj.IF() => Localization.L.Errors_TableTerms,
        _ => null,
    };

    /// <summary>
    /// Order matters here. Exceptions accepted by IsKnown keep their own message before any type
    /// test, so a known InvalidOperationException is not remapped. Timeouts and task cancellations
    /// count as network errors. An unmatched InvalidOperationException message is shown as is only
    /// if it contains a character in the Unicode Arabic block U+0600 to U+06FF; otherwise it
    /// becomes Errors_CurrentState. Any other exception type gives Errors_Unconfirmed.
    /// </summary>
    public static string Error(System.Exception exception) =>
        Localization.UserFacingError.IsKnown(exception) ? exception.Message :
        exception is SocialRequestException typed
            ? SocialErrorText.Message(typed)
            : exception is System.Net.Http.HttpRequestException
                || exception is System.TimeoutException
                || exception is System.Threading.Tasks.TaskCanceledException
                ? Localization.L.Errors_Network
                : exception is System.InvalidOperationException
                ? exception.Message switch
                {
                    _ when exception.Message == om.apj.IG() => Localization.L.Errors_PendingMove,
                    _ when exception.Message == om.apj.IH() => Localization.L.Errors_PendingSearch,
                    _ when exception.Message == om.apj.Ih() => Localization.L.Errors_PendingTeam,
                    _ when exception.Message == om.apj.Ig() => Localization.L.Errors_NoMatch,
                    _ when exception.Message == om.apj.II() => Localization.L.Errors_NoMatch,
                    _ when exception.Message == om.apj.Ii() => Localization.L.Errors_NoPendingRequest,
                    _ when exception.Message == om.apj.IJ() => Localization.L.Errors_Protocol,
                    _ when exception.Message == om.apj.Ij() => Localization.L.Mille_Error_Spectating,
                    _ when exception.Message == om.apj.IC() => Localization.L.Errors_Restoring,
                    _ when exception.Message == om.apj.IK() => Localization.L.Mille_Error_Spectating,
                    _ => exception.Message.Any(static ch => ch >= 0x0600 && ch <= 0x06FF)
                        ? exception.Message
                        : Localization.L.Errors_CurrentState,
                }
                : Localization.L.Errors_Unconfirmed;
}
