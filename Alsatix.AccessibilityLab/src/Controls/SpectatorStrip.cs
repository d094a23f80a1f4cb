/*
 * Shows a collapsible strip of spectator portrait buttons bound to a table communication view
 * model, with a details panel for the selected spectator and a separate management panel for
 * spectator privacy. Model and voice property changes are marshalled to the main thread and funnel
 * into Refresh, which reconciles the per-spectator dictionaries against the current audience and
 * rewrites every text, colour and visibility. Subscriptions and accessibility actions live only
 * between Loaded and Unloaded. Refresh runs on Loaded, but the portrait cards persist across
 * unload.
 */
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.Presentation.ViewModels;
namespace Alsatix.AccessibilityLab.Controls;

public sealed class SpectatorStrip : VerticalStackLayout
{
    private readonly TableCommunicationViewModel _model;
    private readonly Button _heading, _mute, _moderate, _kick, _close;
    private readonly Label _name;
    private readonly HorizontalStackLayout _portraits;
    private readonly ScrollView _portraitScroll;
    private readonly VerticalStackLayout _details;
    /// <summary>
    /// The three dictionaries share a key set: a spectator's button, card and accessibility actions
    /// are added and removed together. After unload, though, only the actions are cleared.
    /// </summary>
    private readonly Dictionary<Guid, Button> _buttons = new();
    private readonly Dictionary<Guid, (Grid Host, Image Portrait)> _cards = new();
    private readonly Dictionary<Guid, PieceAccessibilityActions> _actions = new();
    /// <summary>
    /// Can name someone no longer in the audience. Refresh then shows the select prompt and hides
    /// moderation, but the mute button still follows the voice peers.
    /// </summary>
    private Guid? _selected;
    /// <summary>
    /// Stops a repeated Loaded event from subscribing the handlers twice.
    /// </summary>
    private bool _attached;

