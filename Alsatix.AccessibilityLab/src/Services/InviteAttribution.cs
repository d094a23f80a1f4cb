/*
 * Holds one pending referral invite code in device Preferences and submits it once the online
 * services report an initialized, unexpired login with a player and server. Record stores the
 * first valid code with its arrival time, Install retries on service changes and window resume,
 * and every path leads to TryAcceptAsync, which drops codes older than the new-account window and
 * blocks overlapping sends with a static flag.
 */
using System.Globalization;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;
using Alsatix.Client;
using Alsatix.Contracts;

namespace Alsatix.AccessibilityLab.Services;

internal static class InviteAttribution
{
    /// <summary>
    /// The code is kept as an invariant-culture string and its arrival as Unix seconds; Clear
    /// removes both together.
    /// </summary>
    private const string CodeKey = "invite.pending.code";
    private const string SinceKey = "invite.pending.since";

    /// <summary>
    /// Stays set for the whole submission, so triggers that arrive meanwhile return at once instead
    /// of sending the same code twice.
    /// </summary>
    private static bool _sending;

    /// <summary>记入管家。须已载 Changed，由其在账好时复查驱动（即 Initialized 与换号一并覆）。</summary>
    internal static void Install(Window window)
    {
        OnlineServices.Current.Changed += () => MainThread.BeginInvokeOnMainThread(() => _ = TryAcceptAsync());
        window.Resumed += (_, _) => _ = TryAcceptAsync();
        _ = TryAcceptAsync();
    }

    /// <summary>在不管家者接住口令：记 Preferences。口令格式须真守，否则弃（防伪刻）。</summary>
    internal static void Record(string raw)
    {
        if (!InviteRules.TryParseCode(raw, out var code)) return;
        if (Preferences.Default.ContainsKey(CodeKey, null)) return; // 已有一张挂着：首张为王，免浪
        Preferences.Default.Set(CodeKey, code.ToString(CultureInfo.InvariantCulture), null);
        Preferences.Default.Set(SinceKey, DateTimeOffset.UtcNow.ToUnixTimeSeconds(), null);
        // 诊断只作「曾否」，口令**不**抄入其面
        DeviceDiagnostics.Record(HandoffVerification.InviteRecord, HandoffVerification.InviteRecordCode, null);
        MainThread.BeginInvokeOnMainThread(() => _ = TryAcceptAsync());
    }

    internal static void Clear()
    {
        Preferences.Default.Remove(CodeKey, null);
        Preferences.Default.Remove(SinceKey, null);
    }

    private static async Task TryAcceptAsync()
    {
        if (_sending) return;
        var raw = Preferences.Default.Get<string>(CodeKey, null, null);
        if (string.IsNullOrEmpty(raw)) return;

        // A missing timestamp reads as 0, the Unix epoch, so its age always exceeds the window and
        // the code is cleared.
        var since = DateTimeOffset.FromUnixTimeSeconds(Preferences.Default.Get<long>(SinceKey, 0L, null));
        if (DateTimeOffset.UtcNow - since > InviteRules.NewAccountWindow) { Clear(); return; }

        var online = OnlineServices.Current;
        if (!online.Initialized || online.LoginExpired) return;
        if (online.Player?.PlayerId is not { } actor || online.Server is not { } server) return;

        _sending = true;
        try
        {
            using var request = new CancellationTokenSource(TimeSpan.FromSeconds(10));
            // The token callback yields null once the player, server or login state changes, so a
            // token for a different account is never attached.
            using var growth = new GrowthClient(server, async () =>
                actor == online.Player?.PlayerId && server == online.Server && !online.LoginExpired
                    ? await online.AccessTokenAsync(request.Token)
                    : null);
            var result = await growth.AcceptInviteAsync(raw, request.Token);
            if (!result.IsAccepted) Clear();
            DeviceDiagnostics.Record(HandoffVerification.InviteRecord, HandoffVerification.InviteResult,
                null, (HandoffVerification.InviteResultCode, result.Code));
        }
        catch (Exception ex)
        {
            // Failures, including the 10-second timeout, skip Clear and leave the code pending for
            // the next trigger.
            AppFaultLog.Record("invite.accept", ex);
        }
        finally { _sending = false; }
    }
}
