/*
 * Builds a table's communication panel: a header with an options toggle and a close button above a
 * scrollable body of reaction, status, chat, voice and social controls, or only the body when
 * embedded in a host. Most controls bind to the TableCommunicationViewModel set as BindingContext,
 * while the panel keeps its own expanded and invitation-picker state. Expanding, collapsing,
 * switching to the picker, size changes and Status changes all call Measure, which sizes the
 * scroll viewport to its content up to a cap based on the window. Collapse and TryCollapse let
 * back navigation close one level at a time.
 */
using Alsatix.AccessibilityLab.Services;
using System.Threading.Tasks;
using Alsatix.Contracts;
using Alsatix.Presentation;
using Alsatix.Presentation.ViewModels;
using Alsatix.Presentation.Services;

namespace Alsatix.AccessibilityLab.Controls;

public sealed class TableCommunicationPanel : ContentView
{
    /// <summary>
    /// Holds every section except the invitation picker, which shares the same grid cell, so
    /// SetInvitationPicker can swap between the two by hiding this stack.
    /// </summary>
    readonly VerticalStackLayout _body = new()
    {
        Spacing = 6,
        Behaviors = { new LanguageDirectionBehavior() },
    };
    readonly ScrollView _viewport = new();
    /// <summary>
    /// When true there is no header or viewport: Content is the bare grid, Measure does nothing,
    /// the panel starts expanded and reveals go to RevealRequested.
    /// </summary>
    readonly bool _embedded;
    /// <summary>
    /// Guards against re-entry, since setting HeightRequest can raise SizeChanged, which calls
    /// Measure again.
    /// </summary>
    bool _measuring;
    bool _expanded;
    readonly Button _toggle;
    readonly Button _close;
    readonly TableChatPanel _chat;
    readonly BotVoicePanel _botVoice;
    readonly TableSocialActions _social;
    /// <summary>
    /// Raised only when embedded, so the host can bring the given view into sight.
    /// </summary>
    public event Action<View>? RevealRequested;
    /// <summary>
    /// True while the invitation picker replaces the body; it decides what Measure measures and
    /// makes Collapse close the picker first.
    /// </summary>
    bool _showingInvitations;
    public bool IsExpanded => _expanded;
    readonly ChatMessageSound _messageSound = new();
    public Button Microphone { get; }
    public event Action? Collapsed;

    void Add(View v) => _body.Add(v);

