/*
 * Builds and runs a bot chat panel where the viewing player can type to a bot opponent or hold a
 * button to speak to it, and where the bot's spoken comments on moves are played or announced.
 * Nothing is built in the constructor; OnLoaded creates the client, audio, view model and controls
 * and subscribes to table, service and window events, and OnUnloaded undoes that wiring. IsLive
 * gates token supply, turns and comment playback, and is checked again after awaits because the
 * session can change meanwhile. PrepareAsync handles consent and microphone permission before a
 * turn, and _comment allows one move comment in flight at a time.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Alsatix.AccessibilityLab.Services;
using Alsatix.Client;
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.Presentation.ViewModels;

namespace Alsatix.AccessibilityLab.Controls;

/// <summary>
/// Optional Bot Voice interface shown beside the existing game controls.
/// </summary>
public sealed class BotVoicePanel : ContentView
{
    private readonly TableCommunicationViewModel _table;
    /// <summary>
    /// Viewer id and server are captured once; IsLive fails if the signed-in player or server later
    /// differs from these.
    /// </summary>
    private readonly Guid _actor;
    private readonly Uri _server;
    private BotVoiceClient? _api;
    private BotVoiceViewModel? _model;
    private Window? _window;
    /// <summary>
    /// Set by OnLoaded and cleared by OnUnloaded, so a repeated Loaded without Unloaded does not
    /// subscribe twice.
    /// </summary>
    private bool _loaded;
    /// <summary>
    /// True while the consent alert or the microphone request is open; PrepareAsync refuses new
    /// turns during that time.
    /// </summary>
    private bool _askingConsent;
    private HoldToTalkGesture? _holdGesture;
    /// <summary>
    /// Non-null while a move comment is being fetched or played; OnMoveComment drops new comments
    /// until it is cleared.
    /// </summary>
    private CancellationTokenSource? _comment;
    private BotVoiceAudio? _commentAudio;

    public BotVoicePanel(TableCommunicationViewModel table)
    {
        _table = table;
        _actor = table.Binding.ViewerId;
        _server = OnlineServices.Current.Server ?? ServiceEndpoint.Current;
        Loaded += OnLoaded;
        Unloaded += OnUnloaded;
        // Stays hidden until OnLoaded binds visibility to the view model's Available.
        IsVisible = false;
    }

    /// <summary>
    /// Live means loaded, table available, same player and server as at construction, login not
    /// expired, the viewer still an active human participant, and at least one active bot at the
    /// table.
    /// </summary>
    private bool IsLive() => _loaded && _table.IsAvailable &&
        OnlineServices.Current.Player?.PlayerId == _actor && OnlineServices.Current.Server == _server &&
        !OnlineServices.Current.LoginExpired &&
        _table.Binding.Players.Any(IsViewer) &&
        _table.Binding.Players.Any(IsBot);

    private bool IsViewer(TableParticipantView p) => p.PlayerId == _actor && !p.IsBot && !p.HasWithdrawn && !p.Eliminated;

    private static bool IsBot(TableParticipantView p) => p.IsBot && !p.HasWithdrawn && !p.Eliminated;

    private async void OnLoaded(object? sender, EventArgs e)
    {
        if (_loaded) return;
        _loaded = true;
        _table.MoveCommentReceived += OnMoveComment;
        // The token callback checks liveness before and after awaiting the token, so a session
        // that ends during the fetch yields null instead of a token.
        _api = new BotVoiceClient(_server, async () =>
        {
            if (!IsLive()) return null;
            string token = await OnlineServices.Current.AccessTokenAsync();
            return IsLive() ? token : null;
        }, null);
        var audio = new BotVoiceAudio(_table.Voice.SuppressOutputAsync, 12);
        // Preferences are passed as lambdas, so the view model reads the current speak and consent
        // settings on each call.
        BotVoiceViewModel model = _model = new BotVoiceViewModel(_api, audio, _table.Binding.MatchId, IsLive,
            () => BotVoicePreferences.Speak, () => BotVoicePreferences.Consented(_actor));
        BindingContext = model;
        SetBinding(IsVisibleProperty, new Binding(nameof(BotVoiceViewModel.Available)));
        var content = new VerticalStackLayout { Spacing = 8, Behaviors = { new LanguageDirectionBehavior() } };
        content.Add(GameStyle.SectionTitle(L.Bot_Chat_Title, 22));
        Entry input = new Entry
        {
            Placeholder = L.Bot_Chat_Placeholder,
            MaxLength = 400,
            ReturnType = ReturnType.Send,
            MinimumHeightRequest = 52,
            AutomationId = AutomationIds.SocialChatInput
        };
        SemanticProperties.SetDescription(input, L.Bot_Chat_Description);
        input.SetBinding(Entry.TextProperty, nameof(BotVoiceViewModel.Draft), BindingMode.TwoWay);
        input.SetBinding(IsEnabledProperty, nameof(BotVoiceViewModel.CanEdit));
        // Pressing return sends only when the model is idle and the draft passes the chat text
        // rule.
        input.Completed += async (_, _) => { if (!model.Busy && TableChatRules.ValidText(model.Draft)) await SpeakAsync(model); };
        content.Add(input);
        var send = GameStyle.Button(L.Bot_Chat_Speak, nameof(BotVoiceViewModel.ActAsync), () => { }, false, false, false);
        LiveLanguage.SetLocalizedBinding(send, Button.TextProperty, nameof(L.Bot_Chat_Speak));
        send.SetBinding(IsEnabledProperty, nameof(BotVoiceViewModel.CanAct));
        SemanticProperties.SetHint(send, OperatingSystem.IsWindows()
            ? L.WindowsRelease_RecordHint : L.Bot_Chat_Gesture);
        send.Clicked += async (_, _) => await SpeakAsync(model);
        content.Add(send);
        // Holding starts only when the draft is empty, so typed text goes through the tap path
        // instead. After PrepareAsync, whose dialogs can take a while, the start callback checks
        // again that the button is still held, the panel is live and the model is unchanged.
        _holdGesture = new HoldToTalkGesture(
            send,
            () => IsLive() && !model.Busy && audio.CanRecord && string.IsNullOrWhiteSpace(model.Draft),
            async stillHeld => { if (await PrepareAsync(model, true) && stillHeld() && IsLive() && model == _model) await model.RecordAsync(); },
            model.ReleaseRecording,
            model.Cancel);
        var status = GameStyle.Label(nameof(BotVoiceViewModel.Status), 14, GameStyle.Muted, false);
        LiveLanguage.SetLocalizedBinding(status, Label.TextProperty, nameof(L.Bot_Chat_Hint));
        // The hint is shown only while it has something to say.
        status.SetBinding(IsVisibleProperty, nameof(BotVoiceViewModel.HasStatus));
        content.Add(status);
        VerticalStackLayout messages = new VerticalStackLayout { Spacing = 6 };
        BindableLayout.SetItemsSource(messages, model.Messages);
        BindableLayout.SetItemTemplate(messages, new DataTemplate(() =>
        {
            Label label = GameStyle.Label(nameof(BotVoiceViewModel.Status), 16, null, false);
            LiveLanguage.SetLocalizedBinding(label, Label.TextProperty, Binding.SelfPath);
            return label;
        }));
        content.Add(new ScrollView { Content = messages, MaximumHeightRequest = 180 });
        model.TextReplyReady += Announce;
        Content = GameStyle.Surface(content, null, 14);
        _table.PropertyChanged += OnTableChanged;
        OnlineServices.Current.Changed += OnServicesChanged;
        // The window is captured here and unsubscribed from in OnUnloaded; if it is null, leaving
        // the window does not cancel anything.
        _window = Window;
        if (_window is not null) { _window.Deactivated += OnWindowLeft; _window.Stopped += OnWindowLeft; }
        await model.ActivateAsync();
    }

    private void Announce(string text)
    {
        GameInteractionSession.Current?.AnnounceSocial(text);
    }

    /// <summary>
    /// On a tap, an active recording is released. Otherwise a blank draft makes this a voice turn,
    /// and any exception shows the record-failed hint.
    /// </summary>
    private async Task SpeakAsync(BotVoiceViewModel model)
    {
        // Releasing the button while recording ends the recording.
        if (model.Recording)
        {
            model.ReleaseRecording();
            return;
        }
        if (model.Busy) return;
        try
        {
            if (await PrepareAsync(model, string.IsNullOrWhiteSpace(model.Draft)))
                await model.ActAsync();
        }
        catch
        {
            model.SetHint(L.Bot_Chat_RecordFailed);
        }
    }

    /// <summary>
    /// Returns true only when the turn may go ahead right away. For example, on a first hold the
    /// consent alert is accepted and the microphone granted, so prompted is true and this returns
    /// false with the Ready hint; the next hold records. A text turn after fresh consent returns
    /// true and sends.
    /// </summary>
    private async Task<bool> PrepareAsync(BotVoiceViewModel model, bool voice)
    {
        // Stop any playing explanation before a new turn starts.
        _comment?.Cancel();
        _commentAudio?.Stop();
        if (_askingConsent || !IsLive() || model != _model) return false;
        bool prompted = false;
        if (!BotVoicePreferences.Consented(_actor))
        {
            // The alert needs a hosting Page, found by walking up the parents; with none, the turn
            // is refused.
            Element? parent = Parent;
            while (parent is not null && parent is not Page)
            {
                parent = parent.Parent;
            }
            if (parent is not Page page) return false;
            _askingConsent = true;
            bool allowed;
            try
            {
                allowed = await page.DisplayAlertAsync(L.Bot_Chat_ConsentTitle, L.Bot_Chat_Consent, L.Bot_Chat_Allow, L.Bot_Chat_NotNow);
            }
            finally
            {
                _askingConsent = false;
            }
            // The dialog may stay open for a long time, so consent is stored only if the panel is
            // still live with the same model.
            if (!allowed || !IsLive() || model != _model) return false;
            BotVoicePreferences.SetConsent(_actor, true);
            model.ContextChanged();
            prompted = true;
        }
        bool askMicrophone = voice;
        if (askMicrophone)
            askMicrophone = await MicrophoneAccess.GetStatusAsync() != PermissionStatus.Granted;
        if (askMicrophone)
        {
            _askingConsent = true;
            try
            {
                if (await MicrophoneAccess.CheckOrRequestAsync() != PermissionStatus.Granted)
                {
                    model.SetHint(L.Bot_Chat_Permission);
                    return false;
                }
            }
            finally
            {
                _askingConsent = false;
            }
            prompted = true;
        }
        if (!IsLive() || model != _model) return false;
        // With bools, & gives the same result as &&.
        if (voice & prompted)
        {
            string ready = L.Bot_Chat_Ready;
            model.SetHint(ready);
            Announce(ready);
            return false;
        }
        return true;
    }

    /// <summary>
    /// Any table property change refreshes the model's context and reactivates it.
    /// </summary>
    private async void OnTableChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (!_loaded || _model is null) return;
        _model.ContextChanged();
        await _model.ActivateAsync();
    }

    /// <summary>
    /// The panel may outlive its table connection or the signed player session; fail closed.
    /// </summary>
    private void CheckLive()
    {
        if (!IsLive()) Cancel();
    }

    /// <summary>
    /// Changed is marshalled to the main thread before checking liveness and cancelling.
    /// </summary>
    private void OnServicesChanged() => MainThread.BeginInvokeOnMainThread(CheckLive);

    private void OnWindowLeft(object? sender, EventArgs e) => Cancel();

    /// <summary>
    /// Stops both the move comment and the user's turn: comment audio, gesture, and the model's
    /// activity.
    /// </summary>
    public void Cancel()
    {
        _comment?.Cancel();
        _commentAudio?.Stop();
        _holdGesture?.Cancel();
        _model?.Cancel();
    }

    /// <summary>Closes the recorder while it is recording.</summary>
    public void CloseEditor()
    {
        if (_model?.Recording is true)
        {
            _holdGesture?.Cancel();
            // The explanation already playing is not stopped here.
            _model.CloseEditor();
        }
    }

    /// <summary>
    /// Without consent, the bot's original text is announced and the server is not called. With
    /// consent, the server reply is awaited for up to 20 seconds and is dropped if more than 20
    /// seconds have passed since SentAt. For example, a message sent at 10:00:00 whose reply
    /// arrives at 10:00:21 is ignored.
    /// </summary>
    private async void OnMoveComment(TableChatMessage message)
    {
        if (!IsLive() || !_table.AnnounceSocial) return;
        if (!BotVoicePreferences.Consented(_actor))
        {
            Announce(message.SenderName + L.Bot_Chat_HeardYou + message.Text);
            return;
        }
        // Skipped while the user's turn is busy or another comment is already running.
        if ((_model?.Busy ?? false) || _comment != null) return;
        using var comment = new CancellationTokenSource();
        _comment = comment;
        string text = message.Text;
        try
        {
            BotVoiceClient? api = _api;
            if (api == null) return;
            using var timeout = CancellationTokenSource.CreateLinkedTokenSource(comment.Token);
            timeout.CancelAfter(TimeSpan.FromSeconds(20));
            BotCommentVoiceReply reply = await api.Comment(new BotCommentVoiceRequest(message.MatchId, message.Sequence, BotVoiceProtocol.Consent, true, BotVoicePreferences.Speak), timeout.Token);
            if (reply.Suppressed || !IsLive() || !_table.AnnounceSocial
                || !BotVoicePreferences.Consented(_actor) || (_model?.Busy ?? false)
                || DateTimeOffset.UtcNow - message.SentAt > TimeSpan.FromSeconds(20))
            {
                return;
            }
            // An invalid reply text falls back to the message's own text, which is also stored
            // back on the table.
            text = TableChatRules.ValidText(reply.Text) ? reply.Text : message.Text;
            _table.SetMoveCommentText(message.Sequence, text);
            // Without audio, or with speaking turned off, the text is announced instead of played.
            if (reply.AudioBase64 == null || !BotVoicePreferences.Speak)
            {
                Announce(message.SenderName + L.Bot_Chat_HeardYou + text);
                return;
            }
            _commentAudio = new BotVoiceAudio(_table.Voice.SuppressOutputAsync, 12);
            await _commentAudio.PlayAsync(Convert.FromBase64String(reply.AudioBase64), comment.Token);
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception)
        {
            // On other errors the text is still announced, but only if the panel is live, the user
            // is idle and the message is still fresh.
            if (IsLive() && _table.AnnounceSocial && _model?.Busy != true
                && DateTimeOffset.UtcNow - message.SentAt <= TimeSpan.FromSeconds(20))
            {
                Announce(message.SenderName + L.Bot_Chat_HeardYou + text);
            }
        }
        finally
        {
            _commentAudio = null;
            // Cleared only when it still holds this call's source.
            if (_comment == comment)
            {
                _comment = null;
            }
        }
    }

    /// <summary>
    /// Teardown runs in reverse of OnLoaded; clearing _loaded lets a later Loaded rebuild the
    /// client and model from scratch.
    /// </summary>
    private void OnUnloaded(object? sender, EventArgs e)
    {
        _holdGesture?.Dispose(); _holdGesture = null; _table.MoveCommentReceived -= OnMoveComment; Cancel();
        _loaded = false;
        _table.PropertyChanged -= OnTableChanged;
        OnlineServices.Current.Changed -= OnServicesChanged;
        if (_window is not null) { _window.Deactivated -= OnWindowLeft; _window.Stopped -= OnWindowLeft; _window = null; }
        if (_model is not null) { _model.TextReplyReady -= Announce; _model.Deactivate(); }
        _api?.Dispose();
        _api = null;
        _model = null;
    }
}
