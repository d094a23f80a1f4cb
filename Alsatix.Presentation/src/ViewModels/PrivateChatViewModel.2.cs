/*
 * Runs a one-to-one conversation with a friend. It loads message pages and merges them by
 * sequence, and it sends text, gifts and picture uploads. It also records emoji reactions and
 * posts read and delivered acknowledgements. Each async step captures LifecycleVersion before
 * awaiting and drops its result if that value has changed, so answers from an earlier opening of
 * the room never land in the current one. OnSnapshot reloads messages and capabilities while the
 * peer is a friend and clears them otherwise, and OnReset returns every per-conversation field to
 * its starting value.
 */
using System.Collections.Concurrent;
using System.Linq;
using Alsatix.Client;
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.Presentation.Services;

namespace Alsatix.Presentation.ViewModels;

/// <summary>Direct persisted-friend conversation.</summary>
public sealed class PrivateChatViewModel : SocialViewModel
{
    /// <summary>
    /// Highest sequences already acknowledged as read and as delivered. AcknowledgeAsync skips any
    /// position at or below these so the same acknowledgement is not posted twice.
    /// </summary>
    private long _readSent, _deliveredSent;
    /// <summary>
    /// Set while an acknowledgement is in flight. A second call during that time returns at once
    /// instead of queuing.
    /// </summary>
    private bool _acknowledging;
    /// <summary>
    /// Single-slot gate, so LoadMessagesAsync calls run one after another and never interleave
    /// their merges into Messages.
    /// </summary>
    private readonly SemaphoreSlim _messageReads = new(1);
    /// <summary>
    /// Holds at most 100 distinct sequences; SetVisibleMessages overwrites it.
    /// </summary>
    private long[] _visibleMessages = [];
    private string _draft = "";
    /// <summary>
    /// LifecycleVersion of the last successful message load. A value of -1 means none yet, so the
    /// next load replaces Messages instead of merging into them.
    /// </summary>
    private long _messageEpoch = -1;
    /// <summary>
    /// Kept until the server confirms the upload, so a retry resends the identical request,
    /// including its Guid.
    /// </summary>
    private PrivateMediaUpload? _pendingMedia;
    private bool _capabilitiesLoading;
    public Guid PeerId { get; }
    public SocialPerson? Peer => Snapshot?.Community?.People.FirstOrDefault(p => p.PlayerId == PeerId);
    public bool IsFriend => Snapshot?.Friends.Any(f => f.PlayerId == PeerId) == true;
    public IReadOnlyList<PrivateMessage> Messages { get; private set; } = [];
    public long? Before { get; private set; }
    public long ReadThrough { get; private set; }
    public long DeliveredThrough { get; private set; }
    public PrivateMessage? ReplyingTo { get; private set; }

    /// <summary>Current non-blocking viewport sequences requested for durable reaction metadata.</summary>
    public void SetVisibleMessages(IEnumerable<long> sequences)
        => _visibleMessages = sequences.Distinct().Take(100).ToArray();

    /// <summary>Marks a persisted message as the next sender-scoped reply target.</summary>
    public void ReplyTo(PrivateMessage? message) { ReplyingTo = message; Raise(nameof(ReplyingTo)); }

    /// <summary>Persists an own emoji reaction and refreshes its durable metadata.</summary>
    public async Task ReactAsync(long sequence, string emoji)
    {
        // No reaction is sent while any other community command is still pending.
        if (!IsFriend || PendingCommunity is not null) return;
        await PerformCommunityAsync(new(Guid.NewGuid(), CommunityAction.React, PeerId, emoji, Sequence: sequence));
        // Reloads reaction metadata for that one message, whatever the command's outcome.
        await RefreshReactionsAsync([sequence]);
    }

    private async Task RefreshReactionsAsync(long[] sequences)
    {
        // Empty lists, hidden rooms and non-friend peers cost no query.
        if (sequences.Length == 0 || !Visible || !IsFriend) return;
        long epoch = LifecycleVersion;
        if (await QueryAsync((c, ct) => c.MessageReactionsAsync(PeerId, sequences, ct)) is { } fresh)
        {
            if (epoch != LifecycleVersion || !Visible || !IsFriend) return;
            // One entry is expected per sequence. Messages without an entry keep their current
            // reactions.
            var byId = fresh.ToDictionary(r => r.Sequence);
            Messages = [.. Messages.Select(m => byId.TryGetValue(m.Sequence, out var r) ? m with { Reactions = r.Reactions } : m)];
            Raise(nameof(Messages));
        }
    }

