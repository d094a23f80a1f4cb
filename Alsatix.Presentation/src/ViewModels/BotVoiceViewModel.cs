/*
 * Runs a voice and text chat with a bot for one match. ActivateAsync checks the service's
 * capabilities first. ActAsync then either records speech, transcribes it and sends the
 * transcript, or sends the typed draft, shows the exchange and may play the reply's audio. Every
 * operation goes through Run, which takes a new generation number and cancellation source, and
 * Current discards results from cancelled or superseded work. Recorded and decoded audio buffers
 * are wiped after use.
 */
using System.Threading;
using System.Collections.ObjectModel;
using Alsatix.Client;
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.Presentation.Services;

namespace Alsatix.Presentation.ViewModels;

public sealed class BotVoiceViewModel : ObservableViewModel
{
    private readonly IBotVoiceClient _api;
    private readonly IBotVoiceAudio _audio;
    private readonly Guid _match;
    private readonly Func<bool> _allowed;
    private readonly Func<bool> _speak;
    private readonly Func<bool> _consent;
    private CancellationTokenSource? _work;
    /// <summary>
    /// Incremented by ActivateAsync, Run and Cancel; each async step compares its captured value
    /// against it to tell whether it is still the latest work.
    /// </summary>
    private int _generation;
    private bool _active, _available, _busy, _recording, _finishRequested;
    private string _draft = string.Empty, _status = string.Empty;

    public event Action<string>? TextReplyReady;
    public BotVoiceViewModel(IBotVoiceClient api, IBotVoiceAudio audio, Guid match, Func<bool> allowed, Func<bool> speak, Func<bool> consent)
    { _api = api; _audio = audio; _match = match; _allowed = allowed; _speak = speak; _consent = consent; Messages = []; }

    public ObservableCollection<string> Messages { get; }
    /// <summary>
    /// Requires activation, a capability check that reported a matching consent version, and the
    /// allowed callback holding at the moment of reading.
    /// </summary>
    public bool Available => _active && _available && _allowed();
    public bool CanSend => Available && _consent() && !_busy && TableChatRules.ValidText(Draft);
    /// <summary>
    /// During a recording the command stays enabled even though Run has set _busy, so the same
    /// control can finish the recording.
    /// </summary>
    public bool CanRecord => Available && _consent() && _audio.CanRecord && (!_busy || _recording);
    public bool Busy => _busy; public bool Recording => _recording;
    public bool CanAct => Available && (_busy || _audio.CanRecord || TableChatRules.ValidText(Draft));
    public bool CanEdit => !_busy;
    public string ActionText => _recording
        ? OperatingSystem.IsWindows() ? L.WindowsRelease_FinishRecording : L.Bot_Chat_SpeakNow
        : _busy ? L.Bot_Chat_Replying
        : TableChatRules.ValidText(Draft) ? L.Table_Chat_Send
        : _audio.CanRecord ? OperatingSystem.IsWindows() ? L.WindowsRelease_Record : L.Bot_Chat_Hold : L.Table_Chat_Send;
    public Task ActAsync() => _recording ? RecordAsync()
        : _busy ? Task.CompletedTask
        : TableChatRules.ValidText(Draft) ? SendAsync()
        : RecordAsync();

    public void ReleaseRecording()
    {
        // _finishRequested stops repeated releases from calling FinishRecording more than once;
        // RecordAsync resets it for each new recording.
        if (_recording && !_finishRequested)
        {
            _finishRequested = true;
            _audio.FinishRecording();
        }
    }
    public void SetHint(string text) { _status = text; Changed(); }

    public string Draft { get => _draft; set { Set(ref _draft, value); Raise(nameof(CanSend)); Raise(nameof(ActionText)); Raise(nameof(CanAct)); } }
    public string Status => _status; public bool HasStatus => !string.IsNullOrWhiteSpace(_status);

    public async Task ActivateAsync()
    {
        if (_active || !_allowed()) return; _active = true; int generation = ++_generation;
        // A stale result is ignored, and a failed call leaves the bot unavailable.
        try { var status = await _api.Capabilities(CancellationToken.None); if (Current(generation)) _available = status.Available && status.ConsentVersion == BotVoiceProtocol.Consent; }
        catch { if (Current(generation)) _available = false; }
        Changed();
    }

    public void Deactivate()
    {
        _active = false; Cancel(); Messages.Clear(); Draft = string.Empty; _available = false; Changed();
    }
    public void ContextChanged() { if (_active && !_allowed()) Cancel(); Changed(); }
    public void CloseEditor()
    {
        if (_recording) Cancel();
    }
    /// <summary>
    /// _busy stays true while an operation's source is still assigned, because that task is only
    /// unwinding; Run's finally clears it when the task ends.
    /// </summary>
    public void Cancel() { _generation++; _work?.Cancel(); _audio.Stop(); _busy = _work is not null; _recording = false; _status = string.Empty; Changed(); }

