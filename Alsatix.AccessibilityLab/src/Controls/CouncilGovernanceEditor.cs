/*
 * Builds a form for editing a council's governance settings from an optional starting
 * `CouncilGovernance` and reads the user's choices back through `Value`. The constructor fills
 * each control from the initial settings. Pickers, switches and the blocked-words editor are bound
 * by position and flag. `Value` then rebuilds a record from `_initial` with the current control
 * states, so settings without a control carry over unchanged.
 */
using Alsatix.Contracts;
using Alsatix.Presentation;
using Alsatix.Presentation.ViewModels;
using L = Alsatix.Localization.L;

namespace Alsatix.AccessibilityLab.Controls;

public sealed class CouncilGovernanceEditor : VerticalStackLayout
{
    private readonly Entry _welcome = new() { MaxLength = 120, Placeholder = L.LoungeGovernance_Welcome };
    private readonly Picker _mode = new();
    private readonly Picker _chat = new();
    private readonly Picker _mic = new();
    private readonly Picker _inactive = new();
    private readonly Editor _words = new() { MaxLength = 1649, AutoSize = EditorAutoSizeOption.TextChanges, Placeholder = L.LoungeGovernance_WordsPlaceholder };
    private readonly Switch _persistent = new();
    private readonly Switch _gifts = new();
    private readonly Switch _effects = new();
    private readonly Switch _comfort = new();
    /// <summary>
    /// One switch per editable moderator permission; only flags added here are read back by
    /// `Value`.
    /// </summary>
    private readonly Dictionary<CouncilPermission, Switch> _permissions = [];
    private readonly CouncilGovernance _initial;
    /// <summary>
    /// Layout modes whose seat count fits `maximumSeats`, in catalog order; picker index N maps to
    /// `_modes[N]`.
    /// </summary>
    private readonly string[] _modes;

    public CouncilGovernanceEditor(CouncilGovernance? options, int maximumSeats = 15, string tier = "legacy")
    {
        _modes = CouncilCatalog.Modes.Where(mode => CouncilCatalog.SeatsFor(mode) <= maximumSeats).ToArray();
        // When no options are given, the defaults use the first allowed mode, open chat, approval
        // for seats, and seats/mute/ban moderator rights.
        _initial = options ?? new CouncilGovernance(_modes[0], CouncilAccess.Free, CouncilAccess.Approval, null, CouncilPermission.Seats | CouncilPermission.Mute | CouncilPermission.Ban, 0, true, true, false, false, true, null);
        Spacing = 12;
        _welcome.Text = _initial.Welcome;
        // The welcome text is still shown and still read by `Value` even when the tier disables
        // editing.
        _welcome.IsEnabled = CouncilEconomy.HasWelcome(tier);
        Field(L.LoungeGovernance_WelcomeTier, _welcome);
        Add(GameStyle.SectionTitle(L.LoungeGovernance_Mics, 22));
        Field(L.LoungeGovernance_Layout, _mode, [.. _modes.Select(CouncilDisplayText.Mode)], Array.IndexOf(_modes, _initial.Mode));
        // The access array order must match the item labels and the array used in `Value`, or
        // choices map to the wrong access level.
        Field(L.LoungeGovernance_WhoWrites, _chat, [L.LoungeGovernance_Everyone, L.LoungeGovernance_MembersModerators, L.LoungeGovernance_Moderators], Array.IndexOf(new[] { CouncilAccess.Free, CouncilAccess.Staff, CouncilAccess.Moderators }, _initial.ChatAccess));
        Field(L.LoungeGovernance_Sit, _mic, [L.LoungeGovernance_Approval, L.LoungeGovernance_MembersDirect, L.LoungeGovernance_EveryoneDirect], Array.IndexOf(new[] { CouncilAccess.Approval, CouncilAccess.Staff, CouncilAccess.Free }, _initial.MicAccess));
        Field(L.LoungeGovernance_BlockedWords, _words);
        // Stored words are shown one per line, which is the format `Value` parses back.
        _words.Text = string.Join('\n', _initial.BlockedWords ?? []);
        Add(GameStyle.Label(L.LoungeGovernance_SeatWarning, 14, GameStyle.Muted));
        Add(GameStyle.SectionTitle(L.LoungeGovernance_Permissions, 22));
        foreach (var (permission, text) in new[] {
            (CouncilPermission.Seats, L.LoungeGovernance_ManageMics),
            (CouncilPermission.Mute, L.LoungeGovernance_Mute),
            (CouncilPermission.Ban, L.LoungeGovernance_Ban),
            (CouncilPermission.Members, L.LoungeGovernance_ManageMembers),
            (CouncilPermission.ClearChat, L.LoungeGovernance_ClearChat)})
        {
            // Each permission's switch is registered before it is added to the layout, so `Value`
            // can fold it into the flags.
            var toggle = new Switch(); _permissions.Add(permission, toggle);
            Toggle(text, toggle, _initial.ModeratorPermissions.HasFlag(permission));
        }
        Add(GameStyle.SectionTitle(L.LoungeGovernance_Appearance, 22));
        // A stored day count outside 0/7/30/90 (say 14) gives index -1, which `Field` clamps to 0,
        // so the picker shows "disabled".
        Field(L.LoungeGovernance_Inactive, _inactive, [L.LoungeGovernance_Disabled, L.LoungeGovernance_DaysSeven, L.LoungeGovernance_DaysThirty, L.LoungeGovernance_DaysNinety], Array.IndexOf(new[] { 0, 7, 30, 90 }, _initial.AutoRemoveDays));
        Toggle(L.LoungeGovernance_Persistent, _persistent, _initial.Persistent);
        Toggle(L.LoungeGovernance_Gifts, _gifts, _initial.AllowGifts);
        Toggle(L.LoungeGovernance_GiftPictures, _effects, _initial.GiftEffects);
        Toggle(L.LoungeGovernance_Comfort, _comfort, _initial.EyeComfort);
    }