    /// <summary>Loads persisted gift or text identification for a routed message that is outside the current page.</summary>
    public async Task<PrivateMessage?> FindMessageAsync(long sequence)
    {
        // A message already in the loaded window is returned without a query.
        if (Messages.FirstOrDefault(m => m.Sequence == sequence) is { } local) return local;
        long epoch = LifecycleVersion;
        var found = await QueryAsync((c, ct) => c.MessageAsync(PeerId, sequence, ct));
        if (found is not null && epoch == LifecycleVersion)
        {
            // Appends the message, removes duplicates by sequence and keeps the list ascending.
            // After a lifecycle change the message is still returned but is not merged.
            Messages = [.. Messages.Append(found).DistinctBy(m => m.Sequence).OrderBy(m => m.Sequence)];
            Raise(nameof(Messages));
        }
        return found;
    }

    /// <summary>Lets a returning user continue from the last durable conversation position.</summary>
    public async Task AcknowledgeAsync(long through, bool read)
    {
        // The watermark checked depends on the kind. For example, with _readSent at 40, read
        // through 40 returns, while read through 45 proceeds.
        if (_acknowledging || !Visible || !IsFriend || through <= (read ? _readSent : _deliveredSent)) return;
        _acknowledging = true;
        long epoch = LifecycleVersion;
        try
        {
            if (await QueryAsync((c, ct) => c.CommunityAsync(new(Guid.NewGuid(), read ? CommunityAction.Read : CommunityAction.Delivered,
                PeerId, "", false, through), ct)) is not null && epoch == LifecycleVersion)
            {
                // A successful read acknowledgement raises both watermarks. Math.Max keeps either
                // one from moving backwards.
                _deliveredSent = Math.Max(_deliveredSent, through);
                if (read) _readSent = Math.Max(_readSent, through);
            }
        }
        finally { _acknowledging = false; }
    }

    /// <summary>True while a picture upload request is in flight.</summary>
    public bool MediaBusy { get; private set; }
    /// <summary>True when a previously uploaded picture is waiting for automatic or manual retry.</summary>
    public bool HasPendingMedia => _pendingMedia is not null;

    /// <summary>Bounded private-communication capabilities loaded for the open friend chat.</summary>
    public PrivateCommunicationCapabilities? Communication { get; private set; }

    /// <summary>Message composer text, still editable while send requests resolve.</summary>
    public string Draft { get => _draft; set => Set(ref _draft, value); }
    /// <summary>Sends one message and refreshes only the focused conversation.</summary>
    public Task SendAsync()
    {
        if (!IsFriend || string.IsNullOrWhiteSpace(Draft)) return Task.CompletedTask;
        // The text and reply target are captured now. The success callback clears them only if the
        // user has not changed the draft or reply since.
        string text = Draft.Trim(); long? reply = ReplyingTo?.Sequence;
        return PerformCommunityAsync(new(Guid.NewGuid(), CommunityAction.Message, PeerId, text, ReplyTo: reply),
            onSuccess: _ => { if (Draft.Trim() == text) Draft = ""; if (ReplyingTo?.Sequence == reply) ReplyTo(null); });
    }

    protected override void OnCommunityConfirmed(CommunityCommand command)
    {
        // Clear only the message that was actually submitted.
        if (command.Target != PeerId || command.Action is not (CommunityAction.Message or CommunityAction.SendGift)) return;
        // Confirmation can arrive for any command. Only a message or gift to this peer clears
        // state, and the draft is cleared only when it still matches the sent text.
        if (command.Action == CommunityAction.Message && Draft.Trim() == command.Text) Draft = "";
        if (ReplyingTo?.Sequence == command.ReplyTo) ReplyTo(null);
    }

    /// <summary>Acknowledges the visible conversation through its latest persisted message.</summary>
    public Task MarkReadAsync()
    {
        // DefaultIfEmpty yields 0 when the peer has sent nothing, so the last <= 0 check returns
        // without posting.
        long last = Messages.Where(m => m.Sender == PeerId).Select(m => m.Sequence).DefaultIfEmpty().Max();
        if (!IsFriend || last <= 0) return Task.CompletedTask;
        return PerformCommunityAsync(new(Guid.NewGuid(), CommunityAction.Read, PeerId, "", Sequence: last));
    }

