// Stand-in (part of the server stand-in): what a player sets on their profile (bio, country, gender, free avatar, appearance), the
// profile showcase, the player's match history and the moments feed, held in memory.
using Alsatix.Contracts;

namespace Alsatix.Server;

/// <summary>What the player has set on their profile, at its version.</summary>
public sealed record KeptProfile(long Version, string AvatarId, string? CountryCode, string? Bio, string FrameId, string TitleSelection, string[] BadgeIds, string? Gender, bool ShowGender);

/// <summary>A published moment; the image, if any, is kept as sent.</summary>
public sealed record Moment(long Sequence, Guid RequestId, Guid Author, string Text, byte[]? Image, string ImageDescription, DateTimeOffset At);

public sealed partial class Store
{
    const int HistoryPage = 20, FeedPage = 20, MomentImageBytes = 3_000_000;
    readonly Dictionary<Guid, KeptProfile> _profiles = [];
    readonly List<Moment> _moments = [];

    PlayerProfileView Kept(PlayerProfileView fresh) => _profiles.TryGetValue(fresh.PlayerId, out var kept)
        ? fresh with
        {
            Version = kept.Version, AvatarId = kept.AvatarId, CountryCode = kept.CountryCode, Bio = kept.Bio, FrameId = kept.FrameId,
            TitleSelection = kept.TitleSelection, LevelTitle = ProfileCustomization.Title(kept.TitleSelection, fresh.Level), FeaturedBadgeIds = kept.BadgeIds,
            Gender = kept.Gender, ShowGender = kept.ShowGender,
        }
        : fresh;

    /// <summary>The profile editor's and the appearance page's commands: only free avatars and no frame, as nothing is ever bought
    /// here; the name stays, as the stand-in offers no name change.</summary>
    GrowthCommandResult UpdateProfile(Account me, GrowthCommand command)
    {
        var shown = ProfileView(me);
        var appearance = command.Appearance;
        GrowthCommandResult Refused(GrowthOutcome outcome, string code) => new(outcome, command.RequestId, shown.Version, code);
        if (command.ExpectedVersion is { } expected && expected != shown.Version) return Refused(GrowthOutcome.VersionConflict, "version_conflict");
        if (command.Kind == GrowthCommandKind.UpdateAppearance && appearance is null) return Refused(GrowthOutcome.InvalidRequest, "invalid_request");
        if (command.DisplayName is { } name && ProfileNameRules.Changes(shown.DisplayName, name)) return Refused(GrowthOutcome.NotEligible, "name_change_unavailable");
        var avatar = appearance?.AvatarId ?? command.AvatarId ?? shown.AvatarId;
        if (avatar != shown.AvatarId && !Shop.FreeAvatarIds.Contains(avatar) || appearance is { FrameId.Length: > 0 }) return Refused(GrowthOutcome.NotOwned, "not_owned");
        var earned = ProfileBadges.For(shown).Where(b => b.Earned).Select(b => b.Id).ToHashSet();
        if (appearance is not null && (!ProfileCustomization.CanUseTitle(appearance.TitleId, shown.Level) || appearance.BadgeIds.Length > 3
                || appearance.BadgeIds.Distinct().Count() != appearance.BadgeIds.Length || !appearance.BadgeIds.All(earned.Contains)))
            return Refused(GrowthOutcome.NotEligible, "not_eligible");
        _profiles[me.Id] = new(shown.Version + 1, avatar,
            command.Kind == GrowthCommandKind.UpdateProfile ? command.CountryCode : shown.CountryCode,
            command.Kind == GrowthCommandKind.UpdateProfile ? command.Bio : shown.Bio,
            appearance?.FrameId ?? shown.FrameId ?? ProfileAppearance.NoFrame, appearance?.TitleId ?? shown.TitleSelection,
            appearance?.BadgeIds ?? shown.FeaturedBadgeIds ?? [], command.Gender ?? shown.Gender, command.ShowGender ?? shown.ShowGender);
        return new(GrowthOutcome.Accepted, command.RequestId, shown.Version + 1);
    }

    /// <summary>Received profile gifts: none is ever sent here (a gift is a payment), so the showcase is empty.</summary>
    public IResult Showcase(Guid id) => Find(id) is null ? Results.NotFound() : Results.Ok(new ProfileShowcase([], false));