    public TableCommunicationPanel(TableCommunicationViewModel model, bool embedded = false, bool showMicrophone = true)
    {
        _embedded = embedded;
        BindingContext = model;
        LiveLanguage.BindFlowDirection(this);
        // When the panel is expanded the toggle goes through Collapse, so with the invitation
        // picker open it only returns to the table options.
        _toggle = GameStyle.Button(Alsatix.Localization.L.Table_Options, "ToggleExpandBindable", () =>
        {
            if (_expanded) Collapse(); else SetExpanded(true);
        }, true, false, false);
        _close = GameStyle.Button(Alsatix.Localization.L.Common_Close, "CloseCommand", () => Collapse(), true, false, false);
        // A 48-wide close button plus the header's 8 column spacing gives the 56 that Measure
        // reserves beside the toggle.
        _close.WidthRequest = 48;
        _close.MinimumHeightRequest = 48;
        _close.Padding = 0;
        SemanticProperties.SetDescription(_close, Alsatix.Localization.L.Table_CloseAndReturn);
        var header = new Grid { ColumnSpacing = 8 };
        header.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
        header.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        header.Add(_toggle);
        header.Add(_close, 1, 0);
        var content = new Grid();
        content.Add(_body);

        if (embedded)
        {
            Content = content;
        }
        else
        {
            _viewport.Content = content;
            Content = new VerticalStackLayout { Spacing = 0, Children = { header, _viewport } };
        }

        var actions = new HorizontalStackLayout { Spacing = 8, HorizontalOptions = LayoutOptions.Center };
        var voice = new TableVoicePanel(model.Voice, showMicrophone);
        Microphone = voice.Microphone;
        var emotes = GameStyle.IconButton("\xE116", Alsatix.Localization.L.Table_Reactions, "\uE40A", () => { }, true);
        emotes.SetBinding(VisualElement.IsVisibleProperty, "ReactionsAvailable");
        actions.Add(voice);
        actions.Add(emotes);
        Add(actions);

        var picker = new Grid { RowSpacing = 6, ColumnSpacing = 2, HorizontalOptions = LayoutOptions.Center };
        for (var i = 0; i < 4; i++) picker.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        for (var i = 0; i < 3; i++) picker.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        Button? firstReaction = null;
        // Reactions are laid out four per row: index 5 lands in column 1, row 1 (5 % 4, 5 / 4).
        foreach (var (choice, index) in TableCommunicationViewModel.Choices.Select((c, i) => (c, i)))
        {
            var button = GameStyle.IconButton($"\uE40A{choice.Code}\uEA6C", Alsatix.Localization.L.Table_ReactionSend(choice.Label), "\uE1BB" + choice.Code, () => { }, false);
            // After sending, focus returns to the emotes button only if the panel is still
            // expanded and that button can take focus.
            button.Clicked += async (_, _) =>
            {
                await model.SendReactionAsync(choice.Code);
                if (_expanded && emotes.IsVisible && emotes.IsEnabled) emotes.Focus();
            };
            if (TableReactions.RequiresJoy(choice.Code))
                button.SetBinding(VisualElement.IsVisibleProperty, nameof(TableCommunicationViewModel.JoyStickers));
            button.SetBinding(VisualElement.IsEnabledProperty, nameof(TableCommunicationViewModel.CanSend));
            picker.Add(button, index % 4, index / 4);
            firstReaction ??= button;
        }

        picker.SetBinding(VisualElement.IsVisibleProperty, "ShowPicker");
        Add(picker);
        emotes.Clicked += async (_, _) =>
        {
            // When the picker cannot be toggled, the reason is spoken instead: the model's Status,
            // or a generic busy message when Status is blank.
            if (!model.TogglePickerCommand.CanExecute(null))
            {
                SemanticScreenReader.Default.Announce(string.IsNullOrWhiteSpace(model.Status) ? Alsatix.Localization.L.Table_ReactionBusy : model.Status);
                return;
            }
            model.TogglePickerCommand.Execute(null);
            // Nothing needs revealing when this press closed the picker.
            if (!model.ShowPicker) return;

            // The popup is part of normal vertical flow. Give one layout
            // pass, then measure and reveal it before keyboard focus.
            await Task.Yield();
            Measure();
            await RevealAsync(picker);
            firstReaction?.Focus();
        };

        var status = new HorizontalStackLayout { Spacing = 6, HorizontalOptions = LayoutOptions.Center };
        status.SetBinding(VisualElement.IsVisibleProperty, "ProgressAvailable");
        var image = new Image { WidthRequest = 36, HeightRequest = 36 };
        AutomationProperties.SetIsInAccessibleTree(image, false);
        image.SetBinding(Image.SourceProperty, "ProgressAvatar");
        var text = GameStyle.Label("", 14, GameStyle.OnFelt, true);
        LiveLanguage.SetLocalizedBinding(text, Label.TextProperty, "PlayerProgress");
        status.Add(image);
        status.Add(text);
        Add(status);

        var retry = GameStyle.Button(Alsatix.Localization.L.Table_ReactionCheck, "RetryReactionBindable", () => { }, true, false, false);
        retry.Command = model.RetryReactionCommand;
        retry.SetBinding(VisualElement.IsVisibleProperty, nameof(TableCommunicationViewModel.ShowRetry));
        Add(retry);

        Add(new CouncilCarryPanel(model.Voice));
        var speechAndSounds = new SpectatorStrip(model);
        Add(speechAndSounds);
        _chat = new TableChatPanel(model);
        Add(_chat);
        _botVoice = new BotVoicePanel(model);
        Add(_botVoice);
        _social = new TableSocialActions(model, SetInvitationPicker);
        Add(_social);
        // The picker's size changes only matter while it is the group that Measure measures.
        _social.InvitationPicker.SizeChanged += (_, _) =>
        {
            if (_showingInvitations) Measure();
        };
        // Placed in the content grid rather than the body, so the picker stays visible when
        // SetInvitationPicker hides the body; the wrapping surface follows the picker's own
        // ShowSocialOptions.
        content.Add(GameStyle.Surface(_social.InvitationPicker, null, 12));
        _social.InvitationPicker.Parent!.SetBinding(IsVisibleProperty, new Binding("ShowSocialOptions", source: _social.InvitationPicker));
        var socialStatus = GameStyle.Label("", 14, GameStyle.OnFelt, false);
        LiveLanguage.SetLocalizedBinding(socialStatus, Label.TextProperty, nameof(TableCommunicationViewModel.Status));
        socialStatus.SetBinding(IsVisibleProperty, nameof(TableCommunicationViewModel.ShowStatus));
        Add(socialStatus);
        var socialSpeech = GameStyle.Button(Alsatix.Localization.L.Table_SocialSpeechOff, "SocialSpeechLabel", () => { }, true, false, false);
        socialSpeech.Clicked += (_, _) =>
        {
            // The button text names what the next press does, so while announcing is on it offers
            // to turn it off. Turning it off also calls FlushSocial on the current interaction
            // session, if there is one.
            model.AnnounceSocial = !model.AnnounceSocial;
            socialSpeech.Text = model.AnnounceSocial ? Alsatix.Localization.L.Table_SocialSpeechOff : Alsatix.Localization.L.Table_SocialSpeechOn;

            if (!model.AnnounceSocial)
            {
                GameInteractionSession.Current?.FlushSocial();
            }
        };

        var tableOptions = new VerticalStackLayout { Spacing = 12 };
        tableOptions.Children.Add(voice.ParticipantControls);
        tableOptions.Children.Add(socialSpeech);
        tableOptions.Children.Add(speechAndSounds.ManagementControls);

        Add(new GameOptionsSection(Alsatix.Localization.L.Table_ParticipantAudio, "\uE1F3", tableOptions));
        // SpectatorNotice is static, so removing it first leaves a single subscription on the
        // model however many panels are built on it. It is attached here rather than on Loaded,
        // and Unloaded does not remove it.
        model.SpectatorNoticeRequested -= SpectatorNotice;
        model.SpectatorNoticeRequested += SpectatorNotice;
        Loaded += (_, _) =>
        {
            // Each remove-then-add pair keeps repeated Loaded events from stacking duplicate
            // handlers.
            model.SocialAnnouncementRequested -= SocialNotice;
            model.SocialAnnouncementRequested += SocialNotice;
            model.PropertyChanged -= ModelPropertyChanged;
            model.PropertyChanged += ModelPropertyChanged;
            _messageSound.Activate();
            model.SocialSoundRequested -= SocialSoundSession.Play;
            model.SocialSoundRequested += SocialSoundSession.Play;
            model.ChatMessageReceived -= ChatMessageReceived;
            model.ChatMessageReceived += ChatMessageReceived;
            // Measures here because Measure returns early until a Handler exists.
            Measure();
        };
        Unloaded += (_, _) =>
        {
            // Detaches what Loaded attached, so an unloaded panel neither plays chat sounds nor
            // reacts to model changes.
            model.SocialAnnouncementRequested -= SocialNotice;
            model.PropertyChanged -= ModelPropertyChanged;
            model.ChatMessageReceived -= ChatMessageReceived;
            _messageSound.Deactivate();
            model.SocialSoundRequested -= SocialSoundSession.Play;
        };
        SizeChanged += (_, _) => Measure();
        _body.SizeChanged += (_, _) => Measure();
        // Embedded panels start expanded; others start collapsed, with the viewport and close
        // button hidden.
        SetExpanded(embedded);
    }

