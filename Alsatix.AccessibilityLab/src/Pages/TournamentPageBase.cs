/*
 * Each appearance of the page gets a fresh cancellation token, and the page records the signed-in
 * player and server at that moment. It then builds a tournament client whose access-token callback
 * answers only while that same visit is still current. OnAppearing runs one refresh through
 * RunAsync, which calls the subclass's LoadAsync, and then starts a background poll that refreshes
 * every PollEvery until the visit ends or the player or server changes. OnDisappearing cancels the
 * visit and disposes the client. Static helpers format start times, countdowns and the first-place
 * prize, and build card views.
 */
using Alsatix.AccessibilityLab.Controls;
using Alsatix.AccessibilityLab.Services;
using Alsatix.Client;
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.Presentation.Services;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Layouts;

using Label = Microsoft.Maui.Controls.Label;

namespace Alsatix.AccessibilityLab.Pages;

/// <summary>
/// Shared shell for the tournament area: a client sandwiched between refreshes.
/// Failures of the current visit, other than cancellation, surface on the status label.
/// </summary>
internal abstract class TournamentPageBase : ClubPage
{
    protected TournamentClient? Client;
    protected Guid? Actor;
    protected CancellationToken Visit;

    private CancellationTokenSource? _life;
    private Uri? _server;
    private bool _busy;
    protected readonly Label Status = GameStyle.Label(string.Empty, 15, GameStyle.OnFelt);

    protected TournamentPageBase(string title) : base(title) { }

    protected abstract Task LoadAsync();
    protected virtual TimeSpan PollEvery => TimeSpan.FromSeconds(15);