    /// <summary>Uploads one bounded private picture and refreshes only this conversation.</summary>
    public async Task SendMediaAsync(string kind, byte[] data, string caption = "")
    {
        // Raw data is capped at 2,000,000 bytes before base64 encoding. Only one upload can be
        // pending at a time.
        if (!CanAct || !IsFriend || MediaBusy || _pendingMedia is not null || data.Length > 2_000_000) return;
        _pendingMedia = new(Guid.NewGuid(), PeerId, kind, Convert.ToBase64String(data), caption, ReplyingTo?.Sequence);
        Raise(nameof(HasPendingMedia));
        await RetryMediaAsync();
    }

    /// <summary>Retries the exact previously uploaded media request without creating another message.</summary>
    public async Task RetryMediaAsync()
    {
        if (!CanAct || !IsFriend || MediaBusy || _pendingMedia is not { } upload) return;
        long epoch = LifecycleVersion;
        // MediaBusy is reset in finally only if the lifecycle is unchanged; OnReset clears it
        // otherwise.
        MediaBusy = true; Raise(nameof(MediaBusy));
        try
        {
            var receipt = await QueryAsync((c, ct) => c.UploadMediaAsync(upload, ct));
            if (epoch != LifecycleVersion) return;
            // A missing receipt leaves the upload pending for RetryMediaAsync or
            // DiscardPendingMedia.
            if (receipt is null) { Say(L.Chat_UploadUnconfirmed); SocialSound(GameSound.CueUnconfirmed); return; }
            if (ReplyingTo?.Sequence == upload.ReplyTo) ReplyTo(null);
            _pendingMedia = null; Raise(nameof(HasPendingMedia));
            // A confirmed upload reloads the visible window so the new picture message appears.
            await LoadMessagesAsync();
            Say(L.Chat_Sent);
            SocialSound(GameSound.CueSent);
        }
        finally { if (epoch == LifecycleVersion) { MediaBusy = false; Raise(nameof(MediaBusy)); } }
    }

    /// <summary>Reads private media bytes of this friend conversation.</summary>
    public Task<byte[]?> ReadMediaAsync(Guid id) => IsFriend ? QueryAsync((c, ct) => c.MediaAsync(id, ct))! : Task.FromResult<byte[]?>(null);

    /// <summary>Drops a pending picture upload that was not confirmed.</summary>
    public void DiscardPendingMedia()
    {
        // The pending upload cannot be dropped while its request is in flight.
        if (MediaBusy) return;
        _pendingMedia = null; Raise(nameof(HasPendingMedia)); Say(L.Chat_UploadDiscarded);
    }

    /// <summary>Loads capped conversation capabilities without blocking static chat rendering.</summary>
    private async Task LoadCapabilitiesAsync()
    {
        // Capabilities load at most once per lifecycle. A null result leaves Communication null
        // and clears the flag, so the next snapshot tries again.
        if (_capabilitiesLoading || Communication is not null) return;
        long epoch = LifecycleVersion;
        _capabilitiesLoading = true;
        var loaded = await QueryAsync((c, ct) => c.CommunicationAsync(ct));
        if (epoch != LifecycleVersion) return;
        _capabilitiesLoading = false; Communication = loaded; Raise(nameof(Communication));
    }

    /// <summary>Sends one catalog gift to the friend after the user confirms it.</summary>
    public async Task SendGiftAsync(CouncilGift gift, int quantity)
    {
        // Quantity must be between 1 and 99, and the gift must appear in the current snapshot's
        // catalog.
        if (!CanAct || !IsFriend || PendingCommunity is not null || quantity is < 1 or > 99 || Snapshot?.Community?.Gifts?.Contains(gift) != true) return;
        // Checked multiplication throws on overflow instead of wrapping. For example, a price of
        // 250 with quantity 3 shows 750 in the dialog.
        long epoch = LifecycleVersion; long price = checked(gift.Price * quantity);
        long? reply = ReplyingTo?.Sequence;
        if (!await Dialogs.ConfirmAsync(L.Chat_SendGift, L.Chat_GiftConfirm(GrowthCatalogText.Gift(gift), quantity, Peer?.Name ?? "", GrowthAmountText.Amount(gift.Currency, price), GiftText.Settlement), L.ProfileGifts_Send, L.Common_Back)) return;
        // Everything is checked again because state may change while the dialog is open.
        if (epoch != LifecycleVersion || !CanAct || !IsFriend || PendingCommunity is not null) return;
        await PerformCommunityAsync(new(Guid.NewGuid(), CommunityAction.SendGift, PeerId, "", Gift: new(gift.Id, quantity, gift.Price, gift.Currency), ReplyTo: reply),
            onSuccess: _ => { if (ReplyingTo?.Sequence == reply) ReplyTo(null); });
    }