    /// <summary>
    /// Each read builds a fresh record; a picker with no selection (-1) is treated as its first
    /// item.
    /// </summary>
    public CouncilGovernance Value => _initial with
    {
        Welcome = string.IsNullOrWhiteSpace(_welcome.Text) ? null : _welcome.Text.Trim(),
        Mode = _modes[Math.Max(0, _mode.SelectedIndex)],
        ChatAccess = new[] { CouncilAccess.Free, CouncilAccess.Staff, CouncilAccess.Moderators }[Math.Max(0, _chat.SelectedIndex)],
        MicAccess = new[] { CouncilAccess.Approval, CouncilAccess.Staff, CouncilAccess.Free }[Math.Max(0, _mic.SelectedIndex)],
        AutoRemoveDays = new[] { 0, 7, 30, 90 }[Math.Max(0, _inactive.SelectedIndex)],
        BlockedWords = (_words.Text ?? string.Empty).Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).Distinct(StringComparer.OrdinalIgnoreCase).ToArray(),
        ModeratorPermissions = _permissions.Aggregate(_initial.ModeratorPermissions & CouncilPermission.Transfer, (current, item) => item.Value.IsToggled ? current | item.Key : current),
        Persistent = _persistent.IsToggled,
        AllowGifts = _gifts.IsToggled,
        GiftEffects = _effects.IsToggled,
        EyeComfort = _comfort.IsToggled
    };

    /// <summary>
    /// Sets the visible label as the view's screen-reader description, then adds the label and view
    /// in that order.
    /// </summary>
    private void Field(string label, View view)
    {
        Add(GameStyle.Label(label, 15, bold: true));
        SemanticProperties.SetDescription(view, label);
        Add(view);
    }

    private void Field(string label, Picker picker, string[] items, int selected)
    {
        // Clamping keeps an unmatched initial value (-1) on the first item instead of leaving the
        // picker empty.
        picker.Title = label; picker.ItemsSource = items; picker.SelectedIndex = Math.Max(0, selected);
        Field(label, picker);
    }

    private void Toggle(string label, Switch toggle, bool value)
    {
        toggle.IsToggled = value;
        SemanticProperties.SetDescription(toggle, label);
        // The label takes the remaining width and the switch sits at its natural size on the
        // right.
        var grid = new Grid { ColumnDefinitions = { new(GridLength.Star), new(GridLength.Auto) }, ColumnSpacing = 12 };
        grid.Add(GameStyle.Label(label, 15), 0);
        grid.Add(toggle, 1, 0);
        Add(grid);
    }
}
