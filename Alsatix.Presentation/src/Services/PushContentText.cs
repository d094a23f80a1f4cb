/*
 * Turns push payload dictionaries into localized title and body pairs. Each public method first
 * tries the structured keys (type, name, reason or kind). When those are absent or incomplete, it
 * falls back to the raw title and body in the payload, swapping the catalog's fixed text for its
 * localized form and passing any other text through.
 */
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.Presentation.ViewModels;

namespace Alsatix.Presentation.Services;

/// <summary>Formats push data into localized notification text.</summary>
public static class PushContentText
{
    public static (string Title, string Body) Tournament(IReadOnlyDictionary<string, string> data)
    {
        // The two ifs have no else, so a tournament push with a missing or empty name falls
        // through to the title and body fallback below. Any unlisted or missing reason gets the
        // generic progress text.
        if (data.GetValueOrDefault(PushPayload.TypeKey) == PushPayload.TypeTournament)
            if (data.GetValueOrDefault(PushPayload.NameKey) is { Length: > 0 } name)
                return (L.Push_Tournaments, data.GetValueOrDefault(PushPayload.ReasonKey) switch
                {
                    PushNotificationReason.TournamentRegistered => L.Notifications_TournamentRegistration(name),
                    PushNotificationReason.TournamentStarting => L.Notifications_TournamentReminder(name),
                    PushNotificationReason.TournamentCancelled => L.Notifications_TournamentCancelled(name),
                    PushNotificationReason.TournamentCompleted => L.Notifications_TournamentCompleted(name),
                    PushNotificationReason.TournamentManagerNoAction => L.Notifications_TournamentAdmin(name),
                    PushNotificationReason.TournamentPublished => L.Notifications_TournamentPublished(name),
                    PushNotificationReason.TournamentTurn => L.Notifications_TournamentTurn(name),
                    PushNotificationReason.TournamentMatchReady => L.Notifications_TournamentMatch(name),
                    PushNotificationReason.TournamentAdvanced => L.Notifications_TournamentAdvanced(name),
                    PushNotificationReason.TournamentEliminated => L.Notifications_TournamentEliminated(name),
                    PushNotificationReason.TournamentChampion => L.Notifications_TournamentChampion(name),
                    PushNotificationReason.TournamentLastCall => L.Notifications_TournamentLastCall(name),
                    PushNotificationReason.TournamentFinalMatch => L.Notifications_TournamentFinal(name),
                    _ => L.Notifications_TournamentProgress(name),
                });
        var title = data.GetValueOrDefault(PushPayload.TitleKey);
        var body = data.GetValueOrDefault(PushPayload.BodyKey);
        return ((title is null || title == PushContentCatalog.TournamentTitle) ? L.Push_Tournaments : title,
            (body is null || body == PushContentCatalog.TournamentBody) ? L.PushContent_TournamentBody : body);
    }

    /// <summary>Invitation title and body.</summary>
    public static (string Title, string Body) Invitation(IReadOnlyDictionary<string, string> data)
    {
        var kind = data.GetValueOrDefault(PushPayload.InviteKindKey);
        var name = data.GetValueOrDefault(PushPayload.InviterKey);
        var table = data.GetValueOrDefault(PushPayload.TableKey);
        // The structured path needs the invite type, a non-blank inviter and one of three known
        // kinds. Lounge bodies always take the table value, even when it is missing. For the other
        // kinds, no table gives the plain invite body, a friend invite names the table's rules to
        // play, and a host invite uses the watch wording.
        if (data.GetValueOrDefault(PushPayload.TypeKey) == PushPayload.TypeInvite && !string.IsNullOrWhiteSpace(name)
            && kind is PushPayload.KindFriend or PushPayload.KindHost or PushPayload.KindLounge)
            return (Title(kind), kind == PushPayload.KindLounge
                ? L.PushContent_LoungeBody(name, table)
                : string.IsNullOrEmpty(table) ? L.PushContent_InviteBody(name)
                : kind == PushPayload.KindFriend
                ? L.Invitation_Table(name, PrivateTableViewModel.NameForRules(table))
                : L.Invitation_Watch(name, PrivateTableViewModel.NameForRules(table)));
        // Without usable structured data, the kind is recovered by matching the title against the
        // catalog's fixed titles.
        kind = data.GetValueOrDefault(PushPayload.TitleKey) switch
        {
            PushContentCatalog.FriendTitle => PushPayload.KindFriend,
            PushContentCatalog.HostTitle => PushPayload.KindHost,
            PushContentCatalog.LoungeTitle => PushPayload.KindLounge,
            _ => null,
        };
        var text = data.GetValueOrDefault(PushPayload.BodyKey);
        // For friend and host titles, a body ending in the desktop suffix is read as the inviter's
        // name followed by that suffix. The length check keeps a body that is only the suffix from
        // yielding an empty name.
        if ((kind == PushPayload.KindFriend || kind == PushPayload.KindHost) && text?.EndsWith(PushContentCatalog.DesktopSuffix, StringComparison.Ordinal) == true
            && text.Length > PushContentCatalog.DesktopSuffix.Length)
            text = L.PushContent_InviteBody(text[..^PushContentCatalog.DesktopSuffix.Length]);
        // An unrecognized title is shown as sent, or the generic invitation title when there is
        // none. A missing body becomes the open-invitation prompt.
        return (kind is null ? data.GetValueOrDefault(PushPayload.TitleKey) ?? L.Push_Invitation : Title(kind),
            text ?? L.Push_OpenInvitation);
    }

    /// <summary>
    /// Every kind other than friend or host, lounge included, gets the lounge title.
    /// </summary>
    private static string Title(string kind) => kind switch
    {
        PushPayload.KindFriend => L.PushContent_PlayTitle,
        PushPayload.KindHost => L.PushContent_WatchTitle,
        _ => L.PushContent_LoungeTitle,
    };
}
