/*
 * Puts invite and gift buttons, a retry button for a pending gift and a localized status label on
 * the table, all bound to the TableCommunicationViewModel. Invite opens an inline friend picker
 * loaded from the model, with search, checkboxes and a send button. A generation counter and a
 * re-check of the match binding make late async results do nothing once the picker has closed,
 * reopened or the table has changed. Gift runs modal prompts on the current page to choose a seat,
 * then a gift, then to confirm. A shared _busy flag stops these flows from starting while another
 * one is running.
 */
using Microsoft.Maui.Controls;
using Alsatix.AccessibilityLab.Services;
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.Presentation.ViewModels;
using Alsatix.Presentation.Services;

namespace Alsatix.AccessibilityLab.Controls;

/// <summary>Replacement via PvP invitations and the seat-addressed council
/// gifts. No seating or body-language controls live in the table card.</summary>
internal sealed class TableSocialActions : VerticalStackLayout
{
    private readonly TableCommunicationViewModel _model;
    /// <summary>
    /// Starts hidden and is exposed through InvitationPicker so the host can place it; its contents
    /// are rebuilt each time it opens.
    /// </summary>
    private readonly VerticalStackLayout _picker = new() { Spacing = 6, IsVisible = false };
    internal View InvitationPicker => _picker;
    private readonly HashSet<Guid> _selected = [];
    private readonly Action<bool> _showInvites;
    private readonly Button _invite;
    /// <summary>
    /// Incremented on every open and close; async continuations capture it and drop their UI work
    /// once it has moved on.
    /// </summary>
    private int _inviteGeneration;
    internal bool InvitationsOpen => _picker.IsVisible;
    /// <summary>
    /// Returns false if nothing is open; otherwise it invalidates pending loads and sends, hides
    /// the picker, clears the selection and row callbacks, tells the host, and returns focus to the
    /// invite button.
    /// </summary>
    internal bool CloseInvitations()
    {
        if (!_picker.IsVisible) return false;
        _inviteGeneration++;
        _picker.IsVisible = false;
        _selected.Clear(); _friendNames.Clear();
        _showInvites(false);
        ModalAccessibilityScope.Focus(_invite);
        return true;
    }
    /// <summary>
    /// Maps a friend's player id to the callback that refreshes that friend's row; filled while the
    /// picker is built and emptied when it closes or reopens.
    /// </summary>
    private readonly Dictionary<Guid, Action<AccountProfile>> _friendNames = [];
    /// <summary>
    /// Shared by the invite load, the invite send and the gift flow.
    /// </summary>
    private bool _busy;
    internal TableSocialActions(TableCommunicationViewModel model, Action<bool> showInvites)
    {
        _model = model; _showInvites = showInvites;
        BindingContext = model; Spacing = 4;
        var replacement = new HorizontalStackLayout { Spacing = 8, HorizontalOptions = LayoutOptions.Center };
        replacement.Add(_invite = GameStyle.Button(L.Table_Invite_Title, "TableActionInvitePlayersButton", () => _ = ShowFriendPickerAsync(), secondary: true));
        // Visibility and enablement both follow CanInvite, so a hidden button can never be left
        // enabled.
        _invite.SetBinding(IsVisibleProperty, nameof(TableCommunicationViewModel.CanInvite));
        _invite.SetBinding(IsEnabledProperty, nameof(TableCommunicationViewModel.CanInvite));
        var gift = GameStyle.Button(L.Table_Gift_Title, "TableActionSendGiftButton", () => _ = ShowGiftPickerAsync(), secondary: true);
        gift.SetBinding(IsVisibleProperty, nameof(TableCommunicationViewModel.CanGift));
        gift.SetBinding(IsEnabledProperty, nameof(TableCommunicationViewModel.CanGift));
        replacement.Add(gift);
        Add(replacement);
        var retry = GameStyle.Button(L.Table_Gift_Check, "TableActionRetryGiftButton", () => _ = model.RetryGiftAsync(), secondary: true);
        retry.SetBinding(IsVisibleProperty, nameof(TableCommunicationViewModel.HasPendingGift));
        Add(retry);
        var note = GameStyle.Label(string.Empty, 13, GameStyle.OnFelt);
        LiveLanguage.SetLocalizedBinding(note, Label.TextProperty, nameof(TableCommunicationViewModel.Status));
        Add(note);
        // Unsubscribing before subscribing keeps repeated Loaded events from attaching the handler
        // twice.
        Loaded += (_, _) => { _model.IdentityChanged -= OnIdentityChanged; _model.IdentityChanged += OnIdentityChanged; };
        // Leaving the tree also closes any open picker, so the host is told the picker has gone.
        Unloaded += (_, _) => { _model.IdentityChanged -= OnIdentityChanged; CloseInvitations(); };
    }

    /// <summary>
    /// Acts only when the picker is open and the changed player has a row. It reloads the whole
    /// friend list and applies fresh profiles to rows that still exist; failures are ignored.
    /// </summary>
    private async void OnIdentityChanged(Guid player)
    {
        if (!_picker.IsVisible || !_friendNames.ContainsKey(player)) return; var generation = _inviteGeneration;
        try { var friends = await _model.InviteFriendsAsync(); if (generation != _inviteGeneration || !_picker.IsVisible) return;
            foreach (var friend in friends) if (_friendNames.TryGetValue(friend.PlayerId, out var update)) update(friend); } catch { }
    }

