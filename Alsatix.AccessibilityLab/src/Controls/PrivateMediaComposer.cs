/*
 * A chat composer view for a private chat: it records and sends voice clips, lets the user pick,
 * preview and caption a photo, starts a call, and retries or discards a pending media send; it
 * also plays voice attachments and previews photo attachments. Each action checks the shared Ready
 * gate and sets _busy while it awaits. After each await it checks the epoch counter, visibility,
 * friend status and actor again, so work begun before Leave or before the conversation changed is
 * dropped. Previews wait on a TaskCompletionSource that their buttons, Leave or Refresh complete.
 * Refresh recomputes each button's visibility and enabled state whenever the model or local state
 * changes.
 */
using Microsoft.Maui.ApplicationModel;
using Alsatix.AccessibilityLab.Services;
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.Presentation.Services;
using Alsatix.Presentation.ViewModels;
using Alsatix.Presentation;

namespace Alsatix.AccessibilityLab.Controls;

public sealed class PrivateMediaComposer : ContentView
{
    private readonly PrivateChatViewModel _model;
    private readonly BotVoiceAudio _audio;
    private readonly Button _record;
    private readonly Button _photo;
    private readonly Button _call;
    private readonly Button _retry;
    private readonly Button _discard;
    private readonly Button _stop;
    private readonly Label _hint = GameStyle.Label("", 14, GameStyle.Muted);
    private readonly HoldToTalkGesture _hold;
    private readonly VerticalStackLayout _preview = new() { Spacing = 10, IsVisible = false };
    /// <summary>
    /// Non-null only while a recording runs; cancelling it aborts the capture, and its presence
    /// switches the record button from starting to finishing.
    /// </summary>
    private CancellationTokenSource? _capture;
    private bool _visible;
    private bool _busy;
    private readonly bool _showCall;
    private readonly bool _compactRecord;
    /// <summary>
    /// Incremented by Leave; async paths snapshot it and abandon their work when it no longer
    /// matches.
    /// </summary>
    private int _epoch;
    /// <summary>
    /// The open preview's pending choice, kept so Leave and Refresh can complete it with false and
    /// release the awaiting code.
    /// </summary>
    private TaskCompletionSource<bool>? _decision;
    public Guid? PlayingAttachmentId { get; private set; }
    public event EventHandler? PlaybackChanged;
    private bool _playing => PlayingAttachmentId.HasValue;

