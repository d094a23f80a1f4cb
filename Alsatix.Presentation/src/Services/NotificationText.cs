/*
 * Turns notification payloads into localized display text. Category maps a category key to a
 * localized heading. Content reads the kind, actor, scope and text entries of a payload and builds
 * a title and body for that kind. Tag builds a per-kind grouping key. Content calls Category with
 * the category that Alsatix.Contracts.NotificationKinds derives from the kind, so both work on the
 * same keys. Keys that match no comparison fall back to generic localized text instead of failing.
 */
using System.Collections.Generic;

namespace Alsatix.Presentation.Services;

/// <summary>Text, titles et tags de notifications communs à toutes les plateformes.</summary>
public static class NotificationText
{
    /// <summary>
    /// Guards are tried top to bottom against fixed om.apj keys, and a category that matches none
    /// of them yields the generic Notifications_Title heading.
    /// </summary>
    public static string Category(string category) => category switch
    {
        _ when category == om.apj.hi() => Localization.L.Notifications_FriendRequest,
        _ when category == om.apj.hj() => Localization.L.Notifications_FriendAccepted,
        _ when category == om.apj.hL() => Localization.L.Notifications_Messages,
        _ when category == om.apj.hM() => Localization.L.Notifications_GroupInvitations,
        _ when category == om.apj.hJ() => Localization.L.Notifications_GroupMessages,
        _ when category == om.apj.hm() => Localization.L.Notifications_GameInvitations,
        _ when category == om.apj.hN() => Localization.L.Notifications_SpectatingInvitations,
        _ when category == om.apj.hn() => Localization.L.Notifications_CouncilInvitations,
        _ when category == om.apj.hO() => Localization.L.Notifications_CouncilOwner,
        _ when category == om.apj.hK() => Localization.L.Notifications_CouncilUpdates,
        _ when category == om.apj.hl() => Localization.L.Notifications_Official,
        _ when category == om.apj.ho() => Localization.L.Notifications_Rewards,
        _ when category == om.apj.hP() => Localization.L.Notifications_Tournaments,
        _ when category == om.apj.hk() => Localization.L.Notifications_MomentComments,
        _ when category == om.apj.hp() => Localization.L.Notifications_MomentLikes,
        _ when category == om.apj.hq() => Localization.L.Notifications_Gifts,
        _ when category == om.apj.hR() => Localization.L.Notifications_Calls,
        _ when category == om.apj.hQ() => Localization.L.Notifications_MissedCalls,
        _ => Localization.L.Notifications_Title,
    };

    public static (string Title, string Body) Content(
        IReadOnlyDictionary<string, string> data, bool preview)
    {
        // Each missing payload entry falls back to the om.apj.k() value, so the code below never
        // handles null for kind, actor, scope or text.
        string kind = data.GetValueOrDefault(om.apj.dY()) ?? om.apj.k();
        string actor = data.GetValueOrDefault(om.apj.hr()) ?? om.apj.k();
        string scope = data.GetValueOrDefault(om.apj.hS()) ?? om.apj.k();
        string text = data.GetValueOrDefault(om.apj.hs()) ?? om.apj.k();
        // The heading is resolved once, up front, and most branches reuse it as the title or as
        // the fallback when actor or scope is absent.
        string category = NotificationText.Category(
            Alsatix.Contracts.NotificationKinds.Category(kind) ?? om.apj.k());
        switch (kind)
        {
            case var _ when kind == om.apj.hi():
                return (category, Localization.L.Notifications_FriendRequestBody(actor));
            case var _ when kind == om.apj.hj():
                return (category, Localization.L.Notifications_FriendAcceptedBody(actor));
            case var _ when kind == om.apj.ht():
                return (category, Localization.L.Notifications_GroupInvitationBody(actor, scope));
            case var _ when kind == om.apj.hU():
                // For this kind the scope entry becomes the title. The body joins actor to the raw
                // text only when preview is on and text is non-empty; otherwise it is a localized
                // body naming actor and scope.
                return (scope,
                    preview && text.Length > 0
                        ? actor + om.apj.DC() + text
                        : Localization.L.Notifications_GroupMessageBody(actor, scope));
            case var _ when kind == om.apj.hu():
                string title = actor.Length > 0
                    ? actor
                    : Localization.L.Notifications_Messages;
                string body;
                // Raw text is shown only for the om.apj.hw() scope. With preview on and scope
                // om.apj.hx(), for example, the body is still the image label. Other listed scopes
                // pick a placeholder, and any unlisted scope gets Push_NewMessage.
                if (preview && text.Length > 0
                    && scope == om.apj.hw())
                {
                    body = text;
                }
                else if (scope == om.apj.bg() || scope == om.apj.hX())
                {
                    body = Localization.L.Notifications_Voice;
                }
                else if (scope == om.apj.hx() || scope == om.apj.hY())
                {
                    body = Localization.L.Notifications_Image;
                }
                else if (scope == om.apj.hW())
                {
                    body = Localization.L.Notifications_GiftMessage;
                }
                else if (scope == om.apj.hy())
                {
                    body = Localization.L.Notifications_Attachment;
                }
                else
                {
                    body = Localization.L.Push_NewMessage;
                }
                return (title, body);
            case var _ when kind == om.apj.hV():
                return (actor.Length > 0 ? actor : category,
                    Localization.L.Push_MissedCall);
            // Both kinds use the payload text unlocalized as the body, and scope as the title when
            // it is present.
            case var _ when kind == om.apj.hl():
            case var _ when kind == om.apj.ho():
                return (scope.Length > 0 ? scope : category, text);
            case var _ when kind == om.apj.hO():
                return (category, Localization.L.Notifications_CouncilOwnerBody(actor, scope));
            case var _ when kind == om.apj.hK():
                // When text is present it is appended, after the om.apj.bU() separator, to the
                // localized update line.
                return (scope,
                    Localization.L.Notifications_CouncilUpdateBody(scope)
                        + (text.Length > 0
                            ? om.apj.bU() + text
                            : om.apj.k()));
            case var _ when kind == om.apj.hT():
                return (category, Localization.L.Notifications_CommentBody(actor));
            case var _ when kind == om.apj.hv():
                return (category, Localization.L.Notifications_LikeBody(actor));
            case var _ when kind == om.apj.hW():
                return (category, Localization.L.Notifications_GiftBody(actor));
            // Any kind not matched above gets the category heading and a generic open-invitation
            // body.
            default:
                return (category, Localization.L.Push_OpenInvitation);
        }
    }

    /// <summary>
    /// The om.apj.hu() and om.apj.hV() tags are keyed by peer and the om.apj.hU() tag by target, so
    /// notifications of those kinds for the same peer or target produce equal tags. Every other
    /// kind, through either remaining arm, gets the om.apj.Ia() prefix, then the kind, the
    /// om.apj.r() separator and the reference.
    /// </summary>
    public static string Tag(
        string kind,
        System.Guid peer,
        string reference,
        string? target = null) =>
        kind switch
        {
            _ when kind == om.apj.hu() => om.apj.hZ() + peer,
            _ when kind == om.apj.hU() =>
                om.apj.hz() + target,
            _ when kind == om.apj.hV() => om.apj.IA() + peer,
            _ when kind == om.apj.hO()
                || kind == om.apj.hK() =>
                om.apj.Ia() + kind + om.apj.r() + reference,
            _ => om.apj.Ia() + kind + om.apj.r() + reference,
        };
}
