/*
 * Builds one page that shows three stacked stages: the address with an optional current password,
 * the numeric code, and the new password with its confirmation. Each stage is shown or hidden by
 * binding to one of the view model's Show flags, so the view model alone decides which stage
 * appears. Every entry binds two-way to a view-model property and is disabled through CanEdit,
 * while the action buttons follow CanAct. The view model raises announcement and focus events that
 * the page turns into speech and focus moves, but only while the page is visible. A one-second
 * dispatcher timer runs between appearing and disappearing and forwards each tick to the view
 * model, alongside EnterAsync and Leave.
 */
using Microsoft.Maui.Accessibility;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Storage;
using Alsatix.AccessibilityLab.Controls;
using Alsatix.AccessibilityLab.Services;
using Alsatix.Client;
using Alsatix.Localization;
using Alsatix.Presentation.ViewModels;

namespace Alsatix.AccessibilityLab.Pages;

/// <summary>
/// Forgotten-password flow: send a numeric code to the email address, prove it in
/// the app, choose a new password. One screen, three stages, all inside the same card.
/// </summary>
public sealed class AccountRecoveryPage : ClubPage
{
    /// <summary>
    /// Created once in the constructor and used as the explicit binding source for every stage,
    /// entry and button.
    /// </summary>
    readonly AccountRecoveryViewModel _model;
    readonly Entry _email, _code, _password;
    readonly Button _back;
    readonly IDispatcherTimer _timer;
    /// <summary>
    /// Set in OnAppearing and cleared in OnDisappearing; Announce and FocusStage check it before
    /// doing anything.
    /// </summary>
    bool _visible;