    public PrivateMediaComposer(PrivateChatViewModel model, bool showCall = true, bool compactRecord = false)
    {
        _showCall = showCall;
        _compactRecord = compactRecord;
        _model = model;
        // Audio output is passed through TableVoiceService.Apply with this view.
        _audio = new BotVoiceAudio(async d => await TableVoiceService.Apply(this, d), 30);
        _record = GameStyle.Button(L.ChatMedia_Record, GameAppIcons.Record, async () =>
        {
            // A second tap during a capture finishes it instead of starting another; tap mode
            // passes a held check that is always true because there is no touch to release early.
            if (_capture != null) { _audio.FinishRecording(); return; }
            await StartRecording(() => true);
        }, true, false, false);
        if (compactRecord)
        {
            _record.WidthRequest = 48;
            _record.HeightRequest = 48;
            _record.Padding = 10;
            _record.ImageSource = GameAppIcons.Microphone;
        }
        // A hold may start only when Ready and idle; releasing finishes the clip, and the last
        // callback aborts it.
        _hold = new HoldToTalkGesture(_record, () => Ready && _capture == null,
            StartRecording, () => _audio.FinishRecording(), StopCapture);
        _photo = GameStyle.Button(L.ChatMedia_Photo, GameAppIcons.Photo, async () =>
        {
            if (!Ready) return;
            _busy = true;
            Refresh();
            // The epoch and actor are snapshotted so a Leave or an actor change during the picker
            // makes the result be dropped.
            var epoch = _epoch;
            var actor = _model.ActorId;
            byte[]? image = null;
            try
            {
                var file = await Microsoft.Maui.Storage.FilePicker.Default.PickAsync(new()
                {
                    PickerTitle = L.ChatMedia_ChoosePhoto,
                    FileTypes = Microsoft.Maui.Storage.FilePickerFileType.Images
                });
                if (file is null || epoch != _epoch || !_visible || actor != _model.ActorId) return;
                await using var source = await file.OpenReadAsync();
                using var bytes = new MemoryStream();
                var read = new byte[16 * 1024];
                int count;
                while ((count = await source.ReadAsync(read)) > 0)
                {
                    // Size is capped at 12,000,000 bytes in total: 732 full 16 KiB chunks make
                    // 11,993,088 bytes, and one more full chunk would reach 12,009,472 and throw,
                    // which the catch below reports as a failed photo.
                    if (bytes.Length + count > 12_000_000) throw new InvalidDataException();
                    bytes.Write(read, 0, count);
                }
                image = await Task.Run(() => SharedPhotoEncoding.Normalize(bytes.ToArray()));
                // Waits up to 30 × 100 ms, about three seconds, for friend status to become true,
                // and stops early on leave, epoch change or actor change.
                for (var retry = 0; retry < 30 && !_model.IsFriend && _visible &&
                                    epoch == _epoch && actor == _model.ActorId; retry++)
                    await Task.Delay(100);
                if (epoch != _epoch || !_visible || !_model.IsFriend || actor != _model.ActorId) return;
                var imageView = new Image
                {
                    Source = ImageSource.FromStream(() => new MemoryStream(image)),
                    HeightRequest = 300,
                    Aspect = Aspect.AspectFit
                };
                SemanticProperties.SetDescription(imageView, L.ChatMedia_Preview);
                var caption = new Entry
                {
                    Placeholder = L.ChatMedia_Caption,
                    MaxLength = 300
                };
                // The local done is captured by the buttons, so they complete this preview's
                // source even after _decision is cleared.
                var done = _decision = new TaskCompletionSource<bool>();
                _preview.Clear();
                _preview.Add(imageView);
                _preview.Add(caption);
                _preview.Add(GameStyle.Button(L.ChatMedia_SendPhoto, GameAppIcons.Save, () => done.TrySetResult(true), false, false, false));
                _preview.Add(GameStyle.Button(L.Common_Cancel, GameAppIcons.Back, () => done.TrySetResult(false), true, false, false));
                _preview.IsVisible = true;
                var send = await done.Task;
                // Source and preview are cleared once a choice is made, whether sent or cancelled.
                imageView.Source = null;
                _preview.Clear();
                _preview.IsVisible = false;
                _decision = null;
                // All conditions are checked again because the user may have left or lost
                // friendship while the preview was open.
                if (!send || epoch != _epoch || !_visible || !_model.IsFriend || actor != _model.ActorId) return;
                await _model.SendMediaAsync(PrivateMedia.Image, image, caption.Text ?? "");
            }
            catch { _hint.Text = L.ChatMedia_PhotoFailed; }
            finally
            {
                // The normalized image buffer is zeroed whether it was sent, cancelled or failed.
                if (image != null) Array.Clear(image);
                _busy = false;
                Refresh();
            }
        }, true, false, false);
        _call = GameStyle.Button(L.Chat_Call, GameAppIcons.Call, async () =>
        {
            // The call starts only when Ready and a call session exists; otherwise the tap does
            // nothing.
            if (Ready && PrivateCallSession.Current is { } call) await call.StartAsync(_model.PeerId);
        }, true, false, false);
        _retry = GameStyle.Button(L.ChatMedia_Retry, GameAppIcons.Record, async () => await _model.RetryMediaAsync(), true, false, false);
        _discard = GameStyle.Button(L.ChatMedia_Discard, GameAppIcons.Close, _model.DiscardPendingMedia, true, false, false);
        _stop = GameStyle.Button(L.ChatMedia_CancelRecord, GameAppIcons.Stop, StopCapture, true, false, false);

        Content = new VerticalStackLayout
        {
            Spacing = 8,
            Children = { _record, _stop, _photo, _call, _retry, _discard, _hint, _preview }
        };
        // Any model property change can alter Ready, HasPendingMedia or IsFriend, so the whole
        // view is recomputed.
        _model.PropertyChanged += (_, _) => Refresh();
        // KeepAlive (chats, call sheet) keeps this view and its event
        // subscriptions for the page's whole life. A recording that
        // survives a tab switch or the leave confirmation dialog is how
        // the sender reports speaking while the friend on the line hears
        // nothing; active output must see that the chat was left.
        Loaded += (_, _) => { _visible = true; Refresh(); };
        Unloaded += (_, _) => Leave();
        Refresh();
    }