    public async Task RecordAsync()
    {
        if (_recording) { ReleaseRecording(); return; }
        if (!CanRecord || !_consent()) return;
        await Run(async (generation, ct) =>
        {
            _finishRequested = false;
            _recording = true; _status = string.Empty; Changed();
            byte[] audio = await _audio.RecordAsync(ct);
            _recording = false;
            // Work superseded during recording wipes the audio and never uploads it.
            if (!Current(generation)) { Array.Clear(audio!); return; }
            _status = string.Empty; Changed();
            BotTranscribeResult transcript;
            try { transcript = await _api.Transcribe(new BotTranscribeRequest(_match, BotVoiceProtocol.Consent, Convert.ToBase64String(audio)), ct); }
            finally { Array.Clear(audio!); }
            if (!Current(generation) || !_consent()) return;
            if (!TableChatRules.ValidText(transcript.Text ?? string.Empty))
            {
                // Invalid transcript text counts as no speech only when the server returned
                // NoSpeechError, otherwise as a send failure; the status is also raised through
                // TextReplyReady.
                _status = transcript.Error == BotVoiceWireProtocol.NoSpeechError ? L.Bot_Chat_NoSpeech : L.Bot_Chat_SendFailed;
                TextReplyReady?.Invoke(_status);
                return;
            }
            Draft = transcript.Text!;
            // Uses this run's generation and token directly, because the public SendAsync would do
            // nothing here while CanSend requires not busy.
            await SendAsync(generation, ct);
        });
    }

    public Task SendAsync() => CanSend && _consent() ? Run((g, ct) => SendAsync(g, ct)) : Task.CompletedTask;
    private async Task SendAsync(int generation, CancellationToken ct)
    {
        if (!_consent() || !Current(generation)) return; string user = Draft.Trim();
        BotVoiceRequest request = new(Guid.NewGuid(), _match, BotVoiceProtocol.Consent, user, _speak());
        _status = string.Empty; Changed();
        BotVoiceReply reply = await _api.Reply(request, ct);
        // Drops replies from an older run or ones that do not echo this request's id and match id.
        if (!Current(generation) || reply.RequestId != request.RequestId || reply.MatchId != _match) return;
        if (reply.Error is not null || string.IsNullOrWhiteSpace(reply.Text)) { _status = L.Bot_Chat_ReplyFailed; return; }
        Messages.Add(L.Bot_Chat_YourMessage(user)); Messages.Add($"{reply.BotName ?? L.Bot_Chat_Name}: {reply.Text}");
        while (Messages.Count > 12) Messages.RemoveAt(0);
        // The draft is cleared only if the user has not edited it while the reply was pending.
        if (Draft.Trim() == user) Draft = string.Empty; _status = string.Empty; Changed();
        // With speech off, or audio missing or longer than the accepted encoded length, the reply
        // text goes to TextReplyReady instead, and if speech was wanted the status says audio was
        // unavailable.
        if (!_speak() || reply.AudioBase64 is not { Length: > 0 and <= 1920060 })
        { TextReplyReady?.Invoke(reply.Text); if (_speak()) _status = L.Bot_Chat_AudioUnavailable; return; }
        string encoded = reply.AudioBase64;
        byte[]? speech = null;
        try
        {
            speech = Convert.FromBase64String(encoded);
            await _audio.PlayAsync(speech, ct);
            if (Current(generation)) _status = string.Empty;
        }
        catch (OperationCanceledException) { throw; }
        catch { if (Current(generation)) { _status = L.Bot_Chat_AudioFailed; TextReplyReady?.Invoke(reply.Text); } }
        finally { if (speech is not null) Array.Clear(speech); }
    }

    private async Task Run(Func<int, CancellationToken, Task> operation)
    {
        int generation = ++_generation; CancellationTokenSource source = new(); _work = source; _busy = true; Changed();
        try { await operation(generation, source.Token); }
        catch (OperationCanceledException) { if (Current(generation)) _status = L.Bot_Chat_Stopped; }
        catch { if (Current(generation)) _status = L.Bot_Chat_Failed; }
        finally { if (ReferenceEquals(_work, source)) { _work = null; _busy = _recording = false; Changed(); } source.Dispose(); }
    }
    private bool Current(int g) => _active && g == _generation && _allowed();
    private void Changed() => Raise(string.Empty);
}