    public AccountRecoveryPage(bool bindingEmail = false)
        : base(bindingEmail ? L.Recovery_SetupTitle : L.Recovery_Title)
    {
        // The same bindingEmail flag that picks the title is passed in, with the shared
        // OnlineServices.Current instance and MainThread.BeginInvokeOnMainThread as a callback.
        _model = new AccountRecoveryViewModel(OnlineServices.Current, bindingEmail,
            MainThread.BeginInvokeOnMainThread, null, null);
        // The status and completed labels use SetLocalizedBinding with no explicit source, so they
        // resolve against this context.
        BindingContext = _model;

        Body.Spacing = 16;
        Body.Add(GameStyle.Title(bindingEmail ? L.Recovery_SetupTitle : L.Recovery_Title, 28));
        Body.Add(GameStyle.Label(
            bindingEmail ? L.Recovery_SetupDescription : L.Recovery_Description, 17, GameStyle.Muted, false));

        var statusLabel = GameStyle.Label(string.Empty, 15, GameStyle.Muted, true);
        statusLabel.SetLocalizedBinding(Label.TextProperty, "Status");
        Body.Add(statusLabel);

        // Stage 1 fields.
        var emailStage = new VerticalStackLayout { Spacing = 12 };
        emailStage.SetBinding(IsVisibleProperty, new Binding(
            nameof(AccountRecoveryViewModel.ShowEmail), source: _model));
        _email = Field(L.Recovery_Email, GameAutomation.RecoveryEmail,
            nameof(AccountRecoveryViewModel.Email), Keyboard.Email);
        // This overrides the 128-character default that Field sets.
        _email.MaxLength = 254;
        // The value is an address, not prose — an RTL UI must not put its
        // punctuation at the reading start.
        _email.FlowDirection = FlowDirection.LeftToRight;
        emailStage.Add(GameStyle.Label(L.Recovery_Email, 17, null, true));
        emailStage.Add(_email);

        // Shown only when the view model asks for the current password.
        var currentStage = new VerticalStackLayout { Spacing = 8 };
        currentStage.SetBinding(IsVisibleProperty, new Binding(
            nameof(AccountRecoveryViewModel.ShowCurrentPassword), source: _model));
        currentStage.Add(GameStyle.Label(L.Recovery_CurrentPassword, 17, null, true));
        var current = Field(L.Recovery_CurrentPassword, GameAutomation.RecoveryCurrentPassword,
            nameof(AccountRecoveryViewModel.CurrentPassword), Keyboard.Text, password: true);
        currentStage.Add(current);
        // Nested inside emailStage, so it shows only when ShowEmail and ShowCurrentPassword are
        // both true.
        emailStage.Add(currentStage);

        emailStage.Add(Action(L.Recovery_Send, GameAutomation.RecoverySend, _model.SendAsync));

        // Return on the address moves to the current password when it is shown,
        // otherwise it sends the code.
        _email.Completed += (_, _) =>
        {
            if (_model.ShowCurrentPassword)
            {
                current.Focus();
            }
            else
            {
                _model.SendAsync();
            }
        };
        current.Completed += (_, _) => _model.SendAsync();

        // Stage 2 fields.
        var codeStage = new VerticalStackLayout { Spacing = 12 };
        codeStage.SetBinding(IsVisibleProperty, new Binding(
            nameof(AccountRecoveryViewModel.ShowCode), source: _model));
        codeStage.Add(GameStyle.Label(L.Recovery_CodeDescription, 17, GameStyle.Muted, false));
        // Label, not placeholder: placeholder-as-label disappears on input and
        // loses the field name the instant the hand is on the keypad.
        codeStage.Add(GameStyle.Label(L.Recovery_Code, 17, null, true));
        _code = Field(L.Recovery_Code, GameAutomation.RecoveryCode,
            nameof(AccountRecoveryViewModel.Code), Keyboard.Numeric);
        // The code is limited to 8 characters instead of Field's default of 128.
        _code.MaxLength = 8;
        _code.FlowDirection = FlowDirection.LeftToRight;
        _code.HorizontalTextAlignment = TextAlignment.Center;
        _code.FontSize = 22;
        _code.Completed += (_, _) => _model.VerifyAsync();
        codeStage.Add(_code);
        codeStage.Add(Action(L.Recovery_Verify, GameAutomation.RecoveryVerify, _model.VerifyAsync));

        // Resend is enabled only while the model reports it available.
        var resend = Action(L.Recovery_Resend, GameAutomation.RecoveryResend, _model.SendAsync, primary: true);
        // A second binding on IsEnabledProperty replaces the CanAct binding that Action set, so
        // Available alone enables this button.
        resend.SetBinding(IsEnabledProperty, new Binding(nameof(AccountRecoveryViewModel.Available), source: _model));
        codeStage.Add(resend);

        codeStage.Add(GameStyle.Label(L.Recovery_ResendWait, 15, GameStyle.Muted, false));

        // Stage 3 fields.
        var passwordStage = new VerticalStackLayout { Spacing = 12 };
        passwordStage.SetBinding(IsVisibleProperty, new Binding(
            nameof(AccountRecoveryViewModel.ShowPassword), source: _model));
        passwordStage.Add(GameStyle.Label(L.Recovery_PasswordHint, 17, GameStyle.Muted, false));
        passwordStage.Add(GameStyle.Label(L.Recovery_NewPassword, 17, null, true));
        _password = Field(L.Recovery_NewPassword, GameAutomation.RecoveryPassword,
            nameof(AccountRecoveryViewModel.Password), Keyboard.Text, password: true);
        var confirm = Field(L.Recovery_ConfirmPassword, GameAutomation.RecoveryConfirmPassword,
            nameof(AccountRecoveryViewModel.Confirmation), Keyboard.Text, password: true);
        // Field defaults to Go; Next here matches the handler below, which moves to the
        // confirmation instead of submitting.
        _password.ReturnType = ReturnType.Next;
        _password.Completed += (_, _) => confirm.Focus();
        // The confirmation keeps the Go return key and submits through CompleteAsync, like the
        // Save button.
        confirm.Completed += (_, _) => _model.CompleteAsync();
        passwordStage.Add(_password);
        passwordStage.Add(GameStyle.Label(L.Recovery_ConfirmPassword, 17, null, true));
        passwordStage.Add(confirm);
        passwordStage.Add(Action(L.Recovery_SavePassword, GameAutomation.RecoverySavePassword, _model.CompleteAsync));

        // One card holds all three stages.
        var card = new VerticalStackLayout { Spacing = 16 };
        card.Add(emailStage);
        card.Add(codeStage);
        card.Add(passwordStage);

        var completedLabel = GameStyle.Label(
            string.Empty, 17, GameStyle.Muted, false);
        completedLabel.AutomationId = GameAutomation.RecoveryCompleted;
        completedLabel.SetLocalizedBinding(Label.TextProperty, nameof(AccountRecoveryViewModel.Completed));
        card.Add(completedLabel);

        var ringIndicator = new ActivityIndicator
        {
            Color = GameStyle.Ink
        };
        ringIndicator.SetBinding(ActivityIndicator.IsRunningProperty, new Binding(
            nameof(AccountRecoveryViewModel.IsBusy), source: _model));
        ringIndicator.SetBinding(IsVisibleProperty, new Binding(
            nameof(AccountRecoveryViewModel.IsBusy), source: _model));
        // Hidden from assistive technology: no name, no role, no duplicate
        // announcement.
        AutomationProperties.SetExcludedWithChildren(ringIndicator, true);
        card.Add(ringIndicator);

        var surface = GameStyle.Surface(card, null, 24);
        // Fill stretches the card on narrow screens, and the 600 cap keeps it from growing wider
        // on large ones.
        surface.MaximumWidthRequest = 600;
        surface.HorizontalOptions = LayoutOptions.Fill;
        Body.Add(surface);

        var again = GameStyle.Button(L.Recovery_ChangeEmail, GameAutomation.RecoveryAgain,
            _model.StartAgain, true);
        // These two buttons follow CanEdit like the entries, not CanAct like the stage actions.
        again.SetBinding(VisualElement.IsEnabledProperty, new Binding(
            nameof(AccountRecoveryViewModel.CanEdit), source: _model));

        var retry = GameStyle.Button(L.Common_Refresh, GameAutomation.RecoveryRetry,
            async () => await _model.ReloadAsync(), true);
        retry.SetBinding(VisualElement.IsEnabledProperty, new Binding(
            nameof(AccountRecoveryViewModel.CanEdit), source: _model));

        // In the binding-email mode the page reads as a plain back step; otherwise it returns to
        // login. Both pop the navigation stack.
        _back = GameStyle.Button(
            bindingEmail ? L.Common_Back : L.Recovery_BackToLogin, GameAutomation.RecoveryBack,
            async () => await Navigation.PopAsync(), true);

        Body.Add(again);
        Body.Add(retry);
        Body.Add(_back);

        // Visibility is recomputed on every property change because each button depends on two
        // properties. For example, with ShowEmail false and Completed false, again is shown; once
        // Completed turns true, it hides.
        _model.PropertyChanged += (_, _) =>
        {
            again.IsVisible = !_model.ShowEmail && !_model.Completed;
            retry.IsVisible = !_model.Available && !_model.Completed;
        };

        _model.AnnouncementRequested += Announce;
        _model.FocusRequested += FocusStage;
        // Initial screen-reader focus is requested on the address field, with an argument of 600.
        ScreenReaderFocus.FocusIntent(_email, 600);

        // The timer is only created here; OnAppearing starts it and OnDisappearing stops it.
        _timer = Dispatcher.CreateTimer();
        _timer.Interval = TimeSpan.FromSeconds(1);
        _timer.Tick += (_, _) => _model.Tick();
    }

