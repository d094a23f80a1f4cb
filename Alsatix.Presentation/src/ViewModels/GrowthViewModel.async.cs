/*
 * Pages match history, wallet entries, social moments and moment comments, sends reward commands
 * and prepares or waits to recover rewarded ads. Each operation captures `_epoch` and the lifetime
 * token before awaiting. After every await it checks `IsCurrent(epoch)`, so results that arrive
 * after the epoch changed are dropped. `_busy` is set before work and cleared in `finally` only
 * for the current epoch, and `RaiseAll` publishes each change. Commands for one server and player
 * pass through a single-slot semaphore and are stored before sending, so an outstanding stored
 * request blocks new ones.
 */
using System.Collections.Concurrent;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Alsatix.Client;
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.Presentation.Services;

namespace Alsatix.Presentation.ViewModels;

public sealed partial class GrowthViewModel
{
  /// <summary>
  /// `history` picks match history or ledger paging. It does nothing when the screen is hidden,
  /// busy or signed out, or when the actor or server is missing.
  /// </summary>
  private async Task LoadMoreAsync(bool history)
  {
    if (!_visible || _busy || !IsAuthenticated || _actor is not { } actor || _server is not { } server)
    {
      return;
    }
    if (history ? !HasMoreHistory : !HasMoreLedger)
    {
      return;
    }

    var epoch = _epoch;
    var token = _lifetime.Token;
    _busy = true;
    _error = string.Empty;
    RaiseAll();
    try
    {
      using var client = CreateClient(actor, server);
      if (history)
      {
        var page = await client.HistoryAsync(actor, _historyCursor, token);
        if (!IsCurrent(epoch))
        {
          return;
        }
        // `DistinctBy` keeps the first occurrence, so an entry already shown wins over a copy
        // repeated in the new page.
        History = [.. History.Concat(page.Matches).DistinctBy(item => item.EntryId)];
        _historyCursor = page.NextCursor;
      }
      else
      {
        var page = await client.LedgerAsync(_ledgerCursor, token);
        if (!IsCurrent(epoch))
        {
          return;
        }
        Ledger = [.. Ledger.Concat(page.Entries)
                  .DistinctBy(item => item.Sequence)];
        _ledgerCursor = page.NextBeforeSequence;
      }
    }
    catch (OperationCanceledException) when (!IsCurrent(epoch))
    {
    }
    catch (Exception ex)
    {
      // Errors from a stale epoch are discarded instead of shown.
      if (IsCurrent(epoch))
        _error = OnlineText.Error(ex);
    }
    finally
    {
      // Only the current epoch clears `_busy`, which leaves a newer run's busy state untouched.
      if (IsCurrent(epoch))
      {
        _busy = false;
        RaiseAll();
      }
    }
  }

  private async Task SendAsync(GrowthCommand command, bool retry)
  {
    // Retries skip the `CanAct` check but still need visibility, idle state and sign-in.
    if (!retry && !CanAct)
    {
      return;
    }
    if (!_visible || _busy || !IsAuthenticated || _actor is not { } actor || _server is not { } server)
    {
      return;
    }
    if (_clock.GetUtcNow() < _retryNotBefore)
    {
      _status = L.Growth_Status_Busy;
      RaiseAll();
      return;
    }
    if (!retry)
    {
      // Fresh commands pin a policy version: an explicit one wins, otherwise the snapshot's.
      // Retries keep what they carried.
      command = command with
      {
        ExpectedPolicyVersion = command.ExpectedPolicyVersion ?? Snapshot?.Capabilities.PolicyVersion
      };
    }

    var epoch = _epoch;
    var token = _lifetime.Token;
    _busy = true;
    _error = string.Empty;
    RaiseAll();
    var applied = false;
    // The key joins the server URI and the actor id with a newline, giving one count-1 semaphore
    // per player and server.
    var gate = CommandGates.GetOrAdd(server.AbsoluteUri + "\n" + actor.ToString("N"), _ => new SemaphoreSlim(1, 1));
    var entered = false;
    try
    {
      await gate.WaitAsync(token);
      // `entered` ensures `finally` releases only a slot actually taken; releasing after a
      // cancelled wait would exceed the maximum of one.
      entered = true;
      if (!IsCurrent(epoch))
      {
        return;
      }
      var previous = await _store.ReadAsync(server, actor);
      if (!IsCurrent(epoch))
      {
        return;
      }
      // A stored command with another `RequestId` is still outstanding, so it is surfaced as
      // `_pending` and the new command is not sent. The same id means a resend of the stored
      // command.
      if (previous is not null && previous.RequestId != command.RequestId)
      {
        _pending = previous;
        _status = L.Growth_Status_CheckPrevious;
        return;
      }
      // The command is persisted before the network call, so it can be found again if the send
      // fails.
      await _store.WriteAsync(server, actor, command);
      if (!IsCurrent(epoch))
      {
        return;
      }
      _pending = command;
      ClientDiagnostics.Record("growth.command.enqueued", "Growth",
          "online_growth_and_promotions", command.RequestId.ToString("N"),
          ("Kind", command.Kind));
      using var client = CreateClient(actor, server);
      var result = await client.CommandAsync(command, token);
      if (!IsCurrent(epoch))
      {
        return;
      }
      applied = await ApplyAsync(result, command, actor, server, epoch, retry);
    }
    catch (OperationCanceledException) when (!IsCurrent(epoch))
    {
    }
    catch (Exception ex)
    {
      if (IsCurrent(epoch))
      {
        RecordGrowthError(ex);
        _error = OnlineText.Error(ex);
      }
    }
    finally
    {
      if (entered)
      {
        gate.Release();
      }
      if (IsCurrent(epoch))
      {
        _busy = false;
        RaiseAll();
        // A refresh requested meanwhile runs here only when the result was not applied.
        if (!applied && _refreshAgain)
          RequestRefresh();
      }
    }

    // This runs after the gate is released. An applied result drains pending work, and anything
    // else reloads.
    if (applied && IsCurrent(epoch))
    {
      _refreshAgain = false;
      await DrainPendingAsync();
    }
    else if (IsCurrent(epoch))
    {
      await ReloadAsync();
    }
  }

