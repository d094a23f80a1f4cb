/*
 * Lets the player choose an avatar, frame, title and up to three featured badges, preview the
 * draft and save it. Bind fills the pickers from the profile, catalog and inventory, and records a
 * baseline profile and server. Picker edits mark the draft dirty and call Update, which redraws
 * the preview and notice and decides whether Save is enabled. Render drops the baseline when the
 * player or server changes. It rebinds only when the model is idle and free of errors, so unsaved
 * edits are kept. Save and Reload go through the model and rebind only when the returned profile
 * matches what is expected.
 */
using Alsatix.AccessibilityLab.Controls;
using Alsatix.AccessibilityLab.Services;
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.Presentation.Services;
using Microsoft.Maui.Controls;

namespace Alsatix.AccessibilityLab.Pages;

public sealed class ProfileAppearancePage : GrowthPage
{
    private readonly PlayerProfileHeader _preview = new(true);
    private readonly VerticalStackLayout _form = [];
    private readonly Label _notice = GameStyle.Label(string.Empty, 15, GameStyle.Muted);
    private readonly Picker _avatar = new() { Title = L.Appearance_Avatar, MinimumHeightRequest = 48 };
    private readonly Picker _frame = new() { Title = L.Appearance_Frame, MinimumHeightRequest = 48 };
    private readonly Picker _title = new() { Title = L.Appearance_TitleLabel, MinimumHeightRequest = 48 };
    /// <summary>
    /// Three badge pickers share the _badgeIds list, so slot i's selected index maps into that
    /// list.
    /// </summary>
    private readonly Picker[] _badges;
    private readonly Button _save = GrowthVisual.Primary(L.Appearance_Save, L.Appearance_Save_Help);
    private readonly Button _reload = GrowthVisual.Command(L.Appearance_Reload, L.Growth_Reload_Help);
    /// <summary>
    /// Each id array runs parallel to its picker's ItemsSource, and Selected relies on that shared
    /// indexing.
    /// </summary>
    private string[] _avatars = [], _frames = [], _titles = [], _badgeIds = [];
    /// <summary>
    /// Null means no profile is bound. Its Version goes to the model as the expected version on
    /// save.
    /// </summary>
    private PlayerProfileView? _baseline;
    private Uri? _server;
    /// <summary>
    /// _binding stops Changed from firing while Fill sets indexes. _dirty records user edits made
    /// since the last bind.
    /// </summary>
    private bool _binding, _dirty;

    public ProfileAppearancePage()
        : base(L.Appearance_PageTitle)
    {
        _badges = Enumerable.Range(1, 3)
            .Select(i =>
            {
                var picker = new Picker { Title = L.Appearance_Badge(i), MinimumHeightRequest = 48 };
                picker.AutomationId = "AppearanceBadge" + i;
                return picker;
            })
            .ToArray();
        // Both stay disabled until Render binds a profile.
        _form.IsEnabled = false;
        _save.IsEnabled = false;
        Add(_avatar, L.Appearance_Avatar);
        Add(_frame, L.Appearance_Frame);
        Add(_title, L.Appearance_TitleLabel);
        // Index() is zero-based, so index + 1 matches the 1 to 3 captions used in the constructor.
        foreach (var (index, picker) in _badges.Index()) Add(picker, L.Appearance_Badge(index + 1));
        VerticalStackLayout actions = [];
        actions.Spacing = 8;
        actions.Add(_reload);
        actions.Add(_save);
        _form.Add(actions);
        Body.Add(GrowthVisual.Section(L.Appearance_PageTitle, L.Appearance_Unavailable, _preview));
        Body.Add(_notice);
        Body.Add(GrowthVisual.Section(L.Appearance_PageTitle, L.Appearance_Help, _form));
        _reload.Clicked += (_, _) => Reload();
        _save.Clicked += (_, _) => Save();
    }

    private void Add(Picker picker, string caption)
    {
        _form.Add(GameStyle.Label(caption, 17, bold: true));
        _form.Add(picker);
        SemanticProperties.SetDescription(picker, caption);
        picker.SelectedIndexChanged += Changed;
    }