    /// <summary>
    /// Sets the viewport height and the panel's HeightRequest to toggle height plus viewport
    /// height. When collapsed the viewport is 0, so only the header remains.
    /// </summary>
    void Measure()
    {
        if (_embedded || _measuring || Handler is null || _toggle is not IView _toggleView) return;
        _measuring = true;
        try
        {
            // Falls back to 320 before the first layout gives a width.
            var width = Width > 0 ? Width : 320;
            var closeSpace = _expanded ? 56 : 0;
            // At least 48 tall, measured in the width left beside the close button.
            var toggleHeight = Math.Max(48, _toggleView.Measure(Math.Max(1, width - closeSpace), double.PositiveInfinity).Height);
            // Limit the scrollable body to about 40% of the window, kept
            // between 120 and 320, so the options do not spill far
            // off-screen; the rest scrolls inside the viewport.
            // Measure whichever group is actually showing: the invitation
            // picker when it is open, everything else when the table options
            // are.
            var fullHeight = _expanded ? (_showingInvitations ? (IView)_social.InvitationPicker : _body).Measure(width, double.PositiveInfinity).Height : 0;
            // Example: a 720-high window gives 288; 1000 gives 400, clamped to 320; 250 gives 100,
            // raised to 120; with no window, 720 is assumed.
            var bodyCap = Math.Clamp((Window?.Height ?? 720) * 0.40, 120, 320);
            // Math.Max(1, ...) keeps an expanded viewport from shrinking to zero height when its
            // content measures empty.
            var viewportHeight = _expanded ? Math.Min(Math.Max(1, fullHeight), bodyCap) : 0;
            _viewport.HeightRequest = viewportHeight;
            var height = toggleHeight + viewportHeight;
            // The half-unit tolerance avoids setting the same height again and starting another
            // round of size changes.
            if (Math.Abs(HeightRequest - height) > .5) HeightRequest = height;
        }
        finally
        {
            _measuring = false;
        }
    }

