using Alsatix.AccessibilityLab.Controls;
using Alsatix.AccessibilityLab.Services;
using Alsatix.Chess;
using Alsatix.Contracts;
using Alsatix.Farkle;
using Alsatix.Localization;
using Alsatix.Presentation.Services;
using Alsatix.Presentation.ViewModels;

namespace Alsatix.AccessibilityLab.Pages;
public sealed partial class CouncilRoomPage : ContentPage
{
    bool IsShown()
    {
        return _visible;
    }
    void ShowStatus(string text)
    {
        _status.Text = text;
        _status.IsVisible = true;
        SemanticScreenReader.Default.Announce(text);
    }
    void OnRefreshRequested(object? sender, EventArgs e)
    {
        Refresh();
    }
    void ShowStatusLater(string text)
    {
        MainThread.BeginInvokeOnMainThread(() => ShowStatus(text));
    }
    Task ReturnToCouncilAsync()
    {
        return LabShell.ReturnToCouncilAsync(this);
    }
    void RenderLater()
    {
        MainThread.BeginInvokeOnMainThread(Render);
    }
    Task MuteAsync()
    {
        return _voice?.SetMicrophoneAsync(false) ?? Task.CompletedTask;
    }
    void OnArrangeRequested()
    {
        SizeActivitySheet();
    }
    void OnStyleChanged(object? sender, EventArgs e)
    {
        Render();
    }
    void OnChatScrolled(object? sender, ScrolledEventArgs e)
    {
        _nearBottom = _chat.ContentSize.Height - _chat.ScrollY - _chat.Height < 90;
        if (_nearBottom)
        {
            _latest.IsVisible = false;
        }
    }
    void OnChatSizeChanged(object? sender, EventArgs e)
    {
        _chatAnchor.MinimumHeightRequest = Math.Max(0, _chat.Height);
        if (_visible && _nearBottom)
        {
            ScrollToLatest();
        }
    }
    void OnChatContentSizeChanged(object? sender, EventArgs e)
    {
        if (_visible && _nearBottom)
        {
            ScrollToLatest();
        }
    }
    void OnComposeFocused(object? sender, FocusEventArgs e)
    {
        ResizeKeyboard();
    }
    void OnComposeUnfocused(object? sender, FocusEventArgs e)
    {
        ResizeKeyboard();
    }
    void OnComposeTextChanged(object? sender, TextChangedEventArgs e)
    {
        int length = e.NewTextValue?.Length ?? 0;
        _composeCount.IsVisible = length >= 800;
        _composeCount.Text = string.Create(UiText.Culture, $"{length}/{CouncilCatalog.MessageLength}");
    }
    void OnComposeHandlerChanged(object? sender, EventArgs e)
    {
#if WINDOWS
        if (_compose.Handler?.PlatformView is not Microsoft.UI.Xaml.Controls.TextBox box)
        {
            return;
        }
        box.PreviewKeyDown += OnComposeKeyDown;
#endif
    }
    void OnSoundRequested(GameSound sound)
    {
        if (sound == GameSound.ChatMessage && _voice?.ListeningMuted == true)
        {
            return;
        }
        if (_visible && _rewardForeground)
        {
            SocialSoundSession.Play(sound, () => _visible && _rewardForeground);
        }
    }
    void PlayChatSoundLater()
    {
        MainThread.BeginInvokeOnMainThread(PlayChatSound);
    }
    void PlayChatSound()
    {
        if (_visible && _rewardForeground)
        {
            _chatSound.Play();
        }
    }
    void OnCommand(CouncilCommand command)
    {
        MainThread.BeginInvokeOnMainThread(() => HandleGiftEcho(command));
    }
    void OnNotice(string text)
    {
        MainThread.BeginInvokeOnMainThread(() => ShowStatus(text));
    }
    void OnWarning(string text)
    {
        MainThread.BeginInvokeOnMainThread(() => ShowStatus(text));
    }
    void OnClosed(string text)
    {
        MainThread.BeginInvokeOnMainThread(() => { ShowStatus(text); _ = LeaveNowAsync(); });
    }
    void OnSeatInvite(CouncilSeatInvite invite, bool ended)
    {
        MainThread.BeginInvokeOnMainThread(() => Invite(invite, ended));
    }
    bool IsViewer(CouncilMember member)
    {
        return member.PlayerId == _model.Snapshot!.ViewerId;
    }
}