    private async Task ShowFriendPickerAsync()
    {
        // The binding is captured so later checks can tell whether the match or the viewer changed
        // during an await.
        if (_busy || !_model.CanInvite) return; _busy = true; var binding = _model.Binding!;
        // Pre-incrementing gives this load its own generation number, which makes any earlier load
        // stale.
        var generation = ++_inviteGeneration; _selected.Clear(); _friendNames.Clear(); _picker.Clear(); _picker.IsVisible = true; var heading = GameStyle.SectionTitle(L.Table_Invite_Title, 20);
        var status = GameStyle.Label(L.Table_Invite_Loading, 14);
        _picker.Add(heading);
        _picker.Add(GameStyle.Label(L.Table_Invite_Description, 14));
        _picker.Add(status);
        // Focus is dispatched so the heading is in the visual tree first, and it is skipped if the
        // picker changed in the meantime.
        _showInvites(true); _ = Dispatcher.Dispatch(() => { if (generation == _inviteGeneration) ModalAccessibilityScope.Focus(heading); });
        try
        {
            var friends = await _model.InviteFriendsAsync();
            if (!Current(this, binding, generation)) return;
            if (friends.Length is 0) { status.Text = L.Table_Invite_NoneAvailable; return; }
            // True only while this generation's picker is still open for the same match and viewer
            // and the model reports it is available.
            static bool Current(TableSocialActions actions, TableMatchBinding binding, int generation) =>
                generation == actions._inviteGeneration && actions._picker.IsVisible &&
                actions._model.Binding!.MatchId == binding.MatchId && actions._model.Binding.ViewerId == binding.ViewerId &&
                actions._model.IsAvailable;
            var search = new SearchBar { Placeholder = L.Table_Invite_Search, AutomationId = "TableInvitePlayerSearchBox" };
            SemanticProperties.SetDescription(search, L.Table_Invite_SearchDescription);
            var list = new VerticalStackLayout { Spacing = 6 };
            var rows = new List<(AccountProfile Profile, CheckBox Choice, View Row)>();
            var send = GameStyle.Button(L.Table_Invite_Select, "TableInviteSelectedPlayersButton", () => { }, secondary: true); send.IsEnabled = false;
            // With three friends ticked the label reads Table_Invite_Selected(3). The button is
            // enabled only when nothing is in flight, at least one friend is ticked and the picker
            // is current.
            void RefreshInviteButton() { send.Text = _selected.Count is 0 ? L.Table_Invite_Select : L.Table_Invite_Selected(_selected.Count); send.IsEnabled = !_busy && _selected.Count > 0 && Current(this, binding, generation); }
            // Rows are sorted by name, case-insensitively, in the current culture.
            foreach (var friend in friends.OrderBy(static profile => profile.Name, StringComparer.CurrentCultureIgnoreCase))
            {
                var choice = new CheckBox { AutomationId = $"TableInviteSelect_{friend.PlayerId}" };
                SemanticProperties.SetDescription(choice, L.Table_Invite_Person(friend.Name));
                // The checkbox is the only place that changes _selected, so unticking a row in
                // code also removes it from the selection.
                choice.CheckedChanged += (_, e) => { if (e.Value) _selected.Add(friend.PlayerId); else _selected.Remove(friend.PlayerId); RefreshInviteButton(); };
                void NameClicked()
                {
                    // Tapping a name does nothing while its checkbox is disabled during a send.
                    if (choice.IsEnabled) choice.IsChecked = !choice.IsChecked;
                }
                var name = GameStyle.Button(friend.Name, $"TableInviteFriend_{friend.PlayerId}", NameClicked, secondary: true);
                var row = new Grid { ColumnSpacing = 8, ColumnDefinitions = { new ColumnDefinition(GridLength.Auto), new ColumnDefinition(GridLength.Star) } };
                // Updates the label and spoken description, swaps the stored profile so search
                // matches the new name, and reapplies the current search filter to the row.
                void UpdateFriend(AccountProfile fresh) { name.Text = fresh.Name; SemanticProperties.SetDescription(choice, L.Table_Invite_Person(fresh.Name)); var i = rows.FindIndex(r => r.Profile.PlayerId == fresh.PlayerId); if (i >= 0) rows[i] = (fresh, choice, row); row.IsVisible = fresh.Name.Contains(search.Text?.Trim() ?? string.Empty, StringComparison.CurrentCultureIgnoreCase); }
                row.Add(choice); row.Add(name, 1, 0); list.Add(row); rows.Add((friend, choice, row));
                _friendNames[friend.PlayerId] = UpdateFriend;
            }
            // The text is trimmed first; an empty search matches every name, because Contains with
            // an empty string is true.
            search.TextChanged += (_, e) => { foreach (var row in rows) row.Row.IsVisible = row.Profile.Name.Contains(e.NewTextValue?.Trim() ?? string.Empty, StringComparison.CurrentCultureIgnoreCase); };
            send.Clicked += async (_, _) =>
            {
                // Everything is checked again at click time because the table may have changed
                // since the button was enabled.
                if (_busy || !Current(this, binding, generation) || _selected.Count is 0 || !_model.CanInvite) return;
                _busy = true; send.IsEnabled = false; search.IsEnabled = false;
                // A snapshot of the targets is kept so the rows removed after a successful send
                // are exactly the ones that were sent.
                var targets = _selected.ToArray();
                foreach (var row in rows) row.Choice.IsEnabled = false;
                status.Text = L.Table_Invite_Sending;
                try
                {
                    var sent = await _model.InviteAsync(targets);
                    if (!Current(this, binding, generation)) return;
                    status.Text = _model.Status ?? string.Empty;
                    // After a successful send, invited rows are unticked, hidden and dropped from
                    // the list, and the next line prunes them from rows.
                    if (sent) foreach (var row in rows.Where(x => targets.Contains(x.Profile.PlayerId))) { row.Choice.IsChecked = false; row.Row.IsVisible = false; list.Remove(row.Row); }
                    if (sent) rows.RemoveAll(x => targets.Contains(x.Profile.PlayerId));
                }
                finally { _busy = false; if (Current(this, binding, generation)) { foreach (var row in rows) row.Choice.IsEnabled = true; search.IsEnabled = true; RefreshInviteButton(); } }
            };
            // The count shown is of the friends loaded, before any are invited.
            status.Text = L.Table_Invite_Available(friends.Length);
            // The search box, send button and list are added only after every row is built, so a
            // stale load adds nothing.
            _picker.Add(search);
            _picker.Add(send);
            _picker.Add(list);
        }
        catch (Exception exception)
        {
            AppFaultLog.Record("PvP friend picker could not be loaded", exception);
            // The failure is logged in every case, but the UI is updated only if this picker is
            // still current.
            if (generation != _inviteGeneration) return;
            status.Text = L.Table_Invite_LoadFailed;
            // Retry reruns the whole load, which begins by clearing the picker.
            _picker.Add(GameStyle.Button(L.Common_Retry, "TableInviteRetryButton", () => _ = ShowFriendPickerAsync(), secondary: true));
        }
        finally { _busy = false; }
    }
    private async Task ShowGiftPickerAsync()
    {
        // A gift cannot start while an earlier one is pending or when the control has no window
        // page.
        if (_busy || !_model.CanGift || _model.HasPendingGift || Window?.Page is not { } current) return;
        // Shell is unwrapped to its current page, because the dialogs must be shown on a page.
        Page page = current; while (page is Shell shell) page = shell.CurrentPage; if (page is null) return;
        _busy = true; var binding = _model.Binding!;
        try
        {
            // Only human players who have neither withdrawn nor been eliminated are offered as
            // recipients.
            var players = binding.Players.Where(p => !p.IsBot && !p.HasWithdrawn && !p.Eliminated).ToArray();
            if (players.Length is 0) return;
            // Seats are shown one-based, so SeatIndex 0 appears as seat 1.
            var names = players.Select(p => L.Table_Gift_Seat(p.Label ?? L.Common_Player, p.SeatIndex + 1)).ToArray();
            // With one candidate a yes/no alert gives 0 or -1. Otherwise the chosen sheet label is
            // mapped back to its index, and Cancel gives -1.
            var player = players.Length is 1
                ? await page.DisplayAlertAsync(L.Table_Gift_ChoosePlayer, string.Empty, names[0], L.Common_Cancel) ? 0 : -1
                : Array.IndexOf(names, await page.DisplayActionSheetAsync(L.Table_Gift_ChoosePlayer, L.Common_Cancel, null, names));
            if (player < 0) return;
            var gifts = CouncilCatalog.Gifts;
            // The price label depends on the gift's currency, gold or diamonds.
            var labels = gifts.Select(g => g.Currency == Alsatix.Contracts.GrowthCatalog.Gold
                ? L.Table_Gift_PriceGold(g.Name, g.Price)
                : L.Table_Gift_PriceDiamonds(g.Name, g.Price)).ToArray();
            // The gift's index is found by matching the chosen label; Cancel returns -1 and ends
            // the flow.
            var index = Array.IndexOf(labels, await page.DisplayActionSheetAsync(L.Table_Gift_Choose, L.Common_Cancel, null, labels));
            if (index < 0) return;
            var gift = gifts[index];
            if (!await page.DisplayAlertAsync(L.Table_Gift_Send,
                L.Table_Gift_Confirm(labels[index], names[player], GiftText.Settlement), L.Table_Chat_Send, L.Common_Cancel)) return;
            // The table can update while its confirmations are open: never send a
            // gift chosen for a different player seat.
            if (_model.CanGift && _model.Binding.MatchId == binding.MatchId && _model.Binding.ViewerId == binding.ViewerId &&
                Handler is not null)
                await _model.GiftAsync(players[player].PlayerId, gift);
        }
        catch (Exception exception) { AppFaultLog.Record("Game gift picker could not finish", exception); }
        finally { _busy = false; }
    }
}
