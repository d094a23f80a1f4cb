/*
 * Builds a settings screen that links to account and app pages and edits preferences and
 * accessibility options in place. The constructor lays the screen out as a column of surfaces, one
 * section at a time. Most controls read their starting value from a static settings holder and
 * write back as soon as they change, with no save step. The language section keeps its state in
 * locals captured by closures, and the page holds only the _languageChanged hook and the
 * _languageLife token source. OnAppearing creates a fresh token source and subscribes to
 * LanguageSettings.Changed, and OnDisappearing cancels and clears it, so any async language work
 * that finishes after the page is left finds a different or null source and drops its result.
 */
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Layouts;
using Alsatix.AccessibilityLab.Controls;
using Alsatix.AccessibilityLab.Services;
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.Presentation.Services;
using Alsatix.Presentation.ViewModels;

namespace Alsatix.AccessibilityLab.Pages;

public sealed class SettingsPage : ClubPage
{
    /// <summary>
    /// Polls or shows server latency only while the page is visible: OnAppearing calls Activate and
    /// OnDisappearing calls Deactivate.
    /// </summary>
    private readonly ServerLatencyPanel _latency = new();
    private readonly Label _accountName = GameStyle.Label(string.Empty, 20, GameStyle.Ink, true);
    private readonly Label _accountInfo = GameStyle.Label(string.Empty, 16, GameStyle.Muted);
    /// <summary>
    /// Serves as the binding context; OnAppearing enters it and OnDisappearing leaves it.
    /// </summary>
    private readonly ProfileViewModel _viewModel;
    /// <summary>
    /// Non-null only between OnAppearing and OnDisappearing, and a new instance is created on each
    /// appearance. Language handlers capture it before awaiting and compare references afterwards,
    /// so work started during an earlier visit is discarded. It is null before the first
    /// appearance, so picker changes made then are ignored.
    /// </summary>
    private CancellationTokenSource? _languageLife;
    /// <summary>
    /// Assigned once by BuildLanguage and closes over that section's local state; runs on each
    /// appearance and on each queued LanguageSettings change.
    /// </summary>
    private Action? _languageChanged;

