using Microsoft.Maui.Accessibility;
using Alsatix.AccessibilityLab.Controls;
using Alsatix.AccessibilityLab.Services;
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.Presentation;
using Alsatix.Presentation.Services;
using Alsatix.Presentation.ViewModels;

namespace Alsatix.AccessibilityLab.Pages;

public sealed partial class CouncilRoomPage
{
    private void Announce(string text)
    {
        if (_visible)
            _announcements.Enqueue(text);
    }

    private void AnnounceUrgent(string text)
    {
        if (_visible)
            _announcements.Enqueue(text, true);
    }

    private static void SpeakAnnouncement(string text) => SemanticScreenReader.Default.Announce(text);

    private static async Task SafeSafetyAction(Func<Task> action)
    {
        try
        {
            await action();
        }
        catch (Exception error)
        {
            AppFaultLog.Record(nameof(SafeSafetyAction), error);
        }
    }

    private void OnActivityStripTick(object? sender, EventArgs e) => UpdateActivities();

    private readonly object _refreshLock = new();
    private bool _refreshRequested;
    private Task? _refreshTask;

    private void OnSessionWindowDestroying(object? sender, EventArgs e) => _ = StopSessionAsync();

    private TimeSpan? NextProgressTime()
        => _model.Snapshot?.Progress is { } progress && progress.DayEndsAt > DateTimeOffset.UtcNow
            ? progress.DayEndsAt - DateTimeOffset.UtcNow
            : null;

    private TimeSpan? NextRocketTime()
    {
        if (_model.Snapshot?.Rocket is not { } rocket)
            return null;
        var next = rocket.Chests.Select(chest => chest.ExpiresAt).Append(rocket.ResetsAt)
            .Where(time => time > DateTimeOffset.UtcNow).DefaultIfEmpty().Min();
        return next == default ? null : next - DateTimeOffset.UtcNow;
    }

    private void Dock(CouncilSnapshot? snapshot) => _dock.IsEnabled = snapshot is not null && _model.Authenticated;

    private bool IsLogged(CouncilSnapshot snapshot, CouncilMessage message)
        => message.Kind == CouncilMessageKinds.Chat && !SafetyMuted(message.PlayerId);

    private WindowsKeyboardRegions.LoggedMessage ToLoggedMessage(CouncilSnapshot snapshot, CouncilMessage message)
        => new(message.Name + " " + RenderedText(message),
            () => _messageViews.GetValueOrDefault(message.Sequence) ?? _chat);

    private static string ActivitiesAutomation() => "council-activities";
    private static string AudioSettingsAutomation() => "council-audio-settings";
    private static string BannedAutomation() => "council-banned";
    private static string BrowseBannedAutomation() => "council-browse-banned";
    private static string BrowsePeopleAutomation() => "council-browse-people";
    private static string ClearCountAutomation() => "council-clear-count";
    private static string CloseSheetAutomation() => "council-close-sheet";
    private static string ClubTasksAutomation() => "council-club-tasks";
    private static string CopyIdAutomation() => "council-copy-id";
    private static string GamesAutomation() => "council-games";
    private static string GiftBagAutomation() => "council-gift-bag";
    private static string MemberAutomationPrefix() => "council-member-";
    private static string MembershipsAutomation() => "council-memberships";
    private static string MusicAutomation() => "council-music";
    private static string PauseAutomation() => "council-pause";
    private static string PictureAutomation() => "council-picture";
    private static string ReactionAutomationPrefix() => "council-reaction-";
    private static string RequestMicAutomation() => "council-request-mic";
    private static string RocketChestAutomation() => "council-rocket-chest";
    private static string SettingsAutomation() => "council-settings";
    private static string StoreAutomation() => "council-store";
    private static string UpgradesAutomation() => "council-upgrades";
    private static string ReactionImagePrefix() => "reaction-";
    private static string ReactionImageSuffix() => ".png";
    private static string CloseIcon() => "close.png";

    private async Task ShowError(string? code, string fallback)
    {
        var text = CouncilViewModel.ResultText(code);
        await DisplayAlertAsync(L.LoungeDisplay_Title, string.IsNullOrEmpty(text) ? fallback : text, L.Common_Ok);
    }

