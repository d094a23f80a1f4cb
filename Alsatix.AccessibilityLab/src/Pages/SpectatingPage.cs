/*
 * Lists the tables running now as cards that can be joined as a spectator, driven by a
 * SpectatingDirectoryViewModel. The page renders on the main thread after each model property
 * change, but only while it is visible. OnAppearing enters the model, subscribes to service
 * changes and refreshes; OnDisappearing undoes the first two. Cards are kept per match id and
 * reused across renders, and TableRow fills each card's art, text, badge and spoken description.
 */
using System.ComponentModel;
using Microsoft.Maui.ApplicationModel;
using Alsatix.AccessibilityLab.Controls;
using Alsatix.AccessibilityLab.Services;
using Alsatix.Contracts;
using Alsatix.Client;
using Alsatix.Localization;
using Alsatix.Presentation.Services;
using Alsatix.Presentation.ViewModels;

namespace Alsatix.AccessibilityLab.Pages;

/// <summary>
/// The tables running right now, each of which can be joined as a spectator.
/// Tables at the spectator cap are shown but cannot be picked.
/// </summary>
public sealed class SpectatingPage : ClubPage
{
    private readonly SpectatingDirectoryViewModel _model;
    private readonly Label _status;
    private readonly VerticalStackLayout _list;
    /// <summary>
    /// Keyed by match id, so every entry's Card is also a child of _list.
    /// </summary>
    private readonly Dictionary<Guid, TableRow> _rows = [];
    private readonly Button _refresh;
    private readonly Button _resume;
    private readonly Button _giftRetry;
    /// <summary>
    /// True only between OnAppearing and OnDisappearing; it gates rendering, board opening and
    /// account resets.
    /// </summary>
    private bool _visible;
    /// <summary>
    /// Set while a navigation is in progress, so a second open request is dropped instead of
    /// pushing another board.
    /// </summary>
    private bool _opening;

    public SpectatingPage(Guid? target = null) : base(L.Spectating_Title)
    {
        _model = new SpectatingDirectoryViewModel(OnlineServices.Current.GetPlatformAsync,
            session => ReferenceEquals(session, OnlineServices.Current.Platform) && !OnlineServices.Current.LoginExpired,
            target);
        _model.PropertyChanged += OnModelChanged;
        _model.OpenRequested += OpenBoard;
        Body.Add(GameStyle.Title(L.Spectating_Heading));
        Body.Add(GameStyle.Label(L.Spectating_Intro, 17, GameStyle.Muted));
        _status = GameStyle.Label(string.Empty, 17);
        _resume = GameStyle.Button(L.Spectating_Resume, "Spectating_Resume", OnResume);
        _giftRetry = GameStyle.Button(L.Spectating_VerifyGift, "Spectating_VerifyGift", OnGiftRetry, true);
        // Render decides later, from the session, whether either button is shown.
        _resume.IsVisible = _giftRetry.IsVisible = false;
        _list = new VerticalStackLayout { Spacing = 12 };
        _refresh = GameStyle.Button(L.Spectating_Refresh, "Spectating_Refresh", OnRefresh, true);
        Body.Add(_status);
        Body.Add(_resume);
        Body.Add(_giftRetry);
        Body.Add(_list);
        Body.Add(_refresh);
    }

    private async void OpenBoard(PlatformSession? session)
    {
        // Open requests that arrive while the page is hidden or already opening a board are
        // ignored.
        if (!_visible || _opening)
            return;
        _opening = true;
        try
        {
            await OnlineGameNavigation.OpenAsync(Navigation, session);
        }
        catch
        {
            // Any navigation failure becomes status text, so the exception does not escape the
            // async void handler.
            _status.Text = L.Spectating_BoardFailed;
        }
        finally
        {
            // Cleared in finally, so a failed open does not block later ones.
            _opening = false;
        }
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // Set before the refresh so that changes raised during it pass the visibility check and
        // render.
        _visible = true;
        _model.Enter();
        // The handler is removed in OnDisappearing, so a hidden page is never reset.
        OnlineServices.Current.Changed += OnServicesChanged;
        await _model.RefreshAsync();
    }

    protected override void OnDisappearing()
    {
        _visible = false;
        _model.Leave();
        OnlineServices.Current.Changed -= OnServicesChanged;
        base.OnDisappearing();
    }

    // Service changes may arrive off the UI thread.
    private void OnServicesChanged() =>
        MainThread.BeginInvokeOnMainThread(OnlineBoardChanged);