    private void Bind(PlayerProfileView profile)
    {
        // Fill raises SelectedIndexChanged. The flag keeps those programmatic changes from
        // counting as edits, and finally clears it even if binding throws.
        _binding = true;
        try
        {
            _baseline = profile;
            _server = OnlineServices.Current.Server;
            // The current avatar is appended so it is listed even when it is not free or owned.
            // Distinct keeps the first copy of any repeat.
            _avatars = [.. (Model.Catalog?.FreeAvatarIds ?? []).Concat(Model.Inventory.Where(i => i.Category == GrowthCategories.Avatar && i.Usable && i.Quantity > 0).Select(i => i.ItemId)).Append(profile.AvatarId).Distinct()];
            _frames = [.. new[] { ProfileAppearance.NoFrame }.Concat(Model.Inventory.Where(i => i.EquipSlot == GrowthItemSlots.Frame && i.Usable && i.Quantity > 0).Select(i => i.ItemId))];
            // Example: at level 12 with milestones at 5, 10 and 15, the list is automatic, none,
            // then the titles for 5 and 10.
            _titles = [.. new[] { ProfileAppearance.AutomaticTitle, ProfileAppearance.NoTitle }.Concat(LevelMilestones.All.Where(m => m.Level <= profile.Level).Select(m => ProfileCustomization.TitleId(m.Level)))];
            // Only earned badges are offered, and _badgeIds and the picker names below both follow
            // this order.
            var available = ProfileBadgeText.For(profile).Where(b => b.Earned).ToArray();
            _badgeIds = [.. new[] { ProfileAppearance.NoBadge }.Concat(available.Select(b => b.Id))];
            Fill(_avatar, _avatars.Select(GrowthVisual.AvatarName).ToArray(), Array.IndexOf(_avatars, profile.AvatarId));
            // Math.Max(0, ...) falls back to the first entry (no frame) when the saved frame is no
            // longer in the list. The title picker does the same.
            Fill(_frame, _frames.Select(id => id.Length == 0 ? L.Appearance_NoFrame : GrowthCatalogText.Title(id, Model.Inventory.First(i => i.ItemId == id).Title)).ToArray(), Math.Max(0, Array.IndexOf(_frames, profile.FrameId ?? ProfileAppearance.NoFrame)));
            Fill(_title, _titles.Select(id => id == ProfileAppearance.AutomaticTitle ? L.Appearance_AutoTitle : id == ProfileAppearance.NoTitle ? L.Appearance_NoTitle : GrowthProgressText.LevelTitle(ProfileCustomization.Title(id, profile.Level))).ToArray(), Math.Max(0, Array.IndexOf(_titles, profile.TitleSelection)));
            var selectedBadges = profile.FeaturedBadgeIds ?? [];
            // Each slot gets "no badge" at index 0, then the earned badge names. A slot beyond the
            // saved count, or one holding a badge not found, selects index 0.
            for (var i = 0; i < 3; i++)
                Fill(_badges[i], new[] { L.Appearance_NoBadge }
                    .Concat(available.Select(b => b.Name)).ToArray(), i < selectedBadges.Length ? Math.Max(0, Array.IndexOf(_badgeIds, selectedBadges[i])) : 0);
            // The pickers now mirror the profile, so nothing is unsaved.
            _dirty = false;
        }
        finally { _binding = false; }
        Update();
    }

    private static void Fill(Picker picker, string[] values, int selected)
    {
        picker.ItemsSource = values;
        picker.SelectedIndex = selected;
    }

    /// <summary>
    /// An index of -1 or one past the array yields ProfileAppearance.NoFrame as the empty choice
    /// for any picker.
    /// </summary>
    private static string Selected(Picker picker, string[] values) => picker.SelectedIndex < 0 || picker.SelectedIndex >= values.Length ? ProfileAppearance.NoFrame : values[picker.SelectedIndex];
    private string SelectedBadge(Picker picker) => Selected(picker, _badgeIds);

    /// <summary>
    /// Empty badge slots are dropped. Choosing badges only in slots 1 and 3 gives a two-id list in
    /// that order.
    /// </summary>
    private ProfileAppearance Draft() => new(Selected(_avatar, _avatars), Selected(_frame, _frames), Selected(_title, _titles),
        _badges.Select(SelectedBadge).Where(id => id.Length > 0).ToArray());

    /// <summary>
    /// A null frame counts as NoFrame and null badges as none. SequenceEqual makes badge order
    /// significant.
    /// </summary>
    private static bool Saved(PlayerProfileView p, ProfileAppearance a) =>
        p.AvatarId == a.AvatarId && (p.FrameId ?? ProfileAppearance.NoFrame) == a.FrameId && p.TitleSelection == a.TitleId &&
        (p.FeaturedBadgeIds ?? []).SequenceEqual(a.BadgeIds);

