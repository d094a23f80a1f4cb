/*
 * Adds the social moment feed, the comments of one selected post, posting, and blocking an author.
 * While MomentPost is set, the refresh loads that post's comments; otherwise it loads
 * caller-scoped moments, and both use one shared cursor. A post or comment stays in _pendingMoment
 * from sending until a non-busy reply, so it can be retried as is. Its image buffer is zeroed once
 * resolved or reset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Alsatix.Client;
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.Presentation.Services;

namespace Alsatix.Presentation.ViewModels;

public sealed partial class GrowthViewModel
{
    /// <summary>Whether social moment content is part of this authenticated growth feed.</summary>
    public bool IncludeSocialMoments { get; set; }
    /// <summary>Post whose comments are loaded/displayed, if any.</summary>
    public long? MomentPost { get; set; }
    /// <summary>Caller-scoped social moments.</summary>
    public IReadOnlyList<SocialMoment> SocialMoments { get; private set; } = [];
    /// <summary>Comments of the selected moment post.</summary>
    public IReadOnlyList<MomentComment> MomentComments { get; private set; } = [];
    /// <summary>True while a moment request awaits server confirmation.</summary>
    public bool HasPendingMoment => _pendingMoment is not null;
    /// <summary>True when another moment or comment page can be requested.</summary>
    public bool HasMoreSocialMoments => _socialMomentCursor is not null;

    /// <summary>
    /// Zeroes the pending command's image bytes before dropping it, so its image data does not
    /// linger in memory.
    /// </summary>
    private void ResetSocialMoments()
    {
        SocialMoments = [];
        MomentComments = [];
        _socialMomentCursor = null;
        if (_pendingMoment?.Image is { } image) System.Array.Clear(image);
        _pendingMoment = null;
    }

    /// <summary>
    /// Loads comments when a post is selected, or moments when none is. With more set, the new page
    /// is appended and deduplicated by sequence; otherwise the list is replaced.
    /// </summary>
    private async Task RefreshSocialMomentsAsync(GrowthClient client, long epoch, CancellationToken token, bool more = false)
    {
        if (MomentPost is long post)
        {
            var page = await client.MomentCommentsAsync(post, more ? _socialMomentCursor : null, token);
            if (!IsCurrent(epoch)) return;
            // Comments are capped at 300. For example, 280 loaded plus a 40-item page keeps 300
            // and clears the cursor, which ends paging.
            MomentComments = more
                ? [.. MomentComments.Concat(page.Items).DistinctBy(c => c.Sequence).Take(300)]
                : page.Items;
            _socialMomentCursor = MomentComments.Count < 300 ? page.Next : null;
            return;
        }
        var moments = await client.SocialMomentsAsync(more ? _socialMomentCursor : null, token);
        if (!IsCurrent(epoch)) return;
        // Moments follow the same pattern with a cap of 100. Reaching it drops the cursor.
        SocialMoments = more ? [.. SocialMoments.Concat(moments.Items).DistinctBy(m => m.Sequence).Take(100)]
            : moments.Items;
        _socialMomentCursor = SocialMoments.Count < 100 ? moments.Next : null;
    }
    /// <summary>Loads the next caller-scoped moment/comment page while retaining overlaps.</summary>
    public async Task MoreSocialMomentsAsync()
    {
        // Requires CanAct, so it does not run during another operation or while a command is
        // pending.
        if (!CanAct || !HasMoreSocialMoments || _actor is not Guid actor || _server is not { } server) return;
        var epoch = _epoch; _busy = true; Raise();
        try
        {
            using var client = CreateClient(actor, server);
            await RefreshSocialMomentsAsync(client, epoch, _lifetime!.Token, true);
        }
        catch (Exception ex)
        {
            if (IsCurrent(epoch)) _error = OnlineText.Error(ex);
        }
        finally
        {
            if (IsCurrent(epoch)) { _busy = false; Raise(); }
        }
    }

    /// <summary>Downloads one server-selected nullable image into a temporary caller-owned buffer.</summary>
    public async Task<byte[]?> MomentImageAsync(long post)
    {
        // Returns null when signed out, hidden, or on failure. The bytes belong to the caller.
        if (!_visible || !IsAuthenticated || _actor is not Guid actor || _server is not { } server) return null;
        var epoch = _epoch;
        try
        {
            using var client = CreateClient(actor, server);
            var image = await client.MomentImageAsync(post, _lifetime!.Token);
            // A stale result is zeroed instead of returned.
            if (IsCurrent(epoch)) return image;
            System.Array.Clear(image);
            return null;
        }
        catch (Exception ex)
        {
            if (IsCurrent(epoch)) { _error = OnlineText.Error(ex); Raise(); }
            return null;
        }
    }

    /// <summary>Retries the retained pending moment request idempotently.</summary>
    public Task<bool> RetryMomentAsync() => _pendingMoment is { } pending ? SendMomentAsync(pending, true)
        : Task.FromResult(false);

    /// <summary>Publishes a post or comment request with at most one command in flight.</summary>
    public async Task<bool> SendMomentAsync(MomentCommand command, bool retry = false)
    {
        // A new command is refused while one is pending. A retry resends that pending command.
        if (!CanAct || (!retry && HasPendingMoment) || _actor is not Guid actor || _server is not { } server)
            return false;
        // Marked pending before sending, so a failure keeps it for RetryMomentAsync.
        var epoch = _epoch; _busy = true; _error = string.Empty; _pendingMoment = command; Raise();
        var success = false;
        try
        {
            using var client = CreateClient(actor, server);
            var result = await client.MomentAsync(command, _lifetime!.Token);
            if (!IsCurrent(epoch)) return false;
            if (result.RequestId != command.RequestId)
                throw UserFacingError.Mark(new HttpRequestException(L.Growth_Moments_Unconfirmed));
            // Busy keeps the command pending for a retry.
            if (result.Outcome == nameof(CommandOutcome.Busy))
            {
                _error = L.Growth_Moments_Busy;
                return false;
            }
            _pendingMoment = null;
            success = result.Success;
            // Zeroed only after the server resolved the command. Retries still need the bytes.
            if (command.Image is { } copied) Array.Clear(copied, 0, copied.Length);
            _status = result.PendingReview ? L.Safety_ImagePending
                : result.Success ? L.Growth_Status_Confirmed
                : result.Outcome switch
                {
                    Codes.DestinationSafety => L.Safety_ContentRejected,
                    Codes.StoryLimit => L.Growth_Moments_Limit,
                    Codes.StoryMedia => L.Growth_Moments_ImageRejected,
                    Codes.NotFound => L.Growth_Moments_NotFound,
                    nameof(CommandOutcome.Forbidden) => L.Growth_Moments_Forbidden,
                    _ => L.Growth_Moments_Failed
                };
            AnnouncementRequested?.Invoke(_status);
        }
        catch (Exception ex)
        {
            // The error asks the user to retry the same request, which stays pending.
            if (IsCurrent(epoch))
                _error = L.Growth_Moments_RetrySame(OnlineText.Error(ex));
        }
        finally
        {
            if (IsCurrent(epoch)) { _busy = false; Raise(); }
        }
        // Refreshes only when the command resolved. A pending one stays visible unchanged.
        if (IsCurrent(epoch) && !HasPendingMoment) await RefreshAsync();
        return success;
    }

    /// <summary>Blocks another player's authored posts without altering the reporter's own moment.</summary>
    public async Task BlockMomentAuthorAsync(Guid target)
    {
        // Sends a block friend action for the target author.
        if (!CanAct || _actor is not Guid || _server is not { } server)
            return;
        var epoch = _epoch; _busy = true; Raise();
        try
        {
            using var client = new SocialClient(server, async () => await _services.AccessTokenAsync(), null);
            await client.FriendActionAsync(target, FriendActions.Block, _lifetime!.Token);
            if (IsCurrent(epoch))
            {
                // Both lists are cleared at once, so the blocked author's posts disappear before
                // the refresh below reloads the feeds.
                SocialMoments = [];
                MomentComments = [];
                _status = L.Growth_Moments_Blocked;
            }
        }
        catch (Exception ex)
        { if (IsCurrent(epoch)) _error = OnlineText.Error(ex); }
        finally
        {
            if (IsCurrent(epoch)) { _busy = false; Raise(); }
        }
        if (IsCurrent(epoch)) await RefreshAsync();
    }
}