    public SpectatorStrip(TableCommunicationViewModel model)
    {
        _model = model;
        Spacing = 3;
        _details = new VerticalStackLayout { Spacing = 5, IsVisible = false };
        // Toggles the details panel, then calls Refresh so the labels match the panel state.
        _heading = GameStyle.Button(L.Table_Spectator_Title, Ada.CY8bKbu5, () =>
        {
            _details.IsVisible = !_details.IsVisible;
            Refresh();
        });
        _heading.FontSize = 12;
        _heading.Padding = new Thickness(10, 2);
        _heading.MinimumHeightRequest = 36;
        _portraits = new HorizontalStackLayout { Spacing = 3, HorizontalOptions = LayoutOptions.Center };
        _name = GameStyle.Label(Ada.CY8bKbu9, 14, GameStyle.OnFelt, false);
        _mute = GameStyle.Button(L.Table_Spectator_Mute, Ada.CY8bKbue, async () =>
        {
            // Mute is only possible for a spectator who also appears among the voice peers.
            var peer = _model.Voice.Peers.FirstOrDefault(candidate => candidate.PlayerId == _selected);
            if (peer is not null)
                await peer.MuteCommand.ExecuteAsync();
        }, true, false, false);
        _moderate = GameStyle.Button(L.Table_Spectator_DisableMic, Ada.CY8bKbuG, async () =>
        {
            var viewer = _model.Binding.Audience.FirstOrDefault(person => person.PlayerId == _selected);
            if (viewer is not null)
                await _model.ManageSpectatorsAsync(viewer.MicrophoneAllowed ? Ada.CY8bKbu7 : Ada.CY8bKbui, viewer.PlayerId);
        }, true, false, false);
        _kick = GameStyle.Button(L.Table_Spectator_Kick, Ada.CY8bKbuD, async () =>
        {
            if (_selected is { } target)
                await _model.ManageSpectatorsAsync(Ada.CY8bKbuk, target);
        }, true, false, false);
        _close = GameStyle.Button(L.Table_Spectator_Close, Ada.CY8bKbuf, () =>
        {
            _details.IsVisible = false;
            // Returns focus to the heading so keyboard and screen reader focus is not left on a
            // hidden control.
            _heading.Focus();
        }, true, false, false);
        foreach (var button in new[] { _mute, _moderate, _kick, _close })
        {
            button.FontSize = 13;
            button.Padding = 6;
        }
        _details.Add(_name);
        _details.Add(_mute);
        _details.Add(_moderate);
        _details.Add(_kick);
        _details.Add(_close);
        _portraitScroll = new ScrollView { Orientation = ScrollOrientation.Horizontal, HorizontalScrollBarVisibility = ScrollBarVisibility.Never, Content = _portraits, HeightRequest = 64 };
        Add(_heading);
        Add(_portraitScroll);
        Add(_details);
        var management = new VerticalStackLayout { Spacing = 6 };
        ManagementControls = management;
        management.Add(GameStyle.SectionTitle(L.Table_Spectator_Privacy, 20));
        foreach (var choice in new[] { (Ada.CY8bKbu2, L.Table_Spectator_Public), (Ada.CY8bKbub, L.Table_Spectator_Friends), (Ada.CY8bKbuh, L.Table_Spectator_Closed) })
            management.Add(GameStyle.Button(choice.Item2, Ada.CY8bKbu6 + choice.Item1, async () => await model.ManageSpectatorsAsync(Ada.CY8bKbud, null, choice.Item1)));
        Loaded += (_, _) =>
        {
            if (!_attached)
            {
                _attached = true;
                // Subscribes to both the model and its voice object, because speaking state and
                // microphone state live on the voice side.
                model.PropertyChanged += HandleViewModelChanged;
                model.Voice.PropertyChanged += HandleViewModelChanged;
            }
            Refresh();
        };
        Unloaded += (_, _) =>
        {
            _attached = false;
            _model.PropertyChanged -= HandleViewModelChanged;
            _model.Voice.PropertyChanged -= HandleViewModelChanged;
            // The actions are rebuilt by the next Refresh, because their dictionary is now empty.
            foreach (var action in _actions.Values) action.Dispose();
            _actions.Clear();
        };
        // Runs once before the control is loaded, so the initial visibility is right even with no
        // subscriptions yet.
        Refresh();
    }

    public View ManagementControls { get; }

    /// <summary>
    /// Whatever thread raises the change, Refresh always runs on the main thread.
    /// </summary>
    private void HandleViewModelChanged(object? _, System.ComponentModel.PropertyChangedEventArgs __) => MainThread.BeginInvokeOnMainThread(Refresh);

    private void SelectSpectator(Guid id)
    {
        _selected = id;
        _details.IsVisible = true;
        Refresh();
    }

