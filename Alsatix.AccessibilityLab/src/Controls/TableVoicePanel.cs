using Alsatix.AccessibilityLab.Services;
using Alsatix.Localization;
using Alsatix.Presentation.ViewModels;
using static Alsatix.Localization.L;

namespace Alsatix.AccessibilityLab.Controls;

/// <summary>The spoken table-voice control. The panel holds the voice status, the
/// push-to-talk and the hearing mute. <see cref="ParticipantControls"/> is a separate view
/// with each peer and that peer's own mute, so a screen can place it on its own. Muting is
/// always per person and says whose.</summary>
public sealed class TableVoicePanel : VerticalStackLayout
{
    /// <summary>The push-to-talk button. Null when the panel was built without one.</summary>
    public Button? Microphone { get; }

    /// <summary>The participants heading and each peer's row with that peer's individual
    /// mute. Hidden while voice is not active.</summary>
    public View ParticipantControls { get; }

    /// <param name="showMicrophone">Whether this panel provides the push-to-talk next to the
    /// hearing mute.</param>
    public TableVoicePanel(TableVoiceViewModel model, bool showMicrophone = true)
    {
        BindingContext = model;
        Spacing = 6;
        LiveLanguage.BindFlowDirection(this);

        Label status = GameStyle.Label(string.Empty, 14, GameStyle.OnFelt);
        status.SetLocalizedBinding(Label.TextProperty, nameof(TableVoiceViewModel.Status));
        status.SetBinding(IsVisibleProperty, nameof(TableVoiceViewModel.ShowStatus));
        Add(status);

        HorizontalStackLayout row = new() { Spacing = 8, HorizontalOptions = LayoutOptions.Center };
        if (showMicrophone)
        {
            Button mic = MakeMicrophone(model, Table_Voice_Hold);
            row.Add(mic);
            Microphone = mic;
        }

        Button hearing = GameStyle.IconButton(
            model.HearingImage, model.HearingText, Table_Voice_Hearing, () => { });
        hearing.Padding = 8;
        hearing.Command = model.HearingCommand;
        hearing.SetBinding(Button.ImageSourceProperty, nameof(TableVoiceViewModel.HearingImage));
        hearing.SetLocalizedBinding(SemanticProperties.DescriptionProperty, nameof(TableVoiceViewModel.HearingText));
        row.Add(hearing);
        Add(row);

        VerticalStackLayout peers = new VerticalStackLayout { Spacing = 8 };
        Dictionary<Guid, (View Row, Button Toggle)> rows = [];

        void SyncPeers()
        {
            // A peer leaving while its Mute control holds keyboard focus would drop focus
            // into the void.
            bool keboardFocusWasInMutedPeer = false;

            foreach (Guid id in rows.Keys.Where(id => model.Peers.All(p => p.PlayerId != id)).ToArray())
            {
                keboardFocusWasInMutedPeer |= rows[id].Toggle.IsFocused;
                peers.Remove(rows[id].Row);
                rows.Remove(id);
            }

            foreach (TableVoicePeerViewModel peer in model.Peers.Where(p => !rows.ContainsKey(p.PlayerId)))
            {
                VerticalStackLayout rowLayout = new VerticalStackLayout { Spacing = 4, BindingContext = peer };
                Label name = GameStyle.Label(string.Empty, 15, GameStyle.Ink, bold: true);
                name.SetLocalizedBinding(Label.TextProperty, nameof(TableVoicePeerViewModel.Name));
                Label state = GameStyle.Label(string.Empty, 14, GameStyle.Muted);
                state.SetLocalizedBinding(Label.TextProperty, nameof(TableVoicePeerViewModel.StateText));
                Button toggle = GameStyle.Button(string.Empty,
                    $"{Table_Voice_Hearing}: {peer.PlayerId}", () => { }, secondary: true);
                toggle.SetLocalizedBinding(Button.TextProperty, nameof(TableVoicePeerViewModel.MuteText));
                toggle.Command = peer.MuteCommand;
                rowLayout.Add(name);
                rowLayout.Add(state);
                rowLayout.Add(toggle);
                rows.Add(peer.PlayerId, (rowLayout, toggle));
                peers.Add(rowLayout);
            }

            if (keboardFocusWasInMutedPeer)
            {
                Button? landing = Microphone ?? hearing;
                if (landing is not null && landing.IsEnabled)
                {
                    landing.Focus();
                }
            }
        }

        model.Peers.CollectionChanged += (_, _) => SyncPeers();
        SyncPeers();

        VerticalStackLayout participants = new VerticalStackLayout { Spacing = 8, BindingContext = model };
        participants.Add(GameStyle.SectionTitle(Table_Voice_Participants, 18));
        participants.Add(peers);
        participants.SetBinding(IsVisibleProperty, nameof(TableVoiceViewModel.ShowControls));
        ParticipantControls = participants;
    }

    /// <summary>Builds the push-to-talk button with its image, spoken description and
    /// command.</summary>
    internal static Button MakeMicrophone(TableVoiceViewModel model, string hint)
    {
        Button mic = GameStyle.IconButton(
            model.PrimaryImage, model.PrimaryText, hint, () => { });
        mic.BindingContext = model;
        mic.SetBinding(Button.ImageSourceProperty, nameof(TableVoiceViewModel.PrimaryImage));
        mic.SetLocalizedBinding(SemanticProperties.DescriptionProperty, nameof(TableVoiceViewModel.PrimaryText));
        mic.Command = model.PrimaryCommand;
        mic.Padding = 8;
        return mic;
    }
}