    private void Update()
    {
        var profile = Model.Profile;
        // If the binding is missing or belongs to another player or server, the preview is cleared
        // rather than showing a stale draft.
        if (_baseline is null || profile is null || profile.PlayerId != _baseline.PlayerId || OnlineServices.Current.Server != _server)
        {
            _preview.Update(null);
            return;
        }

        var draft = Draft();
        // Example: badges [a, a] give a Distinct count of 1 against a length of 2.
        var duplicates = draft.BadgeIds.Distinct().Count() != draft.BadgeIds.Length;
        // The draft counts as saved when the model confirmed this exact appearance against the
        // baseline's version.
        var saved = Model.ConfirmedAppearance?.Appearance is { } confirmed && confirmed.AvatarId == draft.AvatarId &&
                    confirmed.FrameId == draft.FrameId && confirmed.TitleId == draft.TitleId && confirmed.BadgeIds.SequenceEqual(draft.BadgeIds)
                    && Model.ConfirmedAppearance?.ExpectedVersion == _baseline.Version;
        _preview.Update(profile with { AvatarId = draft.AvatarId, FrameId = draft.FrameId, LevelTitle = ProfileCustomization.Title(draft.TitleId, profile.Level), FeaturedBadgeIds = draft.BadgeIds });
        // The duplicate warning wins. Then a saved-but-still-dirty draft asks for a reload, then
        // unsaved, then saved.
        _notice.Text = duplicates ? L.Appearance_Duplicate : _dirty && saved ? L.Appearance_SavedReload : _dirty ? L.Appearance_Unsaved : L.Appearance_Saved;
        // Save also needs a non-empty avatar and title, and server support for the feature.
        _save.IsEnabled = Model.CanAct && _dirty && !saved && !duplicates && draft.AvatarId.Length > 0 && draft.TitleId.Length > 0 &&
                          Model.Snapshot?.Capabilities.ProfileAppearanceEnabled == true;
    }

    protected override void Render()
    {
        // A player or server switch discards the baseline and any edits.
        if (_baseline is not null && (Model.Profile?.PlayerId != _baseline.PlayerId || OnlineServices.Current.Server != _server))
        {
            _baseline = null;
            _dirty = false;
            _preview.Update(null);
        }

        var enabled = Model.Snapshot?.Capabilities.ProfileAppearanceEnabled == true;
        _form.IsVisible = enabled && _baseline is not null;
        _form.IsEnabled = Model.CanAct && _baseline is not null;
        _reload.IsEnabled = Model.CanAct;
        if (!enabled)
        {
            _notice.Text = Model.HasData ? L.Appearance_Unsupported : L.Appearance_Loading;
            return;
        }

        var profile = Model.Profile;
        // The profile is rebound only when the model is settled and the catalog is loaded. Also,
        // either nothing is bound, there are no edits, or the profile already equals the draft, so
        // pending edits are not overwritten.
        if (profile is not null && Model.Catalog is not null && !Model.IsBusy && Model.Error.Length == 0 && !Model.HasPendingCommand &&
            (_baseline is null || !_dirty || Saved(profile, Draft())))
            Bind(profile);
        // These are recomputed because Bind may have just set _baseline.
        _form.IsVisible = enabled && _baseline is not null;
        _form.IsEnabled = Model.CanAct && _baseline is not null;
        Update();
    }

    private async Task SaveAsync()
    {
        // This guards against clicks that arrive while saving is not allowed.
        if (!_save.IsEnabled || _baseline is null) return;
        var appearance = Draft();
        // The player and server are captured before the await so the result can be checked against
        // the state at save time.
        var playerId = _baseline.PlayerId;
        var server = _server;
        await Model.SaveAppearanceAsync(appearance, _baseline.Version);
        var applied = Model.Profile;
        // The page rebinds only if the applied profile is for the same player and server and
        // already holds the saved appearance. Otherwise the edits stay dirty.
        if (applied is not null && applied.PlayerId == playerId && OnlineServices.Current.Server == server && !Model.HasPendingCommand && Saved(applied, appearance))
            Bind(applied);
        Render();
    }

    /// <summary>
    /// async void is needed to attach the save to the Clicked event.
    /// </summary>
    private async void Save() => await SaveAsync();

    private async void Reload()
    {
        await Model.RefreshAsync();
        // Unlike Render, an explicit reload rebinds even over unsaved edits, as long as the
        // refresh left the model idle and error-free.
        if (!Model.IsBusy && !Model.HasPendingCommand && Model.Profile is { } profile && Model.Error.Length == 0)
            Bind(profile);
        Render();
    }

    /// <summary>
    /// Changes raised during Bind, or before any profile is bound, are ignored.
    /// </summary>
    private void Changed(object? sender, EventArgs e) { if (!_binding && _baseline is not null) { _dirty = true; Update(); } }
}
