/*
 * A MAUI card that shows a portrait, a title, presence, status, detail and activity in a
 * three-column header grid, with a column of action buttons below. After SetPrimary, a transparent
 * button covers the portrait and identity columns and gets a spoken description built from the
 * visible texts. Refresh rebuilds that description each time Update, SetActivity, SetPortrait or
 * SetPrimary runs. SetMore adds an icon button in the third column, and SetShortcut puts one
 * button at the top of Actions. Quick actions only attach once SetPrimary has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;
using Label = Microsoft.Maui.Controls.Label;
using Alsatix.AccessibilityLab.Pages;
using Alsatix.Localization;
using Alsatix.Presentation.Services;

namespace Alsatix.AccessibilityLab.Controls;
public sealed class SocialCard : ContentView
{
    /// <summary>
    /// Suffixes appended to the card's AutomationId to name its child buttons.
    /// </summary>
    const string PrimaryId = "Primary";
    const string MoreId = "More";
    const string MoreIcon = "More";

    readonly Image _portrait;
    readonly Label _presence;
    readonly HorizontalStackLayout _presenceRow;
    readonly Label _title, _detail, _status, _activity;
    readonly Grid _header;
    readonly VerticalStackLayout _identity;
    /// <summary>
    /// Each of these is created on the first call to its setter and stays null until then.
    /// </summary>
    Button _primary, _more, _shortcut;
    /// <summary>
    /// The callbacks are read at click time, so a later setter call swaps the behaviour without
    /// rewiring the button.
    /// </summary>
    Func<Task> _open, _showMore, _shortcutAction;
    ItemActions _quick;
    string _primaryAction;
    public VerticalStackLayout Actions { get; } = new() { Spacing = 8 };

    public SocialCard(string id)
    {
        // The portrait starts with empty avatar art and stays hidden until SetPortrait gives it a
        // source.
        _portrait = GrowthVisual.Art(GrowthVisual.AvatarArt(string.Empty), 52);
        _presence = GameStyle.Label(L.SocialCard_Online, 13, GameStyle.Teal, true);
        _presenceRow = new() { Spacing = 6, IsVisible = false };
        _title = GameStyle.Label(string.Empty, 20, GameStyle.Ink, true);
        _detail = GameStyle.Label(string.Empty, 15, GameStyle.Muted);
        _status = GameStyle.Label(string.Empty, 15, GameStyle.Teal);
        _activity = GameStyle.Label(string.Empty, 13, GameStyle.Muted);
        _status.IsVisible = _activity.IsVisible = false;
        _header = new() { ColumnSpacing = 12 };
        // The columns hold the portrait (auto), the identity text (star) and the More button
        // (auto).
        _header.ColumnDefinitions.Add(new(GridLength.Auto));
        _header.ColumnDefinitions.Add(new(GridLength.Star));
        _header.ColumnDefinitions.Add(new(GridLength.Auto));
        _identity = new() { Spacing = 4 };
        _primaryAction = string.Empty;
        AutomationId = id;
        var column = new VerticalStackLayout { Spacing = 12 };
        _portrait.IsVisible = false;
        _header.Add(_portrait);
        var dot = new Ellipse { WidthRequest = 8, HeightRequest = 8, VerticalOptions = LayoutOptions.Center };
        GameStyle.BindBrush(dot, Shape.FillProperty, GameStyle.Teal);
        _presenceRow.Add(dot);
        _presenceRow.Add(_presence);
        _identity.Add(_title); _identity.Add(_presenceRow); _identity.Add(_status); _identity.Add(_detail); _identity.Add(_activity);
        _header.Add(_identity, 1);
        column.Add(_header); column.Add(Actions);
        Content = GameStyle.Surface(column, null, 18);
    }

    public void SetPrimary(string action, Func<Task> open)
    {
        _primaryAction = action;
        _open = open;
        if (_primary == null)
        {
            _primary = new()
            {
                Text = string.Empty, AutomationId = AutomationId + PrimaryId,
                BackgroundColor = Colors.Transparent, BorderColor = Colors.Transparent, BorderWidth = 0,
                Padding = 0, MinimumHeightRequest = 48, CornerRadius = 12
            };
            _primary.Clicked += OnPrimaryClicked;
            // The primary button's description already repeats their text, so hiding these keeps a
            // screen reader from reading it twice.
            foreach (Element child in new Element[] { _portrait, _identity })
                AutomationProperties.SetExcludedWithChildren(child, true);
            // Column 0 with span 2 covers the portrait and identity and leaves column 2 free for
            // More.
            _header.Add(_primary, 0); Grid.SetColumnSpan(_primary, 2);
        }
        Refresh();
    }

    public void SetMore(string description, Func<Task> show)
    {
        _showMore = show;
        // On later calls only the description changes; the existing button already calls whatever
        // _showMore now holds.
        if (_more != null)
        {
            SetMoreDescription(description);
            return;
        }
        _more = GameStyle.IconButton(MoreIcon, description, AutomationId + MoreId, () => _showMore());
        _more.VerticalOptions = LayoutOptions.Start;
        _header.Add(_more, 2);
        // If quick actions were set first, this applies their accessibility changes now that More
        // exists.
        ApplyQuickActions();
    }

    public void AddButton(Button button) => Actions.Add(button);

    /// <summary>The one direct action of the row; a null label hides it.</summary>
    public void SetShortcut(string label, string spoken, Func<Task> action)
    {
        _shortcutAction = action;
        if (_shortcut == null)
        {
            // The lambda checks _shortcutAction when clicked, so a null action makes the button do
            // nothing.
            _shortcut = GameStyle.Button(string.Empty, AutomationId + "Shortcut", async () => { if (_shortcutAction != null) await _shortcutAction(); }, true);
            // Inserting at index 0 keeps the shortcut above buttons added through AddButton.
            Actions.Insert(0, _shortcut);
        }
        _shortcut.IsVisible = label != null;
        _shortcut.Text = label ?? string.Empty;
        // The spoken text falls back to the label, then to empty.
        SemanticProperties.SetDescription(_shortcut, spoken ?? label ?? string.Empty);
    }

    public void SetActivity(string when, int unread, string unreadText)
    {
        // Empty parts are dropped: a when of "2m" with an empty unreadText gives just "2m", and if
        // both are empty the label is hidden.
        _activity.Text = string.Join(L.Common_ListSeparator, new[] { when, unreadText }.Where(part => !string.IsNullOrEmpty(part)));
        _activity.IsVisible = _activity.Text.Length > 0;
        _activity.FontAttributes = unread > 0 ? FontAttributes.Bold : FontAttributes.None;
        Refresh();
    }

    public void SetQuickActions(string title, IEnumerable<(string, Func<bool>)> actions)
    {
        // Quick actions are attached to the primary button, so calls made before SetPrimary are
        // ignored.
        if (_primary == null)
            return;
        (_quick ??= new(_primary)).Set(title, actions);
        ApplyQuickActions();
    }

    void ApplyQuickActions()
    {
        if (_quick == null || !ItemActions.Supported)
            return;
        // The Actions buttons are hidden from assistive technology because their actions are
        // offered as quick actions on the primary button.
        AutomationProperties.SetExcludedWithChildren(Actions, true);
        if (_more != null)
            AutomationProperties.SetIsInAccessibleTree(_more, true);
    }

    public void SetPortrait(string avatar, bool online = false)
    {
        // A null avatar hides the portrait and keeps its previous source.
        _portrait.IsVisible = avatar != null;
        if (avatar != null)
            _portrait.Source = avatar;
        _presenceRow.IsVisible = online;
        Refresh();
    }

    public void Update(string title, string detail)
    {
        // Texts are assigned only when they differ, which avoids needless property changes.
        if (_title.Text != title) _title.Text = title;
        if (_detail.Text != detail) _detail.Text = detail;
        _detail.IsVisible = detail.Length > 0;
        Refresh();
    }

    public void Update(string title, string status, FriendTone tone, string detail)
    {
        if (_status.Text != status) _status.Text = status;
        _status.IsVisible = status.Length > 0;
        // Idle and Blocked show muted, Critical shows danger, Playing shows gold, and any other
        // tone shows teal.
        GameStyle.BindColor(_status, Label.TextColorProperty, tone switch
        {
            FriendTone.Idle or FriendTone.Blocked => GameStyle.Muted,
            FriendTone.Critical => GameStyle.Danger,
            FriendTone.Playing => GameStyle.Gold,
            _ => GameStyle.Teal
        });
        Update(title, detail);
    }

    public void SetMoreDescription(string description)
    {
        if (_more != null) SemanticProperties.SetDescription(_more, description);
    }

    void Refresh()
    {
        // With no primary button there is nothing to describe.
        if (_primary == null)
            return;
        // Blank parts are skipped and " - " in the detail becomes a list separator. For example,
        // title "Ana", online, detail "Lv 3 - Mage" joins as Ana, the online text, "Lv 3" and
        // "Mage", and then ", " and the primary action are appended.
        var parts = new[] { _title.Text, _presenceRow.IsVisible ? L.SocialCard_Online : string.Empty, _status.Text, (_detail.Text ?? string.Empty).Replace(" - ", L.Common_ListSeparator), _activity.Text }.Where(part => !string.IsNullOrWhiteSpace(part));
        SemanticProperties.SetDescription(_primary, string.Join(L.Common_ListSeparator, parts) + ", " + _primaryAction);
    }

    async void OnPrimaryClicked(object _, EventArgs __) { if (_open != null) await _open(); }
}
