/*
 * Builds the shared account form and wires its entries and buttons to an AccountViewModel. The
 * entries' bindings resolve against whatever BindingContext the form inherits, while the two
 * buttons use commands taken from the model argument. Each button command is wrapped in
 * Continuing, so the caller's onContinue callback runs before the model's own login or register
 * action. Pressing return moves focus from the name field to the password field, and pressing
 * return in the password field starts a login.
 */
using System.Windows.Input;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Alsatix.AccessibilityLab.Services;
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.Presentation.ViewModels;

namespace Alsatix.AccessibilityLab.Controls;

/// <summary>The shared sign-in / register form: name, password, guidance and
/// the two actions. The caller may place its own view above the buttons.</summary>
internal sealed class AccountCredentialsForm : ContentView
{
    internal Entry Name { get; }

    internal AccountCredentialsForm(AccountViewModel model, View? beforeButtons = null, Action? onContinue = null)
    {
        // Both actions run the caller's continuation before their own command.
        var login = new Continuing(model.LoginCommand, onContinue);
        ICommand register = new Continuing(model.RegisterCommand, onContinue);

        var name = new Entry
        {
            Placeholder = L.Account_Username,
            AutomationId = RefreshHarness.FieldAutomationId,
            MaxLength = 24,
            MinimumHeightRequest = 50,
            ReturnType = ReturnType.Next,
            IsTextPredictionEnabled = false,
            IsSpellCheckEnabled = false,
        };
        // These bindings have no explicit source, so they read the inherited BindingContext, which
        // must be an AccountViewModel for them to resolve.
        name.SetBinding(Entry.TextProperty, static (AccountViewModel m) => m.UserName, BindingMode.TwoWay);
        name.SetBinding(VisualElement.IsEnabledProperty, static (AccountViewModel m) => m.CanEdit, BindingMode.Default);
        SemanticProperties.SetDescription(name, L.Account_UsernameSpeech);
        Name = name;

        // Returning from the password field submits — the keyboard has a
        // "go" key, and enter is the keyboard path to sign in.
        var password = new Entry
        {
            Placeholder = L.Account_Password,
            AutomationId = RefreshHarness.PasswordAutomationId,
            IsPassword = true,
            MaxLength = 128,
            MinimumHeightRequest = 50,
            ReturnType = ReturnType.Go,
        };
        name.Completed += (_, _) => password.Focus();
        password.Completed += (_, _) =>
        {
            // Checking first means pressing return while login is disabled does nothing, and the
            // caller's onContinue callback does not run either.
            if (login.CanExecute(null))
            {
                login.Execute(null);
            }
        };
        password.SetBinding(Entry.TextProperty, static (AccountViewModel m) => m.Password, BindingMode.TwoWay);
        password.SetBinding(VisualElement.IsEnabledProperty, static (AccountViewModel m) => m.CanEdit, BindingMode.Default);
        SemanticProperties.SetHint(password, L.Account_Password);

        var stack = new VerticalStackLayout
        {
            Spacing = 14,
            Children =
            {
                GameStyle.Label(L.Account_Username, 17, null, true),
                name,
                GameStyle.Label(L.Account_Password, 17, null, true),
                password,
            },
        };

        // The guidance line below the fields.
        var guidance = GameStyle.Label(L.Account_Guidance, 14, GameStyle.Muted, false);
        // The guidance line and the register button are both bound to CanSwitchMode, so they
        // appear and disappear together.
        guidance.SetBinding(VisualElement.IsVisibleProperty, static (AccountViewModel m) => m.CanSwitchMode, BindingMode.Default);
        stack.Children.Add(guidance);
        if (beforeButtons is not null)
        {
            // The caller's optional view is placed after the guidance line and before the sign-in
            // button.
            stack.Children.Add(beforeButtons);
        }

        var signIn = Action(L.Account_SignIn, RefreshHarness.SignInButtonAutomationId, login, hero: true);
        // The text given to Action is only the starting value, because this call then binds the
        // button's text to the model's LoginText.
        signIn.SetLocalizedBinding(Button.TextProperty, nameof(AccountViewModel.LoginText));
        stack.Children.Add(signIn);

        var registerButton = Action(L.Account_Register, RefreshHarness.RegisterButtonAutomationId, register, primary: true);
        registerButton.SetBinding(VisualElement.IsVisibleProperty, static (AccountViewModel m) => m.CanSwitchMode, BindingMode.Default);
        stack.Children.Add(registerButton);

        Content = stack;
    }

    private static Button Action(string text, string automationId, ICommand command, bool primary = false, bool hero = false)
    {
        // The button is given an empty click action, and the Command assigned on the next line
        // provides its real behaviour.
        var button = GameStyle.Button(text, automationId, static () => { }, primary, hero, false);
        button.Command = command;
        return button;
    }

    /// <summary>Runs a continuation before the inner command.</summary>
    private sealed class Continuing(ICommand inner, Action? before) : ICommand
    {
        /// <summary>
        /// Subscriptions are passed straight to the inner command, so a button re-checks its
        /// enabled state whenever the inner command raises its change event.
        /// </summary>
        public event EventHandler? CanExecuteChanged
        {
            add => inner.CanExecuteChanged += value;
            remove => inner.CanExecuteChanged -= value;
        }

        public bool CanExecute(object? parameter) => inner.CanExecute(parameter);

        public void Execute(object? parameter)
        {
            // The callback runs first, so if it throws, the inner command never executes.
            before?.Invoke();
            inner.Execute(parameter);
        }
    }
}