    /// <summary>
    /// Builds an entry with shared defaults: 128-character limit, Go return key, spell check and
    /// prediction off. It binds the text to path and the enabled state to CanEdit, and reuses the
    /// placeholder as the accessible text.
    /// </summary>
    Entry Field(string placeholder, string id, string path, Keyboard keyboard, bool password = false)
    {
        var entry = new Entry
        {
            Placeholder = placeholder,
            AutomationId = id,
            Keyboard = keyboard,
            IsPassword = password,
            MaxLength = 128,
            MinimumHeightRequest = 54,
            ReturnType = ReturnType.Go,
            IsSpellCheckEnabled = false,
            IsTextPredictionEnabled = false
        };
        // Two-way, so typing updates the model and any value the model sets appears in the field.
        entry.SetBinding(Entry.TextProperty, new Binding(path, BindingMode.TwoWay, source: _model));
        entry.SetBinding(IsEnabledProperty, new Binding(
            nameof(AccountRecoveryViewModel.CanEdit), source: _model));

        // Password entries get the placeholder as a semantic hint; other entries get it as a
        // semantic description.
        if (password)
        {
            SemanticProperties.SetHint(entry, placeholder);
        }
        else
        {
            SemanticProperties.SetDescription(entry, placeholder);
        }

        return entry;
    }

    /// <summary>
    /// Wraps a view-model task in a button whose enabled state follows CanAct.
    /// </summary>
    Button Action(string text, string id, Func<Task> action, bool primary = false)
    {
        var button = GameStyle.Button(text, id, async () => await action(), primary);
        button.SetBinding(VisualElement.IsEnabledProperty, new Binding(
            nameof(AccountRecoveryViewModel.CanAct), source: _model));
        return button;
    }

    /// <summary>
    /// _visible is set and the timer started before EnterAsync is awaited, so announcements and
    /// focus requests raised during entry are acted on.
    /// </summary>
    protected override async void OnAppearing()
    {
        base.OnAppearing();
        _visible = true;
        _timer.Start();
        await _model.EnterAsync();
    }

    /// <summary>
    /// Visibility is cleared before Leave runs, so any announcement or focus request it raises is
    /// ignored.
    /// </summary>
    protected override void OnDisappearing()
    {
        _visible = false;
        _timer.Stop();
        _model.Leave();
        base.OnDisappearing();
    }

    // Only the visible screen announces: a hidden page's speech would otherwise
    // arrive unprompted over whatever is actually showing.
    void Announce(string text)
    {
        if (_visible)
        {
            SemanticScreenReader.Default.Announce(text);
        }
    }

    // Moves screen-reader focus to the first control of the requested stage.
    void FocusStage(AccountRecoveryStep stage)
    {
        if (!_visible)
        {
            return;
        }

        // Any stage value other than the three listed falls back to the back button.
        View target = stage switch
        {
            AccountRecoveryStep.Email => _email,
            AccountRecoveryStep.Code => _code,
            AccountRecoveryStep.Password => _password,
            _ => _back
        };
        // Focus is requested on the chosen control with an argument of 350.
        ScreenReaderFocus.EnsureFocus(target, 350);
    }
}