    public SettingsPage() : base(L.Navigation_Settings)
    {
        // The view model receives a delegate that queues work on the UI thread.
        _viewModel = new ProfileViewModel(OnlineServices.Current, MainThread.BeginInvokeOnMainThread);
        BindingContext = _viewModel;
        LiveLanguage.Set(_accountName, Label.TextProperty, UiText.ProfileDetails);
        LiveLanguage.Set(_accountInfo, Label.TextProperty, UiText.ProfileInfo);
        Body.Add(GameStyle.Title(L.Settings_Title));
        VerticalStackLayout account = new() { Spacing = 12 };
        account.Add(_accountName);
        account.Add(_accountInfo);
        account.Add(GameStyle.Button(L.Settings_Account, UiText.Account, OpenAccount, false));
        Body.Add(GameStyle.Surface(account));
        Body.Add(GameStyle.Button(L.Settings_Security, UiText.AccountSecurity, OpenSecurity));
        Body.Add(GameStyle.Button(L.Settings_Privacy, UiText.PrivacyPage, OpenPrivacy));
        Body.Add(GameStyle.Button(L.Blocked_Title, UiText.BlockedTitle, OpenBlocked));
        Body.Add(GameStyle.Button(L.Notifications_Title, UiText.NotificationSettings, OpenNotifications));
        Body.Add(GameStyle.Button(L.Settings_Share, UiText.ShareApplication, static async () => await ShareAsync()));
        Body.Add(GameStyle.Button(L.Settings_About, UiText.AboutPage, OpenAbout));
        // Called at this point so that the language section sits between the About button and the
        // latency panel in Body's order.
        BuildLanguage();
        Body.Add(_latency);
        Body.Add(GameStyle.Button(L.WindowsUpdate_Check, UiText.FooterCheckUpdates, CheckWindowsUpdate));
        VerticalStackLayout keyboard = new() { Spacing = 12 };
        keyboard.Add(GameStyle.SectionTitle(L.WindowsKeyboard_SettingsTitle));
        keyboard.Add(GameStyle.Label(L.WindowsKeyboard_LettersDescription, 17, GameStyle.Muted));
        // The switch starts from the stored value, and Toggled writes each flip straight back.
        Switch tableLetters = new() { IsToggled = WindowsKeyboardSettings.TableLetters, AutomationId = UiText.WindowsKeyboardLettersSwitch };
        SemanticProperties.SetDescription(tableLetters, L.WindowsKeyboard_LettersSwitch);
        tableLetters.Toggled += static (_, e) => WindowsKeyboardSettings.TableLetters = e.Value;
        // Every switch row uses this layout: the label takes the star column and fills the
        // remaining width, and the switch keeps its natural size in the auto column.
        Grid keyboardSwitch = new()
        {
            ColumnDefinitions = { new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Auto) }
        };
        keyboardSwitch.Add(GameStyle.Label(L.WindowsKeyboard_LettersSwitch, 17, null, false), 0, 0);
        keyboardSwitch.Add(tableLetters, 1, 0);
        keyboard.Add(keyboardSwitch);
        Body.Add(GameStyle.Surface(keyboard));
        VerticalStackLayout appearance = new() { Spacing = 12 };
        appearance.Add(GameStyle.SectionTitle(L.Settings_Appearance_Title));
        appearance.Add(GameStyle.Label(L.Settings_Appearance_Description, 17, GameStyle.Muted));
        // The item order is the index contract with AppearanceSettings: SelectedIndex is read from
        // it, and the raw picker index is passed back to Select.
        Picker theme = new()
        {
            Title = L.Settings_Appearance_Picker,
            AutomationId = UiText.AppearanceTheme,
            ItemsSource = new[] { L.Settings_FollowDevice, L.Settings_Appearance_Light, L.Settings_Appearance_Dark },
            SelectedIndex = AppearanceSettings.SelectedIndex,
            HorizontalOptions = LayoutOptions.Fill
        };
        SemanticProperties.SetDescription(theme, L.Settings_Appearance_Picker);
        SemanticProperties.SetHint(theme, L.Settings_Appearance_Hint);
        // This handler captures theme, so it cannot be static. It is attached after the
        // initializer has set SelectedIndex, so building the picker does not call Select.
        theme.SelectedIndexChanged += (_, _) => AppearanceSettings.Select(theme.SelectedIndex);
        appearance.Add(theme);
        Body.Add(GameStyle.Surface(appearance));
        VerticalStackLayout music = new() { Spacing = 12 };
        music.Add(GameStyle.SectionTitle(L.Settings_Music_Title));
        Switch backgroundMusic = new()
        {
            IsToggled = BackgroundMusicSession.Enabled,
            AutomationId = UiText.BackgroundMusicSwitch
        };
        SemanticProperties.SetDescription(backgroundMusic, L.Settings_Music_Accessible);
        backgroundMusic.Toggled += static (_, e) => BackgroundMusicSession.Enabled = e.Value;
        Grid musicSwitch = new()
        {
            ColumnDefinitions = { new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Auto) }
        };
        musicSwitch.Add(GameStyle.Label(L.Settings_Music_Switch, 17, GameStyle.Ink), 0, 0);
        musicSwitch.Add(backgroundMusic, 1, 0);
        music.Add(musicSwitch);
        music.Add(GameStyle.Label(L.Settings_Music_Description, 17, GameStyle.Muted));
        Body.Add(GameStyle.Surface(music));
        VerticalStackLayout effects = new() { Spacing = 12 };
        effects.Add(GameStyle.SectionTitle(L.Settings_Effects_Title));
        Switch soundEffects = new()
        {
            IsToggled = Preferences.Default.Get(GameSoundEffects.EnabledKey, true),
            AutomationId = UiText.SoundEffectsSwitch
        };
        SemanticProperties.SetDescription(soundEffects, L.Settings_Effects_Accessible);
        soundEffects.Toggled += static (_, e) => GameSoundEffects.Set(GameSoundEffects.EnabledKey, e.Value);
        Grid effectSwitch = new()
        {
            ColumnDefinitions = { new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Auto) }
        };
        effectSwitch.Add(GameStyle.Label(L.Settings_Effects_Switch, 17, GameStyle.Ink), 0, 0);
        effectSwitch.Add(soundEffects, 1, 0);
        effects.Add(effectSwitch);
        effects.Add(GameStyle.Label(L.Settings_Effects_Description, 17, GameStyle.Muted));
        Body.Add(GameStyle.Surface(effects));
        // On devices without haptic support the whole section is left out, so no switch exists
        // there to change HapticPreferences.
        if (HapticPreferences.Supported)
        {
            VerticalStackLayout haptics = new() { Spacing = 12 };
            haptics.Add(GameStyle.SectionTitle(L.Settings_Haptics_Title));
            Switch hapticFeedback = new()
            {
                IsToggled = HapticPreferences.Enabled,
                AutomationId = UiText.HapticFeedbackSwitch
            };
            SemanticProperties.SetDescription(hapticFeedback, L.Settings_Haptics_Switch);
            // Turning the switch on stores the setting and then calls Shake at once, so the change
            // can be felt; turning it off only stores it.
            hapticFeedback.Toggled += static (_, e) =>
            {
                HapticPreferences.Enabled = e.Value;
                if (e.Value)
                {
                    HapticPreferences.Shake(120);
                }
            };
            Grid hapticSwitch = new()
            {
                ColumnDefinitions = { new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Auto) }
            };
            hapticSwitch.Add(GameStyle.Label(L.Settings_Haptics_Switch, 17, GameStyle.Ink), 0, 0);
            hapticSwitch.Add(hapticFeedback, 1, 0);
            haptics.Add(hapticSwitch);
            haptics.Add(GameStyle.Label(L.Settings_Haptics_Description, 17, GameStyle.Muted));
            Body.Add(GameStyle.Surface(haptics));
        }
        VerticalStackLayout motion = new() { Spacing = 12 };
        motion.Add(GameStyle.SectionTitle(L.Settings_Motion_Title));
        Switch reducedMotion = new() { IsToggled = GameMotionPreferences.Requested, AutomationId = UiText.ReducedMotionSwitch };
        SemanticProperties.SetDescription(reducedMotion, L.Settings_Motion_Switch);
        reducedMotion.Toggled += static (_, e) => GameMotionPreferences.Requested = e.Value;
        Grid motionSwitch = new()
        {
            ColumnDefinitions = { new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Auto) }
        };
        motionSwitch.Add(GameStyle.Label(L.Settings_Motion_Switch, 17, GameStyle.Ink), 0, 0);
        motionSwitch.Add(reducedMotion, 1, 0);
        motion.Add(motionSwitch);
        motion.Add(GameStyle.Label(L.Settings_Motion_Description, 17, GameStyle.Muted));
        Body.Add(GameStyle.Surface(motion));
        VerticalStackLayout sounds = new() { Spacing = 12 };
        sounds.Add(GameStyle.SectionTitle(L.Settings_SocialSounds_Title));
        Switch socialSounds = new()
        {
            IsToggled = SocialSoundSession.Enabled,
            AutomationId = UiText.SocialSoundsSwitch
        };
        SemanticProperties.SetDescription(socialSounds, L.Settings_SocialSounds_Switch);
        socialSounds.Toggled += static (_, e) => SocialSoundSession.Enabled = e.Value;
        // Unlike the other switches, this one is added without a label row and relies on its
        // semantic description for a name.
        sounds.Add(socialSounds);
        sounds.Add(GameStyle.Button(L.Settings_SocialSounds_Library, UiText.SocialSoundLibrary, OpenSoundLibrary));
        sounds.Add(GameStyle.Label(L.Settings_SocialSounds_Description, 17, GameStyle.Muted));
        Body.Add(GameStyle.Surface(sounds));
        VerticalStackLayout botVoice = new() { Spacing = 12 };
        botVoice.Add(GameStyle.SectionTitle(L.Settings_BotVoice_Title));
        Switch speakBots = new()
        {
            IsToggled = BotVoicePreferences.Speak,
            AutomationId = UiText.BotVoiceSwitch
        };
        SemanticProperties.SetDescription(speakBots, L.Settings_BotVoice_Accessible);
        speakBots.Toggled += static (_, e) => BotVoicePreferences.Speak = e.Value;
        Grid botVoiceSwitch = new()
        {
            ColumnDefinitions = { new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Auto) }
        };
        botVoiceSwitch.Add(GameStyle.Label(L.Settings_BotVoice_Switch, 17, GameStyle.Ink), 0, 0);
        botVoiceSwitch.Add(speakBots, 1, 0);
        botVoice.Add(botVoiceSwitch);
        botVoice.Add(GameStyle.Label(L.Settings_BotVoice_Description, 17, GameStyle.Muted));
        // Clears bot-voice consent only for the player who is signed in right now. If there is no
        // player, the tap does nothing and gives no feedback.
        Button revoke = GameStyle.Button(L.Settings_BotVoice_Revoke, UiText.BotVoiceRevoke,
            static () =>
            {
                AccountProfile? profile = OnlineServices.Current.Player;
                if (profile is not null)
                {
                    BotVoicePreferences.SetConsent(profile.PlayerId, false);
                }
            });
        botVoice.Add(revoke);
        Body.Add(GameStyle.Surface(botVoice));
        VerticalStackLayout identity = new() { Spacing = 12 };
        identity.Add(GameStyle.SectionTitle(L.Settings_Identity_Title));
        identity.Add(GameStyle.Label(L.Settings_Identity_Label, 17, null, true));
        // Index 0 means names and index 1 means colours; this maps onto the boolean
        // ReadingSettings.PlayerColours.
        Picker playerIdentity = new()
        {
            Title = L.Settings_Identity_Picker,
            AutomationId = UiText.PlayerIdentity,
            MinimumHeightRequest = 50,
            ItemsSource = new[] { L.Settings_Identity_Name, L.Settings_Identity_Colour },
            SelectedIndex = ReadingSettings.PlayerColours ? 1 : 0
        };
        SemanticProperties.SetDescription(playerIdentity, L.Settings_Identity_Accessible);
        playerIdentity.SelectedIndexChanged += (_, _) =>
        {
            // SelectedIndex can be -1 when nothing is selected; this guard stops that from being
            // stored as false.
            if (playerIdentity.SelectedIndex >= 0)
            {
                ReadingSettings.PlayerColours = playerIdentity.SelectedIndex == 1;
            }
        };
        identity.Add(playerIdentity);
        identity.Add(GameStyle.Label(L.Settings_Identity_Description, 15, GameStyle.Muted));
        // The flag is read when the button is tapped, so the announcement always matches the
        // current picker choice.
        identity.Add(GameStyle.Button(L.Settings_Identity_Preview, UiText.PlayerIdentityPreview,
            static () => SemanticScreenReader.Default.Announce(ReadingSettings.PlayerColours
                ? L.Settings_Identity_ColourExample
                : L.Settings_Identity_NameExample)));
        Body.Add(GameStyle.Surface(identity));
        VerticalStackLayout speech = new() { Spacing = 12 };
        speech.Add(GameStyle.SectionTitle(L.Settings_Numbers_Title));
        speech.Add(GameStyle.Label(L.Settings_Numbers_Description, 17, GameStyle.Muted));
        // Each call appends a bold title label and then a picker to speech, so the order of the
        // calls sets the layout. Index 1 means Persian, and change receives true only for that
        // index. The picker is returned so the reset button can move it back.
        Picker BuildNumberPicker(string title, string automationId, bool persian, Action<bool> change)
        {
            speech.Add(GameStyle.Label(title, 17, null, true));
            Picker picker = new()
            {
                Title = title,
                AutomationId = automationId,
                MinimumHeightRequest = 50,
                ItemsSource = new[] { L.Settings_Numbers_Standard, L.Settings_Numbers_Persian },
                SelectedIndex = persian ? 1 : 0
            };
            SemanticProperties.SetDescription(picker, title);
            picker.SelectedIndexChanged += (_, _) =>
            {
                if (picker.SelectedIndex >= 0)
                {
                    change(picker.SelectedIndex == 1);
                }
            };
            speech.Add(picker);
            return picker;
        }
        Picker dominoSpeech = BuildNumberPicker(L.Settings_Numbers_Domino, UiText.PersianDomino,
            ReadingSettings.PersianDomino,
            value => ReadingSettings.PersianDomino = value);
        Picker diceSpeech = BuildNumberPicker(L.Settings_Numbers_Dice, UiText.PersianDice,
            ReadingSettings.PersianDice,
            value => ReadingSettings.PersianDice = value);
        speech.Add(GameStyle.Label(L.Settings_Numbers_Glossary, 17, GameStyle.Muted));
        speech.Add(GameStyle.Label(L.Settings_Numbers_VoiceNote, 17, GameStyle.Muted));
        speech.Add(GameStyle.Label(L.Settings_Numbers_Order, 17, GameStyle.Muted));
        // Reads out a sample domino pair (3, 2) and the dice faces 1 to 6 using the current
        // settings. In right-to-left languages the faces are joined with the localized list
        // separator, otherwise with ", ".
        speech.Add(GameStyle.Button(L.Settings_Numbers_Preview, UiText.PersianNumberPreview,
            () => SemanticScreenReader.Default.Announce(L.Settings_Numbers_Example(
                GameNumberSpeech.DominoPair(3, 2), string.Join(UiText.IsRightToLeft ? L.Common_ListSeparator : ", ",
                    Enumerable.Range(1, 6).Select(GameNumberSpeech.Dice))))));
        // Stores the standard setting first and then moves both pickers to index 0. Moving a
        // picker that was at 1 raises its handler, which writes false a second time with no
        // further effect.
        speech.Add(GameStyle.Button(L.Settings_Numbers_Reset, UiText.PersianNumberReset, () =>
        {
            const bool standardDigits = false;
            ReadingSettings.PersianDice = standardDigits;
            ReadingSettings.PersianDomino = standardDigits;
            // The chained assignment sets diceSpeech first and then dominoSpeech.
            dominoSpeech.SelectedIndex = diceSpeech.SelectedIndex = 0;
            SemanticScreenReader.Default.Announce(L.Settings_Numbers_ResetDone);
        }));
        Body.Add(GameStyle.Surface(speech));
        VerticalStackLayout help = new() { Spacing = 12 };
        help.Add(GameStyle.SectionTitle(L.Settings_Help_Title));
        help.Add(GameStyle.Label(L.Settings_Help_Description, 17, GameStyle.Muted));
        help.Add(GameStyle.Button(L.Settings_Help_Open, UiText.OpenHelp, OpenHelp));
        Body.Add(GameStyle.Surface(help));
        VerticalStackLayout diagnostics = new() { Spacing = 12 };
        diagnostics.Add(GameStyle.SectionTitle(L.Settings_Diagnostics_Title));
        diagnostics.Add(GameStyle.Label(L.Settings_Diagnostics_Description, 17, GameStyle.Muted));
        diagnostics.Add(GameStyle.Button(L.Settings_Diagnostics_Share, UiText.PerformanceShare, OpenDiagnostics));
        Body.Add(GameStyle.Surface(diagnostics));
    }

    /// <summary>
    /// Adds the language picker, a refresh button and a notice label. The section's state lives in
    /// locals shared by the nested functions and handlers, so each SettingsPage instance has its
    /// own copy.
    /// </summary>
    private void BuildLanguage()
    {
        VerticalStackLayout language = new() { Spacing = 12 };
        language.Add(GameStyle.SectionTitle(L.Settings_Language_Title));
        // Snapshot of the options shown in the picker; a picker index maps to choices[index].Tag,
        // so choices and ItemsSource must change together.
        IReadOnlyList<LanguageSettings.Option> choices = LanguageSettings.Options;
        Picker picker = new()
        {
            Title = L.Settings_Language_Title,
            AutomationId = UiText.LanguagePicker,
            MinimumHeightRequest = 50,
            ItemsSource = choices.Select(static value => value.Name).ToArray(),
            SelectedIndex = LanguageSettings.SelectedIndex
        };
        SemanticProperties.SetDescription(picker, L.Settings_Language_Title);
        WindowsLanguagePicker.Present(picker);
        Label notice = GameStyle.Label(L.Settings_Language_Restart, 17, GameStyle.Muted);
        // At first the notice is shown only when a restart is still required for an earlier
        // choice.
        notice.IsVisible = LanguageSettings.RequiresRestart;
        // Set while ApplyLanguages changes the picker in code, so SelectedIndexChanged ignores
        // those changes and does not start a selection.
        bool restoring = false;
        // Prevents a second refresh from starting while one is still running.
        bool refreshing = false;
        // Counts selection requests; only the request whose number still equals this when it
        // finishes may clear pending or update the UI.
        long selection = 0;
        // Holds the token source of the selection in flight. While it is non-null, ApplyLanguages
        // and _languageChanged do nothing, so the list is not rebuilt during a download.
        CancellationTokenSource? pending = null;
        // Null until it is assigned near the end of this method; the nested functions use !
        // because they run only after a click or event, which happens once the assignment has been
        // made.
        Button? refresh = null;
        async Task SelectAsync(string selected)
        {
            if (_languageLife is not { } life)
            {
                return;
            }
            // Example: the user picks A (request 1) and then B (request 2) before A finishes. A's
            // source is cancelled, and when A returns, 1 differs from 2, so A neither clears
            // pending nor applies anything.
            long request = ++selection;
            pending?.Cancel();
            using CancellationTokenSource selectionLife = CancellationTokenSource.CreateLinkedTokenSource(life.Token);
            pending = selectionLife;
            bool downloaded = false;
            try
            {
                // The value stays false if the call is cancelled or throws, and that outcome is
                // reported as a failed download below.
                downloaded = await LanguageSettings.SelectAsync(selected, selectionLife.Token);
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception exception)
            {
                // Any other exception is logged and treated as a failed download rather than
                // rethrown.
                AppFaultLog.Record("LanguageSelectionFailed", exception);
            }
            finally
            {
                // Only the latest request clears pending, so a newer selection in flight stays
                // protected.
                if (request == selection)
                {
                    pending = null;
                }
            }
            // Drops the result if a newer pick replaced it, or if the page was left or opened
            // again during the await.
            if (request != selection || !ReferenceEquals(life, _languageLife) || life.IsCancellationRequested)
            {
                return;
            }

            // pending is null again at this point, so ApplyLanguages is allowed to resync the
            // picker and notice.
            ApplyLanguages();
            // A failed download replaces the restart notice that ApplyLanguages has just set, and
            // the screen reader announces it.
            if (!downloaded)
            {
                notice.Text = L.Settings_Language_DownloadFailed;
                notice.IsVisible = true;
                SemanticScreenReader.Default.Announce(notice.Text);
            }
        }
        void ApplyLanguages()
        {
            // Does nothing while the page is hidden or a selection is in flight.
            if (_languageLife is null || pending is not null)
            {
                return;
            }
            IReadOnlyList<LanguageSettings.Option> next = LanguageSettings.Options;
            // Set before ItemsSource or SelectedIndex is changed, because either can raise
            // SelectedIndexChanged, and the handler must not treat that as a user pick.
            restoring = true;
            try
            {
                // Rebuilds the items only when the option list differs by element equality, which
                // leaves an unchanged list and its selection alone.
                if (!choices.SequenceEqual(next))
                {
                    choices = next;
                    picker.ItemsSource = choices.Select(static value => value.Name).ToArray();
                }
                if (picker.SelectedIndex != LanguageSettings.SelectedIndex)
                {
                    picker.SelectedIndex = LanguageSettings.SelectedIndex;
                }
            }
            finally
            {
                // Reset in finally, so an exception while updating the picker cannot leave user
                // picks ignored for good.
                restoring = false;
            }
            // Replaces any earlier checking or failure text with the restart message and shows it
            // only when a restart is required.
            notice.Text = L.Settings_Language_Restart;
            notice.IsVisible = LanguageSettings.RequiresRestart;
        }
        async Task RefreshLanguagesAsync()
        {
            // Besides blocking a second concurrent refresh, this also refuses to start while the
            // page is hidden.
            if (refreshing || _languageLife is not { } life)
            {
                return;
            }
            refreshing = true;
            refresh!.IsEnabled = false;
            notice.Text = L.Settings_Language_Checking;
            notice.IsVisible = true;
            bool changed = false;
            try
            {
                // Cancellation leaves changed false. This catch block handles only cancellation.
                changed = await LanguageSettings.RefreshAsync(true, life.Token);
            }
            catch (OperationCanceledException)
            {
            }
            finally
            {
                // Runs even after cancellation, so the button never stays disabled.
                refreshing = false;
                refresh!.IsEnabled = true;
            }
            // If a selection started during the refresh, its own completion updates the picker and
            // notice instead.
            if (!ReferenceEquals(life, _languageLife) || life.IsCancellationRequested || pending is not null)
            {
                return;
            }
            ApplyLanguages();
            // Example: if changed is true and a restart is required, the restart text is shown; if
            // changed is true and no restart is needed, the up-to-date text is shown; if changed
            // is false, the download-failed text is shown.
            notice.Text = changed
                ? LanguageSettings.RequiresRestart ? L.Settings_Language_Restart : L.Settings_Language_UpToDate
                : L.Settings_Language_DownloadFailed;
            notice.IsVisible = true;
            SemanticScreenReader.Default.Announce(notice.Text);
        }
        refresh = GameStyle.Button(L.Settings_Language_Refresh, UiText.LanguageRefresh,
                async () => await RefreshLanguagesAsync());
        // Uses the same guards as ApplyLanguages, so calls made while the page is hidden or a
        // selection is pending are ignored.
        _languageChanged = () =>
        {
            if (_languageLife is null || pending is not null)
            {
                return;
            }
            ApplyLanguages();
        };
        picker.SelectedIndexChanged += async (_, _) =>
        {
            // Ignores changes made in code, indexes outside the current choices (such as -1) and
            // changes made while the page is hidden.
            if (restoring || picker.SelectedIndex < 0 || picker.SelectedIndex >= choices.Count
                || _languageLife is not { } life)
            {
                return;
            }
            // The Tag is read before yielding, so it names the item that was picked even if
            // choices are replaced in the meantime.
            string selected = choices[picker.SelectedIndex].Tag;
            // Lets the event handler return before the selection starts; the page's source is
            // checked again afterwards because the page may have gone away by then.
            await Task.Yield();
            if (!ReferenceEquals(life, _languageLife) || life.IsCancellationRequested)
            {
                return;
            }
            await SelectAsync(selected);
        };
        language.Add(picker);
        language.Add(refresh);
        language.Add(GameStyle.Label(L.Settings_Language_Description, 17, GameStyle.Muted));
        language.Add(notice);
        Body.Add(GameStyle.Surface(language));
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // Must be created before _languageChanged runs, since that hook returns early while the
        // field is null.
        _languageLife = new CancellationTokenSource();
        LanguageSettings.Changed += OnLanguagesChanged;
        // Catches up on language changes made while the page was hidden, because no events were
        // received then.
        _languageChanged?.Invoke();
        _latency.Activate();
        await _viewModel.EnterAsync();
    }

    private void OnLanguagesChanged()
    {
        // The hook changes the picker and labels, so it is queued on the UI thread.
        MainThread.BeginInvokeOnMainThread(RefreshLanguagesChanged);
    }

    protected override void OnDisappearing()
    {
        // Cancelling ends any selection or refresh still in flight, and clearing the field makes
        // their identity checks fail.
        _languageLife?.Cancel();
        _languageLife = null;
        // Matches the subscription in OnAppearing, so repeated visits do not stack handlers.
        LanguageSettings.Changed -= OnLanguagesChanged;
        _latency.Deactivate();
        _viewModel.Leave();
        base.OnDisappearing();
    }

    private void OpenAccount() => Open(new AccountPage());

    private void OpenSecurity() => Open(new AccountSecurityPage());

    private void OpenPrivacy() => Open(new PrivacyPage());

    private void OpenBlocked() => Open(new BlockedPlayersPage());

    private void OpenNotifications() => Open(new NotificationSettingsPage());

    private void OpenAbout() => Open(new AboutPage());

    private void CheckWindowsUpdate() => Open(new WindowsUpdatePage(false, null));

    private void OpenSoundLibrary() => Open(new SoundLibraryPage());

    private void OpenHelp() => Open(new HelpPage());

    /// <summary>
    /// Prepares a diagnostics file and opens the system share sheet for it. Each failure is shown
    /// in an alert, and share failures are also logged.
    /// </summary>
    private async void OpenDiagnostics()
    {
        string? file = await Alsatix.AccessibilityLab.Services.PerformanceDiagnostics.PrepareAsync();
        // A null result means preparation failed, so nothing is shared.
        if (file is null)
        {
            await DisplayAlertAsync(L.Settings_Diagnostics_DialogTitle,
                L.Settings_Diagnostics_PrepareFailed, L.Common_Ok);
            return;
        }
        try
        {
            await Share.Default.RequestAsync(new ShareFileRequest
            {
                Title = L.Settings_Diagnostics_ShareTitle,
                File = new ShareFile(file)
            });
        }
        catch (Exception exception)
        {
            AppFaultLog.Record("PerformanceDiagnosticsShareFailed", exception);
            await DisplayAlertAsync(L.Settings_Diagnostics_DialogTitle,
                L.Settings_Diagnostics_ShareFailed, L.Common_Ok);
        }
    }

    /// <summary>
    /// Wraps AppShare so the Share button's static lambda has a method to await.
    /// </summary>
    private static async Task ShareAsync() => await AppShare.ShareAsync();

    /// <summary>
    /// Runs on the UI thread when queued by OnLanguagesChanged.
    /// </summary>
    private void RefreshLanguagesChanged() => _languageChanged?.Invoke();
}