  private async Task<bool> PrepareAdAsync(CancellationToken token, long epoch)
  {
    try
    {
      // Presenters without a preparation step count as ready.
      if (AdPresenter is not IPreparedRewardedAdPresenter presenter)
      {
        return true;
      }
      _adPrepareAttempted = true;
      await presenter.PrepareAsync(token);
      // A preparation that finishes in a stale epoch reports false.
      return IsCurrent(epoch);
    }
    catch (OperationCanceledException) when (token.IsCancellationRequested)
    {
      return false;
    }
    catch (Exception ex)
    {
      if (IsCurrent(epoch))
      {
        _adPrepareAttempted = true;
        // The outcome comes from `RewardedAdLoadException` when available, otherwise `Failed`, and
        // feeds both diagnostics and the unavailable status.
        ClientDiagnostics.Record("ad.prepare.failed", "Growth", "online_growth_and_promotions", null,
              ("Outcome", (ex as RewardedAdLoadException)?.Outcome
                  ?? RewardedAdOutcome.Failed));
        MarkAdUnavailable(
              AdPreparationStatus((ex as RewardedAdLoadException)?.Outcome
                  ?? RewardedAdOutcome.Failed));
      }
      return false;
    }
  }

  private async Task LoadSocialMomentsAsync(GrowthClient client, bool more, CancellationToken token, long epoch)
  {
    // With a moment post selected, comments are paged; otherwise the moment feed is paged. Both
    // share `_socialMomentCursor`.
    if (MomentPost is { } post)
    {
      var comments = await client.MomentCommentsAsync(post, more ? _socialMomentCursor : null, token);
      if (!IsCurrent(epoch))
      {
        return;
      }
      IReadOnlyList<MomentComment> merged;
      if (!more)
      {
        merged = comments.Items;
      }
      else
      {
        merged = [
          .. MomentComments
              .Concat(comments.Items)
              .DistinctBy(item => item.CommentId)
              .Take(300)];
      }
      MomentComments = merged;
      // Comments cap at 300. For example, 290 shown plus 20 new distinct comments keeps 300, so
      // the cursor becomes null and paging stops.
      _socialMomentCursor = MomentComments.Count < 300
              ? comments.Next : null;
      return;
    }

    var moments = await client.SocialMomentsAsync(more ? _socialMomentCursor : null, token);
    if (!IsCurrent(epoch))
    {
      return;
    }
    IReadOnlyList<SocialMoment> items;
    if (!more)
    {
      items = moments.Items;
    }
    else
    {
      items = [
        .. SocialMoments
            .Concat(moments.Items)
            .DistinctBy(item => item.MomentId)
            .Take(100)];
    }
    SocialMoments = items;
    // The feed caps at 100 the same way.
    _socialMomentCursor = SocialMoments.Count < 100 ? moments.Next : null;
  }

  private async Task WaitForAdRecoveryAsync(long epoch, CancellationToken token)
  {
    try
    {
      var wait = _adRecoveryNotBefore - _clock.GetUtcNow();
      // The wait is clamped between 30 seconds and one day, so a recovery time already past still
      // waits 30 seconds.
      await Task.Delay(wait < TimeSpan.FromSeconds(30) ? TimeSpan.FromSeconds(30)
            : wait > TimeSpan.FromDays(1) ? TimeSpan.FromDays(1) : wait, _clock, token);
      // Recovery runs through `_dispatch` with the captured epoch and token.
      _dispatch(() => RecoverAd(epoch, token));
    }
    catch (OperationCanceledException) when (token.IsCancellationRequested)
    {
    }
  }
}
