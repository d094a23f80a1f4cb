/*
 * Presents one remote voice peer from a replaceable snapshot, deriving display texts from its
 * muted, speaking and microphone flags. The mute command runs the supplied toggle, gated by the
 * supplied permission check. Set swaps snapshots and notifies bindings.
 */
using Alsatix.Localization;
using Alsatix.Presentation.Services;

namespace Alsatix.Presentation.ViewModels;

/// <summary>One remote-audio indicator with the moderation command it exposes.</summary>
public sealed class TableVoicePeerViewModel : ObservableViewModel
{
    private TableVoicePeer _peer;

    public TableVoicePeerViewModel(
        TableVoicePeer peer,
        Func<bool> canControl,
        Func<Task> toggle)
    {
        _peer = peer;
        MuteCommand = new AsyncCommand(toggle, canControl);
    }

    public Guid PlayerId => _peer.PlayerId;

    public string Name => _peer.Name;

    /// <summary>
    /// A muted peer never shows as speaking, even if the snapshot says it is.
    /// </summary>
    public bool Speaking => _peer.Speaking && !_peer.Muted;

    /// <summary>
    /// Muted wins first, then speaking, then microphone live versus listening.
    /// </summary>
    public string StateText => _peer.Muted
        ? L.Table_Voice_PeerMuted
        : Speaking
            ? L.Table_Voice_Speaking
            : _peer.MicrophoneEnabled
                ? L.Table_Voice_PeerLive
                : L.Table_Voice_PeerListening;

    public string MuteText => _peer.Muted
        ? L.Table_Voice_UnmutePeer(Name)
        : L.Table_Voice_MutePeer(Name);

    public AsyncCommand MuteCommand { get; }

    internal void Set(TableVoicePeer peer)
    {
        // An equal snapshot raises no notifications.
        if (_peer == peer)
        {
            return;
        }

        _peer = peer;
        Raise(string.Empty);
    }
}
