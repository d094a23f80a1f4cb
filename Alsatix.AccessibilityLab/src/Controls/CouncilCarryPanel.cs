/*
 * Shows the current CouncilCarrySession's voice state and offers buttons to toggle the lounge
 * microphone, toggle listening, hold the table microphone, or return to the room. The panel is
 * visible only while a current session reports Present. Handlers are attached on Loaded and
 * detached on Unloaded, and every button goes through RunAsync, which blocks overlapping actions
 * with a busy flag, logs and announces failures, and refreshes the buttons before and after.
 */
using System.ComponentModel;
using Alsatix.AccessibilityLab.Services;
using Alsatix.Presentation.ViewModels;
using Alsatix.Localization;

namespace Alsatix.AccessibilityLab.Controls;

public sealed class CouncilCarryPanel : VerticalStackLayout
{
    private readonly Label _status = GameStyle.Label("", 15, GameStyle.OnFelt, true);
    private readonly Button _microphone;
    private readonly Button _listen;
    private readonly Button _table;
    private readonly Button _return;
    private readonly TableVoiceViewModel _voice;
    private bool _busy;
    /// <summary>
    /// Set by Loaded and cleared by Unloaded; actions and refreshes do nothing while false.
    /// </summary>
    private bool _loaded;

    public CouncilCarryPanel(TableVoiceViewModel voice)
    {
        _voice = voice;
        Spacing = 8;
        IsVisible = false;
        Add(_status);
        _microphone = GameStyle.Button("", "Toggle the lounge microphone on this device.",
            async () => await RunAsync(static session => session.MicrophoneAsync()));
        _listen = GameStyle.Button("", "Toggle this body's voice audio without sending its microphone.",
            async () => await RunAsync(static session => session.ToggleListeningAsync()));
        _table = GameStyle.Button("", "Hold or release the microphone for the current whole table.", async () =>
        {
            // The session argument is unused here; the table action goes through the injected view
            // model, re-checking load state and CanExecute because they can change between the
            // click and the run.
            await RunAsync(async _ =>
            {
                if (!_loaded || !voice.PrimaryCommand.CanExecute(null))
                    return;
                await voice.PrimaryCommand.ExecuteAsync();
            });
        });
        _return = GameStyle.Button(L.Table_Carry_Return, "Leave the speech table and return to the home launcher. The continuous lounge carries on.",
            async () => await RunAsync(static session => session.ReturnToRoomAsync()));
        Add(_microphone); Add(_listen); Add(_table); Add(_return);
        Add(GameStyle.Label(L.Table_Carry_Explanation, 14, GameStyle.OnFelt));
        Loaded += (_, _) =>
        {
            _loaded = true;
            // Removing before adding keeps a single subscription when the panel is loaded more
            // than once.
            CouncilCarrySession.Changed -= Refresh;
            CouncilCarrySession.Changed += Refresh;
            voice.PropertyChanged -= OnVoice;
            voice.PropertyChanged += OnVoice;
            Refresh();
        };
        Unloaded += (_, _) =>
        {
            _loaded = false;
            CouncilCarrySession.Changed -= Refresh;
            voice.PropertyChanged -= OnVoice;
        };
    }

    private void OnVoice(object? sender, PropertyChangedEventArgs e) => Refresh();
    /// <summary>
    /// Session and property events may arrive off the UI thread, so the update is queued on the
    /// main thread.
    /// </summary>
    private void Refresh() => MainThread.BeginInvokeOnMainThread(RefreshNow);

    private async Task RunAsync(Func<CouncilCarrySession, Task> action)
    {
        var session = CouncilCarrySession.Current;
        // A second click while an action is running, or a missing or absent session, is ignored.
        if (_busy || !_loaded || session?.Present != true)
            return;
        _busy = true;
        // Refreshes with _busy set so the buttons show as disabled during the action.
        Refresh();
        try { await action(session); }
        catch (Exception ex)
        {
            AppFaultLog.Record("carry panel", ex);
            // The failure announcement is skipped if the panel was unloaded while the action ran.
            if (_loaded)
                SemanticScreenReader.Default.Announce(L.Table_Carry_Failed);
        }
        finally
        {
            _busy = false;
            Refresh();
        }
    }

    private void RefreshNow()
    {
        if (!_loaded) return;
        var session = CouncilCarrySession.Current;
        IsVisible = session?.Present == true;
        if (!IsVisible || session == null) return;

        var voice = session.Voice;
        // Precedence: not joined shows disconnected, then lounge microphone on, then the table
        // view model's microphone on, otherwise muted.
        _status.Text = L.Table_Carry_State(session.Name, voice is not { Joined: true } ? L.Table_Carry_Disconnected :
            voice.MicrophoneEnabled ? L.Table_Carry_LoungeMic : _voice.MicrophoneEnabled ? L.Table_Carry_TableMic : L.Table_Carry_Muted);
        _microphone.Text = voice?.MicrophoneEnabled == true ? L.Table_Carry_MuteLounge : L.Table_Carry_SpeakLounge;
        // Enabled only when joined and either allowed to speak or already live, so a live
        // microphone can still be muted.
        _microphone.IsEnabled = !_busy && voice is { Joined: true } && (session.CanSpeak || voice.MicrophoneEnabled);
        // When not joined the listen button offers to reconnect instead of toggling listening.
        _listen.Text = voice is not { Joined: true } ? L.Table_Carry_Reconnect : voice.ListeningMuted ? L.Table_Carry_Listen : L.Table_Carry_MuteListening;
        _listen.IsEnabled = _return.IsEnabled = !_busy;
        _table.Text = _voice.MicrophoneEnabled ? L.Table_Carry_MuteTable : L.Table_Carry_SpeakTable;
        _table.IsEnabled = !_busy && _voice.PrimaryCommand.CanExecute(null);
        // Each button's semantic description mirrors its current text so screen readers announce
        // the changed label.
        foreach (var button in new[] { _microphone, _listen, _table, _return })
            SemanticProperties.SetDescription(button, button.Text);
    }
}