    private string GiftAsset(string? item)
        => (_model.Snapshot?.Gifts.FirstOrDefault(gift => gift.Id == item)?.Asset ?? item) + ".png";

    private string ItemName(string? item)
        => _model.Snapshot?.Gifts.FirstOrDefault(gift => gift.Id == item) is { } gift
            ? GrowthCatalogText.Gift(gift)
            : item ?? string.Empty;

    private Task ShowMessageActionsAsync(CouncilMessage message)
    {
        if (_model.Snapshot is not { } snapshot)
            return Task.CompletedTask;
        var stack = new VerticalStackLayout { Spacing = 10 };
        stack.Add(GameStyle.Label(RenderedText(message), 16));
        MenuSection(stack, PersonActionPlan.CouncilMessage(snapshot, message, _voice?.Joined ?? false, SafetyMuted(message.PlayerId)),
            item => RunMessageActionAsync(message, item, null));
        Sheet(message.Name, stack);
        return Task.CompletedTask;
    }

    private Task SelectSpeechAsync(CouncilSpeech choice)
    {
        Preferences.Default.Set(ada.ctq.Gi(), (int)choice);
        _model.Speech = choice;
        SemanticScreenReader.Default.Announce(SpeechLabel(choice));
        return Task.CompletedTask;
    }

    private void OnVoiceChanged() => Dispatcher.Dispatch(() =>
    {
        RenderVoice();
        UpdateCarry();
    });

    private static bool RequiresConfirmation(string action, string phase)
        => phase == Wire.Playing || action is CouncilActivityActions.Stop or CouncilActivityActions.Cancel;

    private void CopyMessageText(CouncilMessage message)
    {
        _ = Clipboard.Default.SetTextAsync(message.Text);
        SemanticScreenReader.Default.Announce(L.Chat_Copied);
    }

    private void OnShareEnded() => MainThread.BeginInvokeOnMainThread(() => _ = StopShareAsync(true));

    private async Task<bool> RestoreVoicePresenceAsync(CancellationToken token)
    {
        if (_leaving || _sessionStopped || _model.SessionEnded)
            return false;
        await _model.RefreshAsync().WaitAsync(token);
        return !_leaving && !_sessionStopped && _model.Present && _model.Snapshot?.VoiceAvailable == true;
    }

    private bool Organizes(CouncilTicTacToe game)
        => game.Organizer.PlayerId == _model.Snapshot?.ViewerId || ActivityManager;

    private sealed partial class AccessTokenScope
    {
        public OnlineServices services;
        public Func<bool> A;
    }

    private sealed partial class GiftPurchase
    {
        public CouncilRoomPage page;
        public CouncilGift gift;
        public Picker quantity;
        public Guid viewer;
    }

    private sealed partial class BombSheet
    {
        public CouncilRoomPage pg;
        public Label status, timer, hint, resultText, registration, seatHint;
        public Image artwork;
        public string? art, scene, layoutKey;
        public Grid targets;
        public Border result;
        public Button[] buttons;
        public Button join, leave, begin, start, stop;
        public bool autoJoin;
        public int generation;
    }

    private sealed partial class AudioSettingsScope
    {
        public CouncilRoomPage page;
        public Label diagnostics;
    }

    private const string BombArtAnimation = "bomb-art";
    private const string SearchAutomationId = "council-people-search";
    private const string MoreAutomationId = "council-people-more";
    private const string EndAutomationId = "council-people-end";

    private string Clock()
    {
        if (_model.Snapshot?.Activities?.Clock is not { } clock)
            return "00:00";
        var elapsed = ClockElapsed(clock) / 1000d;
        var seconds = clock.Mode == CouncilClockModes.Timer ? Math.Max(0, (int)Math.Ceiling(clock.DurationSeconds - elapsed)) : (int)elapsed;
        return string.Create(UiText.Culture, $"{seconds / 60:00}:{seconds % 60:00}");
    }

    private int SingingPosition(CouncilSinging? singing)
        => singing is null ? 0 : Array.FindIndex(singing.Queue, person => person.PlayerId == _model.Snapshot?.ViewerId) + 1;

    private async void RestartShareAudio()
    {
        try
        {
            if (_voice is not null && await _voice.StartShareAsync())
                _shareRetried = false;
        }
        finally
        {
            _shareStarting = false;
        }
    }
}