    /// <summary>Loads the currently visible window or, when requested, a capped older page.</summary>
    public async Task LoadMessagesAsync(bool older = false)
    {
        // The epoch is captured before waiting on the gate, so a load that queued across a
        // lifecycle change is dropped.
        long epoch = LifecycleVersion;
        await _messageReads.WaitAsync();
        try
        {
            if (!IsFriend || !Visible || epoch != LifecycleVersion || (older && !Before.HasValue)) return;
            var page = await QueryAsync((c, ct) => c.MessagesAsync(PeerId, older ? Before : null, ct));
            if (page is null || epoch != LifecycleVersion || !Visible || !IsFriend) return;
            // After a reset, fresh and returning are both true, so the first load replaces
            // Messages and announces nothing. A later load in the same lifecycle merges, and last
            // becomes the highest known sequence.
            bool fresh = _messageEpoch < 0, returning = _messageEpoch != epoch;
            long last = fresh ? 0 : Messages.Select(m => m.Sequence).DefaultIfEmpty().Max();
            Messages = [.. (fresh ? page.Messages : page.Messages.Concat(Messages)).DistinctBy(m => m.Sequence).OrderBy(m => m.Sequence)];
            // The older-page cursor changes only on the first load or when paging back. Refreshing
            // the latest window keeps the existing cursor.
            if (older || fresh) Before = page.Before;
            // Watermarks start from the page on a fresh load and never decrease after that.
            ReadThrough = Math.Max(fresh ? 0 : ReadThrough, page.ReadThrough);
            DeliveredThrough = Math.Max(fresh ? 0 : DeliveredThrough, page.DeliveredThrough);
            _messageEpoch = epoch;
            Raise(nameof(Messages)); Raise(nameof(Before)); Raise(nameof(PendingMessage));
            // Refreshes reactions for visible sequences that this page did not include.
            await RefreshReactionsAsync([.. _visibleMessages.Except(page.Messages.Select(m => m.Sequence))]);
            // The first load, older pages and a muted peer produce no notification, sound or
            // announcement.
            if (!returning && !older && Peer?.NotificationsMuted != true)
            {
                // Only peer messages above the previous highest sequence count as arrivals, and
                // they are announced in ascending order.
                var arrivals = page.Messages.Where(m => m.Sender == PeerId && m.Sequence > last).OrderBy(m => m.Sequence).ToArray();
                if (arrivals.Length > 0) NotifyChatMessage();
                foreach (var message in arrivals)
                {
                    if (message.Gift is { } gift) SocialSound(SocialSoundCues.Gift(gift.Currency, gift.Id));
                    Announce(L.Chat_Announce(Peer?.Name ?? "", PrivateChatText.Body(message)));
                }
            }
        }
        finally { _messageReads.Release(); }
    }

    protected override void OnSnapshot(SocialSnapshot snapshot)
    {
        Raise(nameof(Peer)); Raise(nameof(IsFriend));
        // Losing friendship empties the conversation and its cursor. Otherwise both loads start
        // without being awaited.
        if (!IsFriend) { Messages = []; Before = null; Raise(nameof(Messages)); Raise(nameof(Before)); return; }
        _ = LoadMessagesAsync(); _ = LoadCapabilitiesAsync();
    }
    /// <summary>Clears composer text when the retained room is reopened.</summary>
    protected override void OnReset()
    {
        // Clears every per-conversation field, including draft, reply target, pending upload and
        // capabilities, so a reopened room starts a fresh load.
        ReplyTo(null);
        _readSent = _deliveredSent = 0; DeliveredThrough = 0; Draft = "";
        Messages = []; Before = null; ReadThrough = 0; _messageEpoch = -1; _pendingMedia = null; MediaBusy = false; Communication = null;
        _capabilitiesLoading = false;
        Raise(nameof(Messages)); Raise(nameof(Peer)); Raise(nameof(IsFriend)); Raise(nameof(MediaBusy)); Raise(nameof(HasPendingMedia)); Raise(nameof(Communication));
    }
}