    /// <summary>
    /// True only when the view is shown, no local action runs, the model allows acting with a
    /// friend, no media send is busy or pending, and no call is busy.
    /// </summary>
    private bool Ready => _visible && !_busy && _model.CanAct && _model.IsFriend &&
                          !_model.MediaBusy && !_model.HasPendingMedia &&
                          PrivateCallSession.Current?.Busy != true;
    private void Refresh()
    {
        // The compact record button hides while the draft has text, leaving room for sending the
        // typed message.
        _record.IsVisible = (_model.Communication?.Media ?? false) && _audio.CanRecord &&
                            (!_compactRecord || string.IsNullOrWhiteSpace(_model.Draft));
        if (OperatingSystem.IsWindows())
            _record.Text = _capture == null ? L.WindowsRelease_Record : L.WindowsRelease_FinishRecording;
        if (_compactRecord)
        {
            _record.Text = "";
            SemanticProperties.SetDescription(_record, OperatingSystem.IsWindows()
                ? _capture == null ? L.WindowsRelease_Record : L.WindowsRelease_FinishRecording
                : _capture == null ? L.ChatMedia_RecordSpeech : L.ChatMedia_RecordingSpeech);
        }
        _photo.IsVisible = _model.Communication?.Media ?? false;
        _call.IsVisible = _showCall && (_model.Communication?.Calls ?? false);
        // Recording stays enabled during a capture even though Ready is false, so a tap can finish
        // it.
        _record.IsEnabled = Ready || _capture != null;
        _photo.IsEnabled = Ready;
        _call.IsEnabled = Ready;
        _retry.IsVisible = _model.HasPendingMedia;
        _retry.IsEnabled = _model.CanAct && !_model.MediaBusy && _model.IsFriend;
        _discard.IsVisible = _model.HasPendingMedia;
        _discard.IsEnabled = !_model.MediaBusy;
        _stop.IsVisible = _capture != null || _playing;
        _stop.Text = _playing ? L.ChatMedia_StopPlayback : L.ChatMedia_CancelRecord;
        // Losing friendship tears down any capture, playback and open preview at once.
        if (!_model.IsFriend)
        {
            _capture?.Cancel();
            _audio.Stop();
            _decision?.TrySetResult(false);
            _preview.Clear();
            _preview.IsVisible = false;
        }
    }
    /// <summary>The push-to-talk target alone, for a record toggle placed
    /// beside the message entry instead of down in the composer.</summary>
    public View RecordControl => _record;
    /// <summary>The stop button and the rest, for a detached status panel.</summary>
    public View StatusControl
    {
        get
        {
            // The four views are moved out of the composer's own stack, since a view can have only
            // one parent; a new stack is built on each read.
            var host = (VerticalStackLayout)Content!;
            foreach (var v in new View[] { _stop, _retry, _discard, _hint }) host.Remove(v);
            return new VerticalStackLayout { Spacing = 4, Children = { _stop, _retry, _discard, _hint } };
        }
    }
    public void Leave()
    {
        // Bumping the epoch makes every in-flight photo, recording or open path discard its result
        // when it resumes.
        _visible = false; _epoch++;
        _capture?.Cancel(); _audio.Stop();
        _decision?.TrySetResult(false);
        _preview.Clear(); _preview.IsVisible = false;
    }
    /// <summary>
    /// Unlike Leave, the epoch is not changed, so only new actions are affected.
    /// </summary>
    public void Enter()
    {
        _visible = true;
        Refresh();
    }

    /// <summary>
    /// Shared by the stop button for both cancelling a recording and stopping playback.
    /// </summary>
    private void StopCapture()
    {
        _capture?.Cancel();
        _audio.Stop();
    }