    /// <summary>The matches the player was seated at, newest first; the cursor is the start time of the last one listed.</summary>
    public IResult History(Guid id, string? before)
    {
        var cursor = long.MaxValue;
        if (Find(id) is null) return Results.NotFound();
        if (before is not null && !long.TryParse(before, out cursor)) return Results.BadRequest();
        var matches = _matches.Values.Where(m => m.Players.Contains(id) && m.StartedAt.UtcTicks < cursor)
            .OrderByDescending(m => m.StartedAt).Take(HistoryPage + 1).ToArray();
        var page = matches.Take(HistoryPage).Select(m => new PlayerMatchHistoryEntry(m.Id,
            Program.Catalog.Games.FirstOrDefault(g => g.RulesVersion == m.RulesVersion)?.GameId ?? m.RulesVersion, m.RulesVersion,
            m.StartedAt, m.Withdrawn.Contains(id) ? "withdrawn" : "playing", false)).ToArray();
        return Results.Ok(new PlayerMatchHistoryPage(page, matches.Length > HistoryPage ? page[^1].CompletedAt.UtcTicks.ToString() : null));
    }

    /// <summary>Publishes a moment (text, or an image with its description); other moment actions are not held here.</summary>
    public MomentResult Moment(Account me, MomentCommand command)
    {
        if (_moments.FirstOrDefault(m => m.RequestId == command.RequestId) is { } known)
            return known.Author == me.Id ? new(command.RequestId, nameof(CommandOutcome.Replayed), known.Sequence) : new(command.RequestId, nameof(CommandOutcome.CommandIdConflict));
        if (command.Action != MomentAction.Publish) return new(command.RequestId, nameof(CommandOutcome.Rejected));
        var text = command.Text?.Trim() ?? "";
        if (text.Length == 0 && command.Image is null || text.Length > CommunityLimits.MessageLength || command.Image?.Length > MomentImageBytes)
            return new(command.RequestId, nameof(CommandOutcome.InvalidRequest));
        var moment = new Moment(_moments.Count + 1, command.RequestId, me.Id, text, command.Image,
            command.Image is null ? "" : command.ImageDescription ?? "", DateTimeOffset.UtcNow);
        _moments.Add(moment);
        return new(command.RequestId, nameof(CommandOutcome.Accepted), moment.Sequence);
    }

    /// <summary>The player's own moments and their friends', newest first.</summary>
    public SocialMomentsPage Feed(Account me, long? before)
    {
        var seen = _moments.Where(m => (m.Author == me.Id || me.Friends.Contains(m.Author)) && (before is null || m.Sequence < before))
            .OrderByDescending(m => m.Sequence).Take(FeedPage + 1).ToArray();
        var page = seen.Take(FeedPage).Select(m => (moment: m, author: ProfileView(_accounts[m.Author]))).Select(p => new SocialMoment(p.moment.Sequence,
            p.moment.Author, p.author.DisplayName, p.author.AvatarId, p.moment.Text, p.moment.Image is not null, p.moment.ImageDescription, p.moment.At,
            0, 0, false, p.moment.Author == me.Id)).ToArray();
        return new(page, seen.Length > FeedPage ? page[^1].Sequence : null);
    }

    public IResult MomentImage(Account me, long post) =>
        _moments.FirstOrDefault(m => m.Sequence == post && (m.Author == me.Id || me.Friends.Contains(m.Author))) is { Image: { } image }
            ? Results.Bytes(image, "application/octet-stream")
            : Results.NotFound();
}

public static class ProfileRoutes
{
    const string Growth = "v1/growth";

    public static void Map(WebApplication app, Store store)
    {
        app.MapGet("api/account/social/showcases/{id:guid}", (HttpContext http, Guid id) => store.Serve(http, _ => store.Showcase(id)));
        app.MapGet(Growth + "/profiles/{id:guid}/matches", (HttpContext http, Guid id, string? before) => store.Serve(http, _ => store.History(id, before)));
        app.MapPost(Growth + "/feed", (HttpContext http, MomentCommand command) => store.Serve(http, me => Results.Ok(store.Moment(me, command))));
        app.MapGet(Growth + "/feed/{post:long}/image", (HttpContext http, long post) => store.Serve(http, me => store.MomentImage(me, post)));
    }
}