    /// <summary>
    /// False once the visit is cancelled or once the signed-in player or server differs from what
    /// OnAppearing recorded, so work begun under another identity stops touching this page.
    /// </summary>
    protected bool Current => !Visit.IsCancellationRequested
        && Actor == OnlineServices.Current.Player?.PlayerId
        && _server == OnlineServices.Current.Server;

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        _life = new CancellationTokenSource();
        Visit = _life.Token;
        Actor = OnlineServices.Current.Player?.PlayerId;
        _server = OnlineServices.Current.Server;
        // Reset here because a RunAsync still awaiting from an earlier visit leaves it set, and
        // that call's finally clears it only when its token matches the current Visit.
        _busy = false;
        if (Actor is not Guid || OnlineServices.Current.Server is not Uri server)
        {
            Status.Text = L.Tournaments_SignIn;
            return;
        }
        // The callback compares this captured token with Visit both before and after awaiting the
        // access token, so it returns null if the page disappeared and reappeared in between.
        var visit = Visit;
        Client = new TournamentClient(server, async () =>
        {
            if (!Current || visit != Visit) return null;
            var token = await OnlineServices.Current.AccessTokenAsync();
            return Current && visit == Visit ? token : null;
        });
        await RefreshAsync();
        // Polling starts only if the first refresh finished under the same visit, and it is not
        // awaited, so OnAppearing returns while the loop keeps running.
        if (Current && visit == Visit) _ = PollAsync(visit);
    }

    protected override void OnDisappearing()
    {
        // Cancelling first ends the poll's pending delay and marks the visit stale before the
        // client is disposed and cleared.
        _life?.Cancel();
        Client?.Dispose();
        Client = null;
        _life?.Dispose();
        base.OnDisappearing();
    }

    private async Task PollAsync(CancellationToken ct)
    {
        try
        {
            while (!ct.IsCancellationRequested)
            {
                await Task.Delay(PollEvery, ct);
                // Ends the loop when the player or server has changed, even though the token
                // itself is still live.
                if (!Current) break;
                await RefreshAsync();
            }
        }
        catch (OperationCanceledException) { }
    }

    protected internal Task RefreshAsync() => RunAsync(LoadAsync);

    protected async Task RunAsync(Func<Task> action)
    {
        // A poll tick or action that arrives while another load is running is dropped, not queued.
        if (_busy || Client is null || !Current) return;
        _busy = true;
        var ct = Visit;
        try
        {
            await action();
            if (Current && ct == Visit) Status.Text = string.Empty;
        }
        catch (OperationCanceledException) { }
        catch (Exception exception)
        {
            // An InvalidOperationException shows its own message; any other exception shows the
            // generic connection-failure text.
            if (Current && ct == Visit)
                Status.Text = exception is InvalidOperationException ? exception.Message : L.Tournaments_ConnectionFailed;
        }
        finally { if (ct == Visit) _busy = false; }
    }

    internal static string FormatStart(DateTimeOffset startsAt, DateTimeOffset now)
    {
        var wait = startsAt - now;
        // A start time already in the past counts as zero. For example, 3h05m ahead shows 03:05:00
        // in the starts-in text, while 30 hours ahead shows the local start time in short "g"
        // format.
        if (wait < TimeSpan.Zero) wait = TimeSpan.Zero;
        return wait.TotalHours < 24
            ? L.TournamentHub_StartsIn(wait.ToString(@"hh\:mm\:ss", UiText.Culture))
            : L.TournamentHub_StartsAt(startsAt.ToLocalTime().ToString("g", UiText.Culture));
    }

    internal static string FormatCountdown(TimeSpan wait)
    {
        var shown = wait < TimeSpan.Zero ? TimeSpan.Zero : wait;
        // The pattern is picked from the unclamped wait: 90 minutes gives 01:30:00, 90 seconds
        // gives 01:30, and a negative wait gives 00:00.
        return shown.ToString(wait.TotalHours >= 1 ? @"hh\:mm\:ss" : @"mm\:ss", UiText.Culture);
    }

    internal static string FormatTopPrize(TournamentDefinition definition)
    {
        // Only place 1 is shown, and an empty string is returned if no such prize exists. Item and
        // title parts are appended only when set, and a missing item name falls back to the
        // generic cosmetic label.
        var prize = definition.Prizes.FirstOrDefault(item => item.Place == 1);
        return prize is null ? string.Empty
            : L.Tournaments_Prize(1, prize.Gold, prize.Diamonds)
            + (prize.ItemId is null ? string.Empty : L.Tournaments_PrizeItems(prize.Quantity, prize.ItemName ?? L.Tournaments_CosmeticItem))
            + (prize.Title is null ? string.Empty : L.Tournaments_PrizeTitle(prize.Title, prize.TitleDays));
    }

    internal static Border Card(View icon, View body)
    {
        // The fixed 64-wide first column matches the width that GameIcon requests.
        var grid = new Grid
        {
            ColumnSpacing = 12,
            ColumnDefinitions = { new ColumnDefinition(64), new ColumnDefinition(GridLength.Star) }
        };
        grid.Add(icon);
        grid.Add(body, 1, 0);
        return new Border
        {
            Content = grid,
            Padding = new Thickness(14, 12),
            StrokeThickness = 0,
            StrokeShape = new RoundRectangle { CornerRadius = 20 },
            Background = GameStyle.Gradient(Palette.FeltHighlight, Palette.FeltDeep),
            Shadow = GameStyle.Lift(new SolidColorBrush(Color.FromArgb(Palette.CardShadow)), 0.22f, 4, new Point(0, 3))
        };
    }

    internal static Image GameIcon(string rules)
    {
        var image = new Image
        {
            Source = GameStyle.GameArt(GameDisplayName.KeyForRules(rules)), WidthRequest = 64, HeightRequest = 56,
            Aspect = Aspect.AspectFit, VerticalOptions = LayoutOptions.Center
        };
        // Screen readers skip the art and read only the card's text.
        AutomationProperties.SetIsInAccessibleTree(image, false);
        return image;
    }

    internal static Label CardLabel(string text, double size, bool ink = false)
    {
        var label = new Label
        {
            Text = text, FontSize = size,
            TextColor = ink ? GameStyle.Ink : Color.FromArgb(Palette.InkMuted),
            LineBreakMode = LineBreakMode.WordWrap
        };
        // Only ink labels get the heavy font; muted labels keep the default.
        if (ink) label.FontFamily = GameStyle.Fonts.Heavy;
        return label;
    }
}