    private void Render()
    {
        _refresh.IsEnabled = !_model.Busy;
        _status.Text = _model.Status;
        // Falls back to the services' platform when the model holds no session.
        var session = _model.Session ??
            OnlineServices.Current.Platform;
        _giftRetry.IsVisible = session?.PendingTableGift is not null;
        _giftRetry.IsEnabled = !_model.Busy;
        _resume.IsVisible = session?.IsSpectating == true ||
            session?.PendingSpectating is not null;
        _resume.IsEnabled = !_model.Busy;

        // Drop rows that left the list, update or add the rest.
        var ids = _model.Tables.Select(t => t.MatchId).ToHashSet();
        // The keys are copied with ToArray because entries are removed from the dictionary inside
        // the loop.
        foreach (var id in _rows.Keys.Where(id => !ids.Contains(id)).ToArray())
        {
            _list.Remove(_rows[id].Card);
            _rows.Remove(id);
        }

        foreach (var table in _model.Tables)
        {
            if (!_rows.TryGetValue(table.MatchId, out var row))
            {
                // The id is copied into a local so each row's join closure targets its own match.
                var id = table.MatchId;
                row = new TableRow(id, async () =>
                {
                    await _model.JoinAsync(id);
                });
                _rows[id] = row;
                _list.Add(row.Card);
            }
            // The cap is six. A table with 6 spectators is full unless it is the user's own
            // spectator match, which keeps rejoining it possible; a table with 5 is never full.
            var full = table.Spectators >= 6 &&
                session?.SpectatorMatchId != table.MatchId;
            row.Apply(table, full);
            row.Card.SetEnabled(!_model.Busy && !full);
        }
    }

    private async void OnRefresh() => await _model.RefreshAsync();

    private async void OnResume()
    {
        var session = _model.Session ??
            OnlineServices.Current.Platform;
        // A current spectator match wins over a pending one; if neither exists, nothing happens.
        var target = session?.SpectatorMatchId ??
            session?.PendingSpectating?.MatchId;
        if (target is Guid matchId)
            await _model.JoinAsync(matchId);
    }

    private async void OnGiftRetry() => await _model.VerifyGiftAsync();

    private void OnModelChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Property changes may arrive off the UI thread, so Render is posted to the main thread.
        if (_visible)
            MainThread.BeginInvokeOnMainThread(Render);
    }

    /// <summary>
    /// Starts the directory over after the account changed.
    /// </summary>
    private void OnlineBoardChanged()
    {
        if (!_visible)
            return;
        _model.OnlineChanged();
        // Rows and cards from the previous account are discarded before a fresh refresh, whose
        // task is not awaited.
        _rows.Clear();
        _list.Clear();
        _ = _model.RefreshAsync();
    }
}

internal sealed class TableRow
{
    public CardButton Card { get; }
    private readonly Image _art = GrowthVisual.Art(string.Empty, 52);
    private readonly Label _players = GameStyle.Label(
        string.Empty, 17, bold: true);
    private readonly Label _game = GameStyle.Label(
        string.Empty, 15, GameStyle.Muted);
    private readonly Border _tag = GameStyle.Badge(
        string.Empty, GameStyle.Mint, GameStyle.Ink);
    /// <summary>
    /// Remembers the art last applied, so Source is reassigned only when the game's art changes.
    /// </summary>
    private string _shownArt = string.Empty;

    public TableRow(Guid match, Action join)
    {
        _players.MaxLines = 2;
        _players.LineBreakMode = LineBreakMode.TailTruncation;
        _tag.VerticalOptions = LayoutOptions.Center;
        var text = new VerticalStackLayout
        {
            Spacing = 2,
            VerticalOptions = LayoutOptions.Center,
            Children = { _players, _game }
        };
        var grid = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(52),
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Auto)
            },
            ColumnSpacing = 12
        };
        grid.Add(_art);
        grid.Add(text, 1, 0);
        grid.Add(_tag, 2, 0);
        // The card's identifier combines a fixed prefix with the match id, which keeps it unique
        // per table.
        Card = new CardButton(grid, "Spectating_" + match, join, 12);
    }

    public void Apply(SpectatingTable table, bool full)
    {
        var part = GameDisplayName.KeyForRules(table.RulesVersion);
        // When the rules map to no key, the art is empty and the image is hidden.
        var art = part.Length == 0 ? string.Empty : GameStyle.GameArt(part);
        if (art != _shownArt)
        {
            _shownArt = art;
            _art.Source = art.Length == 0 ? null : art;
            _art.IsVisible = art.Length > 0;
        }
        _players.Text = SpokenList.Join(table.Players.Select(
            p => p.Label ?? (p.IsBot ? L.Spectating_Bot : L.Spectating_Player)));
        _game.Text = OnlineGameNavigation.GameName(table.RulesVersion);
        // Full takes priority. Otherwise the table is free when the entry fee is 0 or a ticket is
        // held, else there is no tag; for example, a full table with fee 0 still shows the full
        // tag.
        var tag = full
            ? L.Spectating_FullTag
            : table.EntryFee == 0 || table.HasTicket
                ? L.Spectating_FreeTag
                : string.Empty;
        ((Label)_tag.Content).Text = tag;
        _tag.IsVisible = tag.Length > 0;
        var announcement = L.Spectating_Table(_players.Text, _game.Text);
        // The tag is appended to the spoken description, after the list separator, only when it is
        // non-empty.
        Card.Describe(tag.Length == 0
            ? announcement
            : announcement + L.Common_ListSeparator + tag);
    }
}