    /// <summary>
    /// held reports whether the hold is still down once the permission check returns.
    /// </summary>
    private async Task StartRecording(Func<bool> held)
    {
        if (!Ready) return;
        var epoch = _epoch;
        // _busy makes Ready false during the permission prompt, so a second tap or hold cannot
        // start a parallel request.
        _busy = true;
        try
        {
            var access = await MicrophoneAccess.GetStatusAsync();
            if (access != PermissionStatus.Granted)
                access = await MicrophoneAccess.CheckOrRequestAsync();
            if (!_visible || epoch != _epoch) return;
            if (access != PermissionStatus.Granted)
            {
                SocialSoundSession.Play(GameSound.SocialMicError);
                _hint.Text = L.ChatMedia_PermissionDenied;
                return;
            }
        }
        catch (Exception e)
        {
            DeviceDiagnostics.Fault(L.PhotoCapture_MicrophonePermissionFailed, e);
            _hint.Text = L.ChatMedia_RecordFailed;
            return;
        }
        finally { _busy = false; }
        // A touch set down during the permission prompt already ended:
        // the hold was never going to start, and starting anyway would
        // open an uninterrupted burst.
        if (!Ready || epoch != _epoch || !held()) return;
        // Disposed only after the finally below has cleared _capture, so no caller sees a disposed
        // source.
        using var cancel = new CancellationTokenSource();
        try
        {
            // _busy stays set for the whole capture and send; the record button stays usable
            // through the _capture check in Refresh.
            _capture = cancel; _busy = true;
            _record.Text = L.ChatMedia_Release;
            _hint.Text = L.ChatMedia_Recording;
            Refresh();
            var voice = await _audio.RecordAsync(cancel.Token);
            // The clip is dropped unless the capture ended uncancelled and the chat is still open
            // with a friend; the buffer is zeroed either way.
            try
            {
                if (cancel.IsCancellationRequested || !_visible || epoch != _epoch || !_model.IsFriend) return;
                await _model.SendMediaAsync(PrivateMedia.Voice, voice, "");
            }
            finally { Array.Clear(voice); }
        }
        catch (OperationCanceledException) { _hint.Text = L.ChatMedia_Cancelled; }
        catch { _hint.Text = L.ChatMedia_RecordFailed; }
        finally
        {
            // Restores idle state on every exit, including cancellation and failure.
            _capture = null; _busy = false;
            _record.Text = L.ChatMedia_Record;
            Refresh();
        }
    }

    public async Task OpenAsync(PrivateAttachment attachment)
    {
        if (!_visible || !_model.IsFriend || PrivateCallSession.Current?.Busy == true) return;
        // Opening the voice attachment that is playing now stops it instead of restarting.
        if (attachment.Kind == PrivateMedia.Voice && PlayingAttachmentId == attachment.Id) { _audio.Stop(); return; }
        // One open, record or photo action at a time; a tap while busy is ignored.
        if (_busy) return; _busy = true; Refresh();
        byte[]? data = null;
        try
        {
            var epoch = _epoch;
            data = await _model.ReadMediaAsync(attachment.Id);
            if (data == null || !_visible || epoch != _epoch || !_model.IsFriend) return;
            if (attachment.Kind == PrivateMedia.Voice)
            {
                SetPlaying(attachment.Id);
                // The attachment is marked playing before playback so the stop button shows; the
                // finally resets it to none.
                await _audio.PlayAsync(data, CancellationToken.None); return;
            }
            var image = new Image { Source = ImageSource.FromStream(() => new MemoryStream(data)), Aspect = Aspect.AspectFit, HeightRequest = 450 };
            // The photo stays shown until closed, or until Leave or loss of friendship completes
            // the choice.
            var done = _decision = new TaskCompletionSource<bool>();
            _preview.Clear();
            _preview.Add(image);
            _preview.Add(GameStyle.Button(L.ChatMedia_ClosePhoto, GameAppIcons.Photo, () => done.TrySetResult(true), false, false, false));
            _preview.IsVisible = true;
            await done.Task;
            image.Source = null;
            _preview.Clear(); _preview.IsVisible = false;
            _decision = null;
        }
        catch (OperationCanceledException) { _hint.Text = L.ChatMedia_PlaybackStopped; }
        catch { _hint.Text = L.ChatMedia_OpenFailed; }
        finally { if (data != null) Array.Clear(data); _busy = false; SetPlaying(null); Refresh(); }
    }

    /// <summary>
    /// Nothing happens when the value is unchanged; otherwise the stop button is refreshed before
    /// listeners hear of the change.
    /// </summary>
    private void SetPlaying(Guid? value)
    {
        if (PlayingAttachmentId == value) return;
        PlayingAttachmentId = value;
        Refresh();
        PlaybackChanged?.Invoke(this, EventArgs.Empty);
    }
}
