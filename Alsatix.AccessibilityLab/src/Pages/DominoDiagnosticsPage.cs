/*
 * Builds a domino-hand page where each tile is a button, so selection, play, added tiles and
 * delayed updates can be checked with assistive technology. Tiles live in a dictionary keyed by
 * id, and Render rebuilds a button's text, colour and semantic description from the tile's flags.
 * Each user action changes those flags, re-renders the tiles it touched and publishes a LabEvent
 * to Announcements. A scheduled update toggles tile "6-6" after five seconds unless a newer
 * schedule or leaving the page cancels it first.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Alsatix.AccessibilityLab.Services;
using Alsatix.Localization;

namespace Alsatix.AccessibilityLab.Pages;

public sealed class DominoDiagnosticsPage : LabPage
{
    private readonly VerticalStackLayout _hand;
    private readonly Dictionary<string, Tile> _tiles;
    /// <summary>
    /// Tiles that the add button takes one at a time, in order: "4-4" and then "5-0".
    /// </summary>
    private readonly Queue<(string Id, int First, int Second)> _extraTiles;
    private readonly Label _selection;
    private readonly Label _updateState;
    private string? _selectedId;
    private CancellationTokenSource? _pendingUpdate;
    private LabEvent? _lastUpdate;

    public DominoDiagnosticsPage() : base(L.DominoLab_Title, L.DominoLab_Intro)
    {
        _tiles = [];
        _extraTiles = new([("4-4", 4, 4), ("5-0", 5, 0)]);
        _hand = new VerticalStackLayout { Spacing = 8 };
        _selection = Text(L.DominoLab_NoSelection);
        _updateState = Text(L.DominoLab_NoUpdate);
        Body.Add(Heading(L.DominoLab_Hand));
        Body.Add(_hand);
        Add("6-6", 6, 6);
        Add("6-3", 6, 3);
        Add("2-5", 2, 5);
        Body.Add(_selection);
        Body.Add(ActionButton(L.DominoLab_Try, "DominoLab.Try", PlayHand_Click));
        Body.Add(ActionButton(L.DominoLab_Add, "DominoLab.Add", AddTile_Click));
        Body.Add(Heading(L.DominoLab_FocusTest));
        Body.Add(Text(L.DominoLab_DelayedHint));
        Body.Add(ActionButton(L.DominoLab_Schedule, "DominoLab.Schedule", ScheduleUpdate_Click));
        Body.Add(ActionButton(L.DominoLab_Replay, "DominoLab.Replay", RepeatUpdate_Click));
        Body.Add(_updateState);
        AddAnnouncementPanel();
    }

    private void Add(string id, int first, int second)
    {
        // The text is left empty here because Render fills it once the Tile exists.
        Button button = ActionButton(string.Empty, "DominoLab.Tile." + id, (_, _) => Select(id));
        button.FlowDirection = FlowDirection.LeftToRight;
        var tile = new Tile(id, first, second) { Button = button };
        // A repeated id makes Dictionary.Add throw, so every id in the queue must differ from the
        // starting tiles.
        _tiles.Add(id, tile);
        Render(tile);
        _hand.Add(button);
        button.FontSize = LargeText ? 24 : 18;
    }

    private void Select(string id)
    {
        // _selectedId is set before the old tile is re-rendered, so that render no longer counts
        // it as selected and clears its suffix and highlight colour.
        var previous = _selectedId;
        _selectedId = id;
        if (previous is not null)
        {
            Render(_tiles[previous]);
        }

        Tile selected = _tiles[id];
        Render(selected);
        _selection.Text = L.DominoLab_Selected(selected.Name);
        Announcements.Publish(LabEvent.New(LabEventKind.PieceSelected, selected.Name));
    }

    private void Play()
    {
        if (_selectedId is null)
        {
            Say(L.DominoLab_ChooseFirst);
            return;
        }

        Tile tile = _tiles[_selectedId];
        tile.Tried = true;
        Render(tile);
        Announcements.Publish(LabEvent.New(LabEventKind.DominoTried, tile.Name));
    }

    private void Render(Tile tile)
    {
        // The suffixes always follow the same order: selected, then updated, then tried. For a
        // selected and tried "6-3", that gives the face plus the selected suffix and then the
        // tried suffix.
        string suffix = tile.Id == _selectedId ? L.DominoLab_SelectedSuffix : string.Empty;
        suffix += tile.Updated ? L.DominoLab_UpdatedSuffix : string.Empty;
        suffix += tile.Tried ? L.DominoLab_TriedSuffix : string.Empty;
        tile.Button.Text = $"{tile.Face}{suffix}";
        tile.Button.BackgroundColor = Color.FromArgb(tile.Id == _selectedId ? "#17324D" : "#1F2A33");
        SemanticProperties.SetDescription(tile.Button, L.DominoLab_Tile(tile.Name, suffix));
        SemanticProperties.SetHint(tile.Button, L.DominoLab_TileHint);
    }

    private async void ScheduleUpdate_Click(object? sender, EventArgs e)
    {
        // Starting a new schedule cancels the old one, so only the latest click can change the
        // tile.
        _pendingUpdate?.Cancel();
        using var cancellation = new CancellationTokenSource();
        _pendingUpdate = cancellation;
        _updateState.Text = L.DominoLab_Scheduled;
        try
        {
            await Task.Delay(TimeSpan.FromSeconds(5), cancellation.Token);
            // This catches a cancel that arrives after the delay ends but before this line runs.
            if (cancellation.IsCancellationRequested) return;
            Tile tile = _tiles["6-6"];
            // Each finished update flips the flag, so the note switches between the updated and
            // the original wording.
            tile.Updated = !tile.Updated;
            Render(tile);
            _updateState.Text = L.DominoLab_Finished;
            _lastUpdate = LabEvent.New(LabEventKind.PieceUpdated, L.DominoLab_Note(tile.Name, tile.Updated ? L.DominoLab_UpdatedNote : L.DominoLab_OriginalNote));
            Announcements.Publish(_lastUpdate);
        }
        catch (OperationCanceledException)
        {
            // The update was superseded or the page was left; discard late work.
        }
        finally
        {
            // A newer click may have already put its own source here. Only the source that started
            // this run is cleared, so the newer one can still be cancelled.
            if (ReferenceEquals(_pendingUpdate, cancellation))
            {
                _pendingUpdate = null;
            }
        }
    }

    protected override void OnDisappearing()
    {
        // Leaving the page drops any pending update, so the tile does not change while the page is
        // hidden.
        _pendingUpdate?.Cancel();
        _updateState.Text = L.DominoLab_NoUpdateOnLeave;
        base.OnDisappearing();
    }

    private void PlayHand_Click(object? sender, EventArgs e) => Play();
    private void AddTile_Click(object? sender, EventArgs e)
    {
        if (!_extraTiles.TryDequeue(out (string Id, int First, int Second) tile))
        {
            Say(L.DominoLab_AllAdded);
            return;
        }

        Add(tile.Id, tile.First, tile.Second);
        // The name is read from the dictionary entry that Add has just created.
        Announcements.Publish(LabEvent.New(LabEventKind.PieceAdded, _tiles[tile.Id].Name));
    }
    private void RepeatUpdate_Click(object? sender, EventArgs e)
    {
        if (_lastUpdate is null)
        {
            Say(L.DominoLab_RunFirst);
            return;
        }

        // The same event object is published again, so its wording describes the last finished
        // update.
        Announcements.Publish(_lastUpdate);
    }

    private sealed class Tile
    {
        public Tile(string id, int first, int second) { Id = id; First = first; Second = second; }
        public string Id { get; }
        /// <summary>
        /// The pip values stay private and are shown only through Name and Face.
        /// </summary>
        private int First { get; }
        private int Second { get; }
        public string Name => L.DominoLab_Name(First, Second);
        public string Face => $"{First}{Alsatix.Domino.Domain.DominoRules.CentreDashGlyph}{Second}";
        public bool Updated { get; set; }
        public bool Tried { get; set; }
        public required Button Button { get; init; }
    }
}
