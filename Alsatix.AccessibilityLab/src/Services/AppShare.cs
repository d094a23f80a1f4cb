/*
 * Shares either a player invitation or a general download message through the system share sheet.
 * ShareAsync asks FetchInviteAsync for the signed-in player's invite and passes it to
 * ShareInviteAsync; otherwise it falls back to the download text. Both paths end in
 * ShareTextAsync.
 */
namespace Alsatix.AccessibilityLab.Services;

/// <summary>
/// App sharing: one sentence with download addresses, handed to the system share sheet.
/// </summary>
internal static class AppShare
{
    public static Task ShareInviteAsync(long code, string link)
    {
        return ShareTextAsync(Alsatix.Localization.L.Invite_ShareMessage(Alsatix.Contracts.PublicPlayerNumber.Format(code), link));
    }

    /// <summary>
    /// The signed-in player's invitation: the number and the link, read with a
    /// short time limit; null when offline, signed out or on failure.
    /// </summary>
    private static async Task<Alsatix.Contracts.InviteSummary?> FetchInviteAsync()
    {
        var online = OnlineServices.Current;
        // Without an initialized, unexpired session, no request is attempted.
        if (!online.Initialized || online.LoginExpired)
        {
            return null;
        }

        var playerId = online.Player?.PlayerId;
        if (playerId is not Guid actor || online.Server is not Uri server)
        {
            return null;
        }

        try
        {
            // One four-second limit covers both the token fetch and the invites request; if either
            // throws, the catch below logs it and returns null.
            using var limit = new System.Threading.CancellationTokenSource(TimeSpan.FromSeconds(4));
            // The token callback hands out a token only while the same player and server are still
            // current, so a request never carries another account's token.
            using var client = new Alsatix.Client.GrowthClient(server, async () =>
                online.Player?.PlayerId == actor && online.Server == server
                    ? await online.AccessTokenAsync(limit.Token)
                    : null);
            var invite = await client.InvitesAsync(limit.Token);
            // Checks the player again after the await; a code of zero or less counts as no invite.
            return invite.Code > 0 && online.Player?.PlayerId == actor ? invite : null;
        }
        catch (Exception error)
        {
            AppFaultLog.Report(afa.dav.pz(), error);
            return null;
        }
    }

    /// <summary>Shares the player's invitation, or the general download message when none is available.</summary>
    public static async Task ShareAsync()
    {
        var invite = await FetchInviteAsync();
        if (invite is not null)
        {
            await ShareInviteAsync(invite.Code, invite.Link);
            return;
        }

        await ShareTextAsync(Alsatix.Localization.L.About_ShareMessage(Alsatix.Client.ClientBuild.DownloadUrl));
    }

    private static async Task ShareTextAsync(string text)
    {
        try
        {
            // Share failures are logged and swallowed, so callers never see an exception from
            // sharing.
            await Microsoft.Maui.ApplicationModel.DataTransfer.Share.Default.RequestAsync(new Microsoft.Maui.ApplicationModel.DataTransfer.ShareTextRequest
            {
                Title = Alsatix.Localization.L.About_Share,
                Text = text,
            });
        }
        catch (Exception error)
        {
            AppFaultLog.Report(afa.dav.QA(), error);
        }
    }
}