    /// <summary>
    /// A null target scrolls the viewport back to the top without animation.
    /// </summary>
    Task RevealAsync(View? target)
    {
        if (_embedded)
        {
            RevealRequested?.Invoke(target!);
            return Task.CompletedTask;
        }
        if (target is null) return _viewport.ScrollToAsync(0, 0, animated: false);
        return _viewport.ScrollToAsync(target, ScrollToPosition.MakeVisible, animated: true);
    }

    /// <summary>
    /// Closes the invitation picker, chat and bot voice editor, leaving the expanded state and
    /// focus unchanged.
    /// </summary>
    public void Reset()
    {
        _social.CloseInvitations();
        _chat.CloseChat();
        _botVoice.CloseEditor();
    }

    /// <summary>
    /// Model events are passed through the main thread before touching UI; if there is no top bar
    /// or session, the text is dropped.
    /// </summary>
    static void SpectatorNotice(string text) =>
        MainThread.BeginInvokeOnMainThread(() => TableTopBar.Current?.ShowNotice(text, 5000));

    static void SocialNotice(string text) =>
        MainThread.BeginInvokeOnMainThread(() => GameInteractionSession.Current?.AnnounceSocial(text));

    /// <summary>
    /// The sound plays only if the bound model reports chat as available at the moment the main
    /// thread runs this.
    /// </summary>
    void ChatMessageReceived() => MainThread.BeginInvokeOnMainThread(() =>
    {
        if (BindingContext is TableCommunicationViewModel model && model.ChatAvailable)
            _messageSound.Play();
    });

    void ModelPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // The invitation picker is closed as soon as the model stops being available.
        if (_showingInvitations && sender is TableCommunicationViewModel model && !model.IsAvailable) _social.CloseInvitations();
        // A new Status can change the status label's text and visibility, and with them the body's
        // height.
        if (e.PropertyName == nameof(TableCommunicationViewModel.Status)) Measure();
    }

    void SetExpanded(bool expanded)
    {
        _expanded = expanded;
        _viewport.IsVisible = expanded;
        _close.IsVisible = expanded;
        // Screen readers hear whether the options are open, since the toggle's text does not
        // change.
        SemanticProperties.SetDescription(_toggle, expanded ? Alsatix.Localization.L.Table_OptionsExpanded : Alsatix.Localization.L.Table_OptionsCollapsed);
        Measure();
    }

    /// <summary>
    /// Returns true when it closed a level: the invitation picker first, otherwise the expanded
    /// options. Returns false when embedded or already collapsed, leaving back handling to the
    /// caller.
    /// </summary>
    public bool Collapse()
    {
        // Contextual friend and invitation options first return from the
        // invitation picker to the main table options.
        if (_social.CloseInvitations()) return true;
        if (_embedded || !_expanded) return false;
        _chat.CloseChat();
        _botVoice.CloseEditor();
        SetExpanded(false);
        // Focus moves to the toggle because the controls that may have had focus are now hidden.
        _toggle.Focus();
        Collapsed?.Invoke();
        return true;
    }

    // Only the first sheet or panel found is closed, so one request
    // collapses one level.
    public static bool TryCollapse(IVisualTreeElement root)
    {
        // A sheet or panel ends the search within its own subtree whatever it returns; on false
        // the parent's loop goes on to its next sibling.
        if (root is TableOptionsSheet sheet) return sheet.TryClose();
        if (root is TableCommunicationPanel panel) return panel.Collapse();
        foreach (var child in root.GetVisualChildren())
        {
            if (TryCollapse(child)) return true;
        }
        return false;
    }

    /// <summary>
    /// Called by TableSocialActions when the invitation picker opens or closes. It swaps the body
    /// for the picker and relabels the toggle and close button for returning, then remeasures and
    /// scrolls to the top.
    /// </summary>
    void SetInvitationPicker(bool show)
    {
        _showingInvitations = show;
        _body.IsVisible = !show;
        _toggle.Text = show ? Alsatix.Localization.L.Table_ReturnOptions : Alsatix.Localization.L.Table_Options;
        SemanticProperties.SetDescription(_toggle, show ? Alsatix.Localization.L.Table_ReturnFromInvite : Alsatix.Localization.L.Table_OptionsExpanded);
        SemanticProperties.SetDescription(_close, show ? Alsatix.Localization.L.Table_CloseInvite : Alsatix.Localization.L.Table_CloseAndReturn);
        Measure();
        _ = RevealAsync(null);
    }
}