    private void Refresh()
    {
        var binding = _model.Binding;
        var audience = binding.Audience;
        // The strip stays hidden while the model is unavailable. Otherwise it appears if anyone is
        // watching, the local user is a spectator, or the user can manage spectators.
        IsVisible = _model.IsAvailable && (audience.Count > 0 || binding.IsSpectator || _model.CanManageSpectators);
        ManagementControls.IsVisible = _model.CanManageSpectators;
        _heading.Text = binding.IsSpectator ? L.Table_Spectator_WatchingCount(audience.Count) : L.Table_Spectator_Count(audience.Count);
        _portraitScroll.IsVisible = audience.Count > 0;
        // Snapshots the departed ids with ToArray, because the loop removes entries from the
        // dictionary it enumerates.
        foreach (var id in _buttons.Keys.Where(id => !audience.Any(person => person.PlayerId == id)).ToArray())
        {
            // Moves focus to the heading before removing a focused button, so focus does not
            // vanish with it.
            if (_buttons[id].IsFocused) _heading.Focus();
            _portraits.Remove(_cards[id].Host);
            _cards.Remove(id);
            _buttons.Remove(id);
            if (_actions.Remove(id, out var actions)) actions.Dispose();
        }
        foreach (var person in audience)
        {
            if (!_buttons.TryGetValue(person.PlayerId, out var button))
            {
                var id = person.PlayerId;
                button = new Button
                {
                    WidthRequest = 48,
                    HeightRequest = 62,
                    FontSize = 10,
                    Padding = new Thickness(1, 36, 1, 1),
                    CornerRadius = 18,
                    BorderWidth = 2,
                    BackgroundColor = Color.FromArgb(Ada.CY8bKbuM),
                    TextColor = Colors.White,
                    AutomationId = Ada.CY8bKbuL + id.ToString(Ada.CY8bKbty)
                };
                // The portrait sits above the button inside a shared grid. The button's top
                // padding of 36 pushes its text below the 32-pixel image.
                var portrait = Pages.GrowthVisual.Art(Pages.GrowthVisual.AvatarArt(person.AvatarId), 32);
                portrait.VerticalOptions = LayoutOptions.Start;
                portrait.Margin = new Thickness(0, 4, 0, 0);
                var host = new Grid { WidthRequest = 48, HeightRequest = 62 };
                host.Add(button);
                host.Add(portrait);
                button.Clicked += (_, _) => SelectSpectator(id);
                _buttons[id] = button;
                _cards[id] = (host, portrait);
                _portraits.Add(host);
            }
            var speaking = _model.Voice.Peers.FirstOrDefault(peer => peer.PlayerId == person.PlayerId);
            var isViewer = person.PlayerId == binding.ViewerId;
            // Shows only the first word of the display name. For example, "Ann Lee" becomes "Ann".
            button.Text = isViewer ? L.Common_You : person.DisplayName.Split(' ')[0];
            _cards[person.PlayerId].Portrait.Source = Pages.GrowthVisual.AvatarArt(person.AvatarId);
            // The border is highlighted when the peer is speaking, or when this card is the local
            // viewer and the viewer's microphone is on.
            button.BorderColor = speaking?.Speaking == true || isViewer && _model.Voice.MicrophoneEnabled ? Color.FromArgb(Ada.CY8bKbuN) : Color.FromArgb(Ada.CY8bKbuJ);
            // For example, a spectator with the mic allowed who is not the viewer and has no voice
            // peer reads as watching. Any spectator whose microphone is not allowed reads as mic
            // disabled.
            var state = person.MicrophoneAllowed
                ? isViewer ? _model.Voice.MicrophoneEnabled ? L.Table_Voice_PeerLive : L.Table_Spectator_MicOff : speaking?.StateText ?? L.Table_Spectator_Watching
                : L.Table_Spectator_MicDisabled;
            SemanticProperties.SetDescription(button, L.Table_Spectator_Description(person.DisplayName, state));
            if (!_actions.ContainsKey(person.PlayerId))
            {
                // Registers an options accessibility action that opens the details panel. It is
                // created once per spectator and disposed on departure or unload.
                _actions[person.PlayerId] = new PieceAccessibilityActions(button, [(L.Table_Spectator_Options, () =>
                {
                    SelectSpectator(person.PlayerId);
                    return true;
                })]);
            }
        }
        var selected = audience.FirstOrDefault(person => person.PlayerId == _selected);
        _name.Text = selected?.DisplayName ?? L.Table_Spectator_Select;
        var selectedPeer = _model.Voice.Peers.FirstOrDefault(peer => peer.PlayerId == _selected);
        _mute.IsVisible = selectedPeer is not null;
        _mute.Text = selectedPeer?.MuteText ?? L.Table_Spectator_Mute;
        // Moderation and kick require both management rights and a selected spectator who is still
        // in the audience.
        _moderate.IsVisible = _kick.IsVisible = _model.CanManageSpectators && selected is not null;
        _moderate.Text = selected?.MicrophoneAllowed == true ? L.Table_Spectator_MuteEveryone : L.Table_Spectator_AllowMic;
    }
}
