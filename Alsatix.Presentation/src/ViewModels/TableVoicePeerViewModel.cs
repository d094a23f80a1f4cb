/*
 * Wraps one voice peer snapshot for display, derives the speaking flag, status text and mute label
 * from it, and swaps in newer snapshots through Apply.
 */
using System;
using System.Threading.Tasks;
using Alsatix.Localization;
using Alsatix.Presentation.Services;

namespace Alsatix.Presentation.ViewModels;

public sealed class TableVoicePeerViewModel : ObservableViewModel {
    private TableVoicePeer _peer;

    public TableVoicePeerViewModel(
        TableVoicePeer peer,
        Func<bool> canControl,
        Func<Task> toggle) {
        _peer = peer;
        MuteCommand = new AsyncCommand(toggle, canControl, null, true);
    }

    public Guid PlayerId { get { return _peer.PlayerId; } }
    public string Name { get { return _peer.Name; } }
    /// <summary>
    /// A muted peer never counts as speaking, whatever the snapshot reports.
    /// </summary>
    public bool Speaking { get { return _peer.Speaking && !_peer.Muted; } }
    public string StateText {
        get {
            // Checks run in priority order, so a peer who is muted and speaking shows the muted
            // text.
            if (_peer.Muted)
                return L.Table_Voice_PeerMuted;
            if (Speaking)
                return L.Table_Voice_Speaking;
            if (!_peer.MicrophoneEnabled)
                return L.Table_Voice_PeerListening;
            return L.Table_Voice_PeerLive;
        }
    }
    public string MuteText {
        get {
            return _peer.Muted
                ? L.Table_Voice_UnmutePeer(Name)
                : L.Table_Voice_MutePeer(Name);
        }
    }
    public AsyncCommand MuteCommand { get; }

    internal void Apply(TableVoicePeer peer) {
        // An unchanged snapshot (equal by ==) sends no notification.
        if (_peer == peer)
            return;
        _peer = peer;
        // The empty name stands for every property, since all of them derive from _peer.
        Raise(string.Empty);
    }
}
