/*
 * Turns key presses in a MAUI window on Windows into screen-reader navigation and game commands.
 * Attach hooks the window's lifecycle events, and Update moves the PreviewKeyDown and pointer
 * handlers onto whatever native root content the window currently has. OnKeyDown handles Tab, tab
 * groups and spatial arrow moves itself, then asks GameKeyboardPolicy for a command and starts it
 * through Run, which keeps at most one instance of each command running. Asynchronous moves
 * capture _navigationVersion and give up if a later key or pointer press bumped it. Each
 * successful focus change is stored per page in _focusMemory, so region jumps can return to it.
 */
using Microsoft.UI.Input;
using Alsatix.Presentation.Services;
using Windows.System;
using Alsatix.Client;
using Alsatix.Localization;
using Alsatix.AccessibilityLab.Controls;

namespace Alsatix.AccessibilityLab.Services;

/// <summary>
/// Keyboard navigation for a lab window on Windows: routes key presses to table reading,
/// region, page and section movement, help, latency and microphone commands, and speaks
/// the outcome to the screen reader.
/// </summary>
internal sealed partial class WindowsKeyboardSession
{
	private readonly Microsoft.Maui.Controls.Window _window;
	/// <summary>
	/// Used only for latency probes. Redirects are not followed and the client's own timeout is
	/// off, so each measurement is bounded by the five-second token that MeasureLatency passes in.
	/// </summary>
	private readonly HttpClient _http = new(new HttpClientHandler { AllowAutoRedirect = false })
	{ Timeout = Timeout.InfiniteTimeSpan };
	/// <summary>
	/// Native root content whose key and pointer events are hooked; null until the window has a
	/// handler, and again after Detach.
	/// </summary>
	private Microsoft.UI.Xaml.UIElement? _root;
	/// <summary>
	/// False after deactivation or detach; pending async work checks it and stops before moving
	/// focus or speaking.
	/// </summary>
	private bool _foreground = true;
	/// <summary>
	/// Commands now running through Run. Help, Actions or GoToSquare in this set also count as an
	/// open sheet in OnKeyDown.
	/// </summary>
	private readonly HashSet<GameKeyboardCommand> _busy = [];
	/// <summary>
	/// Token source of the running latency probe, if any. Clearing it makes MeasureLatency's
	/// staleness check fail, so no result is spoken.
	/// </summary>
	private CancellationTokenSource? _ping;
	/// <summary>
	/// Page, message ordinal and time of the last message-reading key, used to detect a repeat
	/// press within 1.5 seconds.
	/// </summary>
	private (Microsoft.Maui.Controls.Page Page, int Key, DateTime At)? _lastMessageKey;
	/// <summary>
	/// Per-page focus memory. The table holds its pages weakly, so a page's memory goes away once
	/// the page is no longer referenced.
	/// </summary>
	private readonly System.Runtime.CompilerServices.ConditionalWeakTable<Microsoft.Maui.Controls.Page, FocusMemory> _focusMemory = new();
	/// <summary>
	/// Bumped on every key down and pointer press. Async navigation captures it at start and aborts
	/// if it changed, so a stale move never overrides newer input.
	/// </summary>
	private int _navigationVersion;

	/// <summary>
	/// The new instance is not stored; the window's event subscriptions made in the constructor
	/// reference it until Destroying runs Detach.
	/// </summary>
	internal static void Attach(Microsoft.Maui.Controls.Window window) => new WindowsKeyboardSession(window);

	private WindowsKeyboardSession(Microsoft.Maui.Controls.Window window)
	{
		_window = window;
		window.HandlerChanged += Update;
		window.Created += Update;
		window.PropertyChanged += OnWindowPropertyChanged;
		window.Activated += OnActivated;
		window.Deactivated += OnDeactivated;
		window.Destroying += Detach;
		// Runs once right away in case the window already has a native handler when attached.
		Update(null, EventArgs.Empty);
	}

	private void OnActivated(object? sender, EventArgs e)
	{
		_foreground = true;
		// Reactivation may come with different native content, so the root is compared again.
		Update(sender, e);
	}

	private void OnDeactivated(object? sender, EventArgs e)
	{
		_foreground = false;
		// The field is cleared before cancelling, so MeasureLatency's comparison of _ping with its
		// own token fails and nothing is spoken after the window loses focus.
		var ping = _ping;
		_ping = null;
		ping?.Cancel();
	}

	private void OnWindowPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
	{
		// Update runs on a later dispatcher turn instead of inside the property-change
		// notification.
		if (e.PropertyName == nameof(Microsoft.Maui.Controls.Window.Page))
			_window.Dispatcher.Dispatch(() => Update(sender, EventArgs.Empty));
	}

	private void Update(object? sender, EventArgs e)
	{
		// Returns early when the content is the element already hooked, so handlers are never
		// added twice; a null content just leaves the old root unhooked.
		var root = (_window.Handler?.PlatformView as Microsoft.UI.Xaml.Window)?.Content;
		if (root == _root) return;
		if (_root is not null)
		{
			_root.PreviewKeyDown -= OnKeyDown;
			_root.RemoveHandler(Microsoft.UI.Xaml.UIElement.PointerPressedEvent,
				new Microsoft.UI.Xaml.Input.PointerEventHandler(OnPointerPressed));
		}
		_root = root;
		if (_root is not null)
		{
			// Preview key events reach the session before the focused control. Passing true to
			// AddHandler below makes pointer presses that controls already handled still reach
			// OnPointerPressed.
			_root.PreviewKeyDown += OnKeyDown;
			// A pointer press also invalidates pending keyboard moves.
			_root.AddHandler(Microsoft.UI.Xaml.UIElement.PointerPressedEvent,
				new Microsoft.UI.Xaml.Input.PointerEventHandler(OnPointerPressed), true);
		}
	}

	private void OnPointerPressed(object sender, Microsoft.UI.Xaml.Input.PointerRoutedEventArgs e)
	{
		ScreenReaderFocus.MarkKeyboardIntent();
		_navigationVersion++;
	}

	private void Detach(object? sender, EventArgs e)
	{
		// Reverses the constructor and Update: cancels a running probe, unhooks the native root,
		// disposes the HTTP client and drops every window subscription, so the window no longer
		// references the session.
		_foreground = false;
		_ping?.Cancel();
		if (_root is not null)
		{
			_root.PreviewKeyDown -= OnKeyDown;
			_root.RemoveHandler(Microsoft.UI.Xaml.UIElement.PointerPressedEvent,
				new Microsoft.UI.Xaml.Input.PointerEventHandler(OnPointerPressed));
		}
		_root = null;
		_http.Dispose();
		_window.HandlerChanged -= Update;
		_window.Created -= Update;
		_window.PropertyChanged -= OnWindowPropertyChanged;
		_window.Activated -= OnActivated;
		_window.Deactivated -= OnDeactivated;
		_window.Destroying -= Detach;
	}

	/// <summary>The page the window shows on top: its last modal page, else the shell's or the navigation's current page.</summary>
	private Microsoft.Maui.Controls.Page? Page()
	{
		// An empty modal stack falls back to the root page. Example: a NavigationPage root with
		// one modal ContentPage yields that ContentPage; with no modal, the NavigationPage's
		// CurrentPage.
		var shown = _window.Page?.Navigation.ModalStack.LastOrDefault() ?? _window.Page;
		return shown switch
		{
			Microsoft.Maui.Controls.Shell shell => shell.CurrentPage,
			Microsoft.Maui.Controls.NavigationPage navigation => navigation.CurrentPage,
			_ => shown
		};
	}

	/// <summary>
	/// A key counts as pressed when its live state on this thread has the Down flag, whatever event
	/// is being handled.
	/// </summary>
	private static bool Pressed(Windows.System.VirtualKey key) =>
		(InputKeyboardSource.GetKeyStateForCurrentThread(key) & Windows.UI.Core.CoreVirtualKeyStates.Down) != 0;

	/// <summary>
	/// Example: Shift with Caps Lock held gives Shift | ScreenReader, which matches neither None
	/// nor Shift alone in OnKeyDown's checks.
	/// </summary>
	private static GameKeyModifiers Modifiers() =>
		(Pressed(VirtualKey.Shift) ? GameKeyModifiers.Shift : 0) |
		(Pressed(VirtualKey.Control) ? GameKeyModifiers.Control : 0) |
		(Pressed(VirtualKey.Menu) ? GameKeyModifiers.Alt : 0) |
		(Pressed(VirtualKey.LeftWindows) || Pressed(VirtualKey.RightWindows) ? GameKeyModifiers.Windows : 0) |
		(Pressed(VirtualKey.Insert) || Pressed(VirtualKey.CapitalLock) ? GameKeyModifiers.ScreenReader : 0);

	/// <summary>Yields a native element and its visual-tree ancestors.</summary>
	private static System.Collections.Generic.IEnumerable<Microsoft.UI.Xaml.DependencyObject> Ancestors(
		Microsoft.UI.Xaml.DependencyObject? element)
	{
		// Starts with the element itself, unlike the managed Ancestors overload below, which
		// starts at the parent.
		while (element is not null)
		{
			yield return element;
			element = Microsoft.UI.Xaml.Media.VisualTreeHelper.GetParent(element);
		}
	}

	private bool PopupOpen()
	{
		// Tooltips are ignored; any other open popup counts as a sheet that owns the keys. Without
		// a hooked root there is no XamlRoot and no popup is reported.
		var xaml = _root?.XamlRoot;
		return xaml is not null && Microsoft.UI.Xaml.Media.VisualTreeHelper.GetOpenPopupsForXamlRoot(xaml)
			.Any(popup => popup.IsOpen && popup.Child is not Microsoft.UI.Xaml.Controls.ToolTip);
	}

	/// <summary>
	/// Both the managed and native sides must be visible and enabled, the view loaded, not marked
	/// Raw for automation, and every native ancestor visible, hit-testable and, if a Control,
	/// enabled. Example: a Visible button inside a collapsed panel fails on the panel.
	/// </summary>
	private static bool Enabled(Microsoft.Maui.Controls.View element) =>
		ScreenReaderFocus.IsEffectivelyVisible(element) &&
		element.IsLoaded && element.IsEnabled &&
		element.Handler?.PlatformView is Microsoft.UI.Xaml.UIElement platform &&
		platform.Visibility == Microsoft.UI.Xaml.Visibility.Visible &&
		Microsoft.UI.Xaml.Automation.AutomationProperties.GetAccessibilityView(platform) !=
			Microsoft.UI.Xaml.Automation.Peers.AccessibilityView.Raw &&
		Ancestors(platform).OfType<Microsoft.UI.Xaml.UIElement>().All(container =>
		{
			if (container.Visibility != Microsoft.UI.Xaml.Visibility.Visible || !container.IsHitTestVisible)
			{
				return false;
			}

			return container is not Microsoft.UI.Xaml.Controls.Control control || control.IsEnabled;
		});

	/// <summary>
	/// A focus inside any of these marks the keys as owned in OnKeyDown, which then skips arrow
	/// handling and passes owned to GameKeyboardPolicy.
	/// </summary>
	private static bool HasTextEditing(Microsoft.UI.Xaml.DependencyObject? element) =>
		element is Microsoft.UI.Xaml.Controls.TextBox or Microsoft.UI.Xaml.Controls.PasswordBox or
			Microsoft.UI.Xaml.Controls.RichEditBox or Microsoft.UI.Xaml.Controls.AutoSuggestBox or
			Microsoft.UI.Xaml.Controls.ComboBox;

	/// <summary>
	/// Labels are excluded even when their native element is a tab stop; Remembered uses this to
	/// prefer an interactive control when a region has no memory.
	/// </summary>
	private static bool FocusOwnsDirectionalKeys(Microsoft.Maui.Controls.View element) =>
		element is not Microsoft.Maui.Controls.Label &&
		element.Handler?.PlatformView is Microsoft.UI.Xaml.UIElement platform &&
		platform.IsTabStop;

	/// <summary>
	/// Arrows pressed with focus inside a range control, selector, toggle switch or radio button
	/// are not taken for spatial movement.
	/// </summary>
	private static bool HasDirectionalControl(Microsoft.UI.Xaml.DependencyObject? element) =>
		element is Microsoft.UI.Xaml.Controls.Primitives.RangeBase or
			Microsoft.UI.Xaml.Controls.Primitives.Selector or
			Microsoft.UI.Xaml.Controls.ToggleSwitch or
			Microsoft.UI.Xaml.Controls.RadioButton;

	/// <summary>
	/// The managed view whose native element is the focused one or its nearest ancestor.
	/// </summary>
	private static Microsoft.Maui.Controls.View? FocusOf(Microsoft.Maui.Controls.Page page,
		Microsoft.UI.Xaml.DependencyObject? native)
	{
		// Walks outward from the focused native element and returns the first view whose platform
		// view is that ancestor; each step searches the page's full view list.
		var views = WindowsKeyboardRegions.FindRecursively(page).ToArray();
		foreach (var ancestor in Ancestors(native))
		{
			var view = views.FirstOrDefault(candidate => candidate.Handler?.PlatformView == ancestor);
			if (view is not null) return view;
		}
		return null;
	}

	private void OnKeyDown(object sender, Microsoft.UI.Xaml.Input.KeyRoutedEventArgs e)
	{
		// Skips keys another handler already handled and keys arriving while no root is hooked.
		if (e.Handled || _root?.XamlRoot is not { } xaml) return;
		var page = Page();
		if (page is null) return;
		// A key on this window shows it is in front, which lets async work gated on _foreground
		// proceed again.
		_foreground = true;
		WindowsReadingStops.ApplyPageLabels(page);
		ScreenReaderFocus.MarkKeyboardIntent();
		var native = Microsoft.UI.Xaml.Input.FocusManager.GetFocusedElement(xaml) as Microsoft.UI.Xaml.DependencyObject;
		var focused = FocusOf(page, native);
		// Remembered before the version bump, so later region jumps can return to the control
		// focused at this key.
		Remember(page, focused);
		_navigationVersion++;
		// Native text editing keeps its own keys.
		var owned = Ancestors(native).Any(HasTextEditing);
		var table = GameInteractionSession.Current;
		// The table session counts only when it belongs to this very page and accepts keyboard
		// input; otherwise commands resolve as if there were no table.
		if (table?.Page != page || table?.CanUseKeyboard != true) table = null;
		// An open popup or a running dialog-like command leaves the keys to the platform.
		var sheetOpen = PopupOpen() || _busy.Any(busyCommand =>
			busyCommand is GameKeyboardCommand.Help or GameKeyboardCommand.Actions or GameKeyboardCommand.GoToSquare);
		// Plain Tab and Shift+Tab go through the page's reading stops while no sheet is open; Tab
		// with Ctrl, Alt or other modifiers falls through.
		if (!sheetOpen && e.Key == VirtualKey.Tab && Modifiers() is GameKeyModifiers.Shift or GameKeyModifiers.None)
		{
			e.Handled = true;
			WindowsReadingStops.Navigate(page, _root, Pressed(VirtualKey.Shift));
			return;
		}
		if (!owned && !sheetOpen && Modifiers() == GameKeyModifiers.None && e.Key is
			VirtualKey.Left or VirtualKey.Right or VirtualKey.Up or VirtualKey.Down)
		{
			// Left/Right inside a navigation view move between its tabs.
			var currentTab = Ancestors(native).OfType<Microsoft.UI.Xaml.Controls.NavigationViewItem>().FirstOrDefault();
			if (currentTab is not null)
			{
				var navigation = Ancestors(native).OfType<Microsoft.UI.Xaml.Controls.NavigationView>().FirstOrDefault();
				if (navigation is not null)
				{
					// Up and Down on a navigation tab return without setting Handled, leaving them
					// to the platform.
					if (e.Key != VirtualKey.Left && e.Key != VirtualKey.Right) return;
					e.Handled = true;
					// Items come from MenuItemsSource when set, else MenuItems; only those whose
					// container is an enabled, visible NavigationViewItem count.
					var tabItems = ((navigation.MenuItemsSource as System.Collections.IEnumerable) ??
						navigation.MenuItems).Cast<object>()
						.Select(value => (value, container: navigation.ContainerFromMenuItem(value)))
						.Where(pair => pair.container is Microsoft.UI.Xaml.Controls.NavigationViewItem
						{
							IsEnabled: true,
							Visibility: Microsoft.UI.Xaml.Visibility.Visible
						})
						.ToArray();
					var index = Array.FindIndex(tabItems, pair => pair.container == currentTab);
					// XOR with right-to-left flips the key: Right in a left-to-right view moves
					// +1, Right in a right-to-left view moves -1.
					var rightward = e.Key == VirtualKey.Right ^
						navigation.FlowDirection == Microsoft.UI.Xaml.FlowDirection.RightToLeft;
					var target = index + (rightward ? 1 : -1);
					// Ends do not wrap; if the focused tab is not among the usable items, index is
					// -1 and nothing moves, though the key stays handled.
					if (index >= 0 && target >= 0 && target < tabItems.Length)
					{
						navigation.SelectedItem = tabItems[target].value;
						((Microsoft.UI.Xaml.Controls.NavigationViewItem)tabItems[target].container)
							.Focus(Microsoft.UI.Xaml.FocusState.Keyboard);
					}
					return;
				}
			}
			if (e.Key == VirtualKey.Left || e.Key == VirtualKey.Right)
			{
				// A registered tab group moves to and activates the neighbouring button.
				var group = WindowsKeyboardRegions.GetTabGroup(focused);
				if (group is not null)
				{
					e.Handled = true;
					var buttons = group.Buttons.Where(Enabled).ToArray();
					var index = Array.IndexOf(buttons, focused);
					// Direction follows the focused native element. Left in left-to-right compares
					// true with false, giving -1; Left in right-to-left compares true with true,
					// giving +1.
					var rightToLeft = native is Microsoft.UI.Xaml.FrameworkElement { FlowDirection: Microsoft.UI.Xaml.FlowDirection.RightToLeft };
					var direction = e.Key == VirtualKey.Left == rightToLeft ? 1 : -1;
					var target = index + direction;
					// The neighbour is clicked only after native focus actually landed on it, so a
					// button that refuses focus is never activated.
					if (index >= 0 && target >= 0 && target < buttons.Length && NativeFocus(buttons[target]))
					{
						Remember(page, buttons[target]);
						((Microsoft.Maui.Controls.IButtonController)buttons[target]).SendClicked();
					}
					return;
				}
			}
		}
		// Arrow keys outside any navigation group move spatially between controls.
		if (!owned && !sheetOpen && Modifiers() == GameKeyModifiers.None &&
			e.Key is VirtualKey.Left or VirtualKey.Right or VirtualKey.Up or VirtualKey.Down &&
			WindowsKeyboardRegions.GetButtonGroup(focused) is null)
		{
			// Inside a directional control the key is not handled here and continues to message
			// and command resolution.
			if (!Ancestors(native).Any(HasDirectionalControl))
			{
				e.Handled = true;
				// Not awaited; Run logs failures. Using None as the busy key drops an arrow press
				// while another None-keyed move is still running.
				_ = Run(GameKeyboardCommand.None, () => ArrowMove(page, focused, (int)e.Key));
				return;
			}
		}
		// A positive message number is handled here only when the page registered a message log;
		// otherwise the key goes on to GameKeyboardPolicy. Held-key repeats are marked handled but
		// read nothing.
		var message = GameKeyboardPolicy.MessageNumber((int)e.Key, Modifiers(), sheetOpen);
		if (message > 0 && WindowsKeyboardRegions.GetLatestMessageLog(page) is { } logged)
		{
			e.Handled = true;
			if (e.KeyStatus.WasKeyDown) return;
			DeviceDiagnostics.Record("keyboard", "command", null, new (string, object)[]
			{
				("command", "message_home_end"),
				("page", page.GetType().Name)
			});
			ReadLoggedMessage(page, logged, message);
			return;
		}
		var command = GameKeyboardPolicy.Resolve(
			(int)e.Key, Modifiers(), owned, sheetOpen,
			table is not null, WindowsKeyboardSettings.TableLetters);
		if (command == GameKeyboardCommand.None) return;
		// These guards return without setting Handled, leaving the key to the platform when the
		// page cannot serve the command.
		if (command == GameKeyboardCommand.Search && !WindowsKeyboardRegions.CanSearch(page))
			return;
		if (command == GameKeyboardCommand.Writing && WindowsKeyboardRegions.GetWriting(page) is null)
			return;
		// Shell section commands need a LabShell root with no modal page open.
		if (IsShellCommand(command) &&
			(_window.Page is not LabShell || page.Navigation.ModalStack.Count > 0))
			return;
		// Looked up before Handled is set, so the Actions case can announce that the focused
		// button has no actions.
		var pieceActions = focused is Microsoft.Maui.Controls.Button focusedButton ? PieceAccessibilityActions.For(focusedButton) : null;
		if (command == GameKeyboardCommand.Actions && focused is not Microsoft.Maui.Controls.Button) return;
		if (command == GameKeyboardCommand.GoToSquare && page is not Pages.ChessLabPage) return;
		e.Handled = true;
		// Auto-repeat of a held key, and a press while the same command is still running, are
		// swallowed after the key is marked handled.
		if (e.KeyStatus.WasKeyDown || _busy.Contains(command)) return;
		DeviceDiagnostics.Record("keyboard", "command", null, new (string, object)[]
		{
			("command", command.ToString()),
			("page", page.GetType().Name)
		});
		switch (command)
		{
		case GameKeyboardCommand.Turn:
			table!.Announce(GameReadingDirection.Turn, true);
			return;
		case GameKeyboardCommand.Summary:
			table!.Announce(GameReadingDirection.Summary, true);
			return;
		case GameKeyboardCommand.Cancel:
			_ = Run(command, () => Escape(page, focused));
			return;
		case GameKeyboardCommand.Actions:
			if (pieceActions is null)
			{
				Say(L.WindowsKeyboard_NoActions);
				return;
			}
			// focused is a Button here because of the Actions guard above.
			_ = Run(command, () => ActivateChoice(page, (Microsoft.Maui.Controls.Button)focused!));
			return;
		case GameKeyboardCommand.Help:
			_ = Run(command, () => ShowHelp(page, focused, table is not null));
			return;
		case GameKeyboardCommand.Ping:
			_ = Run(command, () => MeasureLatency(page));
			return;
		case GameKeyboardCommand.GoToSquare:
			_ = Run(command, ((Pages.ChessLabPage)page).GoToSquareAsync);
			return;
		case GameKeyboardCommand.Microphone:
			_ = Run(command, () => ToggleMicrophone(page));
			return;
		case GameKeyboardCommand.Writing:
			_ = Run(command, () => FocusEdit(page));
			return;
		default:
			_ = Run(command, () => MoveVisits(page, focused, command));
			return;
		}
	}

	private async Task Run(GameKeyboardCommand command, Func<Task> operation)
	{
		// A command already in _busy is dropped. Failures are logged under keyboard plus the
		// command name, and the finally clause frees the slot so the command can run again.
		if (!_busy.Add(command)) return;
		try { await operation(); }
		catch (Exception ex) { AppFaultLog.Record("keyboard." + command, ex); }
		finally { _busy.Remove(command); }
	}

	/// <summary>
	/// Activates the focused piece once the Enter key is released, if the page is still
	/// the one the key was pressed on.
	/// </summary>
	private async Task ActivateChoice(Microsoft.Maui.Controls.Page page, Microsoft.Maui.Controls.Button button)
	{
		// Polls every 20 ms until Enter is released, stopping early if the window loses focus or
		// the page changes.
		while (Pressed(VirtualKey.Enter) && _foreground && Page() == page)
			await Task.Delay(20);
		// Conditions are checked again after the wait, and the actions are fetched anew instead of
		// reusing those found at key down.
		if (!_foreground || Page() != page || !Enabled(button) || PopupOpen()) return;
		if (PieceAccessibilityActions.For(button) is { } actions)
			await actions.ActivateFocused();
	}

	private static void Say(string text)
	{
		// Speaks through the game session and also announces through MAUI's screen reader API.
		GameInteractionSession.Speak(text);
		Microsoft.Maui.Accessibility.SemanticScreenReader.Default.Announce(text);
	}

	private static bool NativeFocus(Microsoft.Maui.Controls.View? element)
	{
		// Returns WinUI's Focus result, or false for an unusable view or one without a native
		// element; callers use it to decide whether to remember or activate.
		if (element is not null && Enabled(element) &&
			element.Handler?.PlatformView is Microsoft.UI.Xaml.UIElement platform)
		{
			return platform.Focus(Microsoft.UI.Xaml.FocusState.Keyboard);
		}
		return false;
	}

	/// <summary>
	/// Escape: cancels a pending move on a game page, closes an open table sheet or clears
	/// a navigation group's selection; otherwise it goes back.
	/// </summary>
	private async Task Escape(Microsoft.Maui.Controls.Page page, Microsoft.Maui.Controls.View? focused)
	{
		// Order matters: game-specific back handling, then table sheets, then a navigation group
		// with a selection; only when none consumes Escape does it go back.
		if (page is Pages.RaceGamePage race && race.ProcessBack()) return;
		if (page is Pages.JackarooGamePage jackaroo && jackaroo.GoBack()) return;
		if (page is Pages.BackgammonGamePage backgammon && backgammon.TryClosePieceList()) return;
		if (WindowsKeyboardRegions.FindRecursively(page).OfType<TableOptionsSheet>().Any(sheet => sheet.TryClose()))
			return;
		// Groups from all views are deduplicated, and the first whose HasSelection reports true is
		// cleared; a group without HasSelection counts as having none.
		var selecting = WindowsKeyboardRegions.FindRecursively(page)
			.Select(WindowsKeyboardRegions.GetButtonGroup)
			.OfType<GameNavigationGroup>()
			.Distinct()
			.FirstOrDefault(group => group.HasSelection?.Invoke() ?? false);
		if (selecting is not null)
		{
			selecting.CancelSelection();
			return;
		}
		await MoveVisits(page, focused, GameKeyboardCommand.Back);
	}

	/// <summary>
	/// Shows every shortcut the page supports, then puts focus back where it was.
	/// </summary>
	private async Task ShowHelp(Microsoft.Maui.Controls.Page page, Microsoft.Maui.Controls.View? focused, bool table)
	{
		// General and navigation help always appear; other lines are added only when the page
		// offers that feature.
		var lines = new List<string> { L.WindowsKeyboard_HelpGeneral };
		lines.Add(L.WindowsKeyboard_HelpNavigation);
		if (WindowsKeyboardRegions.GetWriting(page) is not null) lines.Add(L.WindowsKeyboard_HelpWriting);
		if (WindowsKeyboardRegions.GetLatestMessageLog(page) is not null) lines.Add(L.WindowsKeyboard_HelpMessages);
		lines.Add(L.WindowsKeyboard_HelpMicrophoneEverywhere);
		if (WindowsKeyboardRegions.FindRecursively(page).OfType<Microsoft.Maui.Controls.Button>().Any(button =>
			PieceAccessibilityActions.For(button) is not null &&
			ScreenReaderFocus.IsEffectivelyVisible(button)))
			lines.Add(L.WindowsKeyboard_HelpActions);
		if (table)
		{
			lines.Add(L.WindowsKeyboard_HelpTable);
			lines.Add($"{L.WindowsKeyboard_SettingsTitle}: {L.WindowsKeyboard_LettersSwitch}, {L.WindowsKeyboard_LettersDescription}");
			if (WindowsKeyboardRegions.FindRecursively(page).OfType<TableOptionsSheet>()
				.Any(sheet => sheet.KeyboardVoice is not null))
				lines.Add(L.WindowsKeyboard_HelpMicrophone);
			if (page is Pages.ChessLabPage)
				lines.Add(L.WindowsKeyboard_HelpChess);
		}
		// Awaits dismissal of the alert; focus is restored only if the window is still in front on
		// the same page.
		await page.DisplayAlertAsync(L.WindowsKeyboard_HelpTitle,
			string.Join(Environment.NewLine, lines), L.PieceActions_Close);
		if (_foreground && Page() == page) NativeFocus(focused);
	}

	/// <summary>Joins or leaves the table's round voice, else the private call, else the council session.</summary>
	private async Task ToggleMicrophone(Microsoft.Maui.Controls.Page page)
	{
		// Priority: a table sheet's round voice, then an active private call with a known
		// microphone state, then presence in the council session, else a message that no voice is
		// available.
		var roundVoice = WindowsKeyboardRegions.FindRecursively(page).OfType<TableOptionsSheet>()
			.Select(sheet => sheet.KeyboardVoice)
			.FirstOrDefault(model => model is not null);
		if (roundVoice is not null)
		{
			// When the primary command cannot run, the microphone state is read out if joined,
			// otherwise an unavailable message.
			if (roundVoice.PrimaryCommand.CanExecute(null))
				await roundVoice.PrimaryCommand.ExecuteAsync();
			else
				Say(roundVoice.Joined
					? roundVoice.MicrophoneText : L.WindowsKeyboard_MicrophoneUnavailable);
			return;
		}

		if (PrivateCallSession.Current is { Active: true, MicrophoneOn: not null } call)
		{
			await call.ToggleMicrophoneAsync();
			// The state is spoken only while the call page is not visible.
			if (!call.CallPageVisible)
				Say(call.MicrophoneOn.GetValueOrDefault()
					? L.LoungeVoice_MicOn : L.LoungeVoice_MicOff);
			return;
		}

		// The council room page announces the state itself.
		if (CouncilCarrySession.Current is { Present: true } council)
		{
			// Without a seat the microphone can still be switched off if already on; only
			// switching it on is refused.
			if (!council.CanSpeak && council.Voice?.MicrophoneEnabled != true)
			{
				Say(L.WindowsKeyboard_MicrophoneNeedsSeat);
				return;
			}
			await council.MicrophoneAsync();
			if (page is not Pages.CouncilRoomPage)
				Say(council.Voice?.MicrophoneEnabled == true
					? L.LoungeVoice_MicOn : L.LoungeVoice_MicOff);
			return;
		}
		Say(L.WindowsKeyboard_MicrophoneNowhere);
	}

	private async Task MeasureLatency(Microsoft.Maui.Controls.Page page)
	{
		var left = false;
		if (OnlineServices.Current.Server is not { } server)
		{
			Say(L.Latency_NoServer);
			return;
		}
		// The five-second limit covers all three probes together, not each one.
		using var work = new CancellationTokenSource(TimeSpan.FromSeconds(5));
		_ping = work;
		EventHandler leave = (_, _) => { left = true; work.Cancel(); };
		page.Disappearing += leave;
		Say(L.Latency_Measuring);
		// A result is spoken only if the page was not left and is still shown, this probe is still
		// registered, the window is in front, the server is unchanged and no popup is open.
		var current = () => !left && _ping == work && _foreground && Page() == page &&
			OnlineServices.Current.Server == server && !PopupOpen();
		try
		{
			// Three probes run one after another and the median is spoken. Example: 40, 120 and 45
			// ms sort to 40, 45, 120, so 45 is announced and the slow outlier is ignored.
			var values = new double[3];
			for (var i = 0; i < values.Length; i++)
				values[i] = await ServerLatency.MeasureAsync(_http, server, work.Token);
			Array.Sort(values);
			if (!work.IsCancellationRequested && current())
				Say(L.Latency_Value(Math.Round(values[1])));
		}
		catch (OperationCanceledException)
		{
			// Cancellation comes from the timeout, from leaving the page or from deactivation; the
			// staleness check keeps the last two silent. Other exception types reach Run's fault
			// log.
			if (current()) Say(L.Latency_Failed);
		}
		catch (HttpRequestException)
		{
			if (current()) Say(L.Latency_Failed);
		}
		finally
		{
			// _ping is cleared only if it still holds this probe's token.
			page.Disappearing -= leave;
			if (_ping == work) _ping = null;
		}
	}

	/// <summary>
	/// Reads the logged message at the given position; pressing the same key again within
	/// 1.5 seconds moves focus to the message instead.
	/// </summary>
	private void ReadLoggedMessage(Microsoft.Maui.Controls.Page page,
		Func<IReadOnlyList<WindowsKeyboardRegions.LoggedMessage>> logged, int ordinal)
	{
		// ordinal is 1-based. Example: with two messages, ordinal 3 reports no message at 3; with
		// none, that there are no messages.
		var messages = logged();
		if (messages.Count < ordinal)
		{
			_lastMessageKey = null;
			Say(messages.Count == 0
				? L.WindowsKeyboard_NoMessages : L.WindowsKeyboard_NoMessageAt(ordinal));
			return;
		}
		var entry = messages[ordinal - 1];
		// A repeat needs the same page and ordinal within 1.5 s. The stored key is cleared on a
		// repeat, so a third quick press reads the message again.
		var again = _lastMessageKey is { } last && last.Page == page && last.Key == ordinal &&
			DateTime.UtcNow - last.At < TimeSpan.FromSeconds(1.5);
		_lastMessageKey = again ? null : (page, ordinal, DateTime.UtcNow);
		if (again)
		{
			var target = entry.Target();
			// Without a visible target, the repeat falls back to reading the message aloud.
			if (target is not null && ScreenReaderFocus.IsEffectivelyVisible(target))
			{
				var visit = _navigationVersion;
				_ = Run(GameKeyboardCommand.None,
					() => MoveFocus(page, target, () => visit == _navigationVersion && _foreground &&
						Page() == page && !PopupOpen()));
				return;
			}
		}
		Say(entry.Speech);
	}

	/// <summary>
	/// Relies on the enum declaring every shell section command between NextTab and ProfileTab.
	/// </summary>
	private static bool IsShellCommand(GameKeyboardCommand command) =>
		command is >= GameKeyboardCommand.NextTab and <= GameKeyboardCommand.ProfileTab;

	private async Task MoveVisits(Microsoft.Maui.Controls.Page page, Microsoft.Maui.Controls.View? focused, GameKeyboardCommand command)
	{
		// current() stays true only while no newer input arrived, the window is in front, the same
		// page is shown and no popup is open.
		var visit = _navigationVersion;
		var current = () => visit == _navigationVersion && _foreground && Page() == page && !PopupOpen();
		if (IsShellCommand(command))
		{
			if (_window.Page is not LabShell shell || shell.Navigation.ModalStack.Count > 0) return;
			var relative = command is GameKeyboardCommand.NextTab or GameKeyboardCommand.PreviousTab;
			// NextTab and PreviousTab are relative steps of +1 and -1; the rest are absolute
			// section indices, with any other shell command mapping to 3.
			var section = command switch
			{
				GameKeyboardCommand.NextTab => 1,
				GameKeyboardCommand.PreviousTab => -1,
				GameKeyboardCommand.GamesTab => 0,
				GameKeyboardCommand.CouncilsTab => 1,
				GameKeyboardCommand.FriendsTab => 2,
				_ => 3
			};
			await shell.SelectSection(section, relative);
			// current captures the page variable, so reassigning it below makes the staleness
			// check compare against the new section's page.
			if (visit != _navigationVersion || !_foreground || Page() is not { } shown) return;
			// Focus the remembered control of the new section once its controls are there.
			page = shown;
			// Up to 12 tries 25 ms apart for the section's controls to appear; the last remembered
			// control wins, else the first focusable one.
			for (var attempt = 0; current() && attempt < 12; attempt++)
			{
				var controls = Visible(page);
				var remembered = Alive(_focusMemory.GetOrCreateValue(page).Last, controls) ?? controls.FirstOrDefault();
				if (remembered is not null)
				{
					await MoveFocus(page, remembered, current);
					return;
				}
				await Task.Delay(25);
			}
			return;
		}
		if (command == GameKeyboardCommand.Back)
		{
			// Back closes an open table sheet first; otherwise the back button is sent only with
			// somewhere to go: a modal page, a navigation stack deeper than one, or a table top
			// bar.
			if (WindowsKeyboardRegions.FindRecursively(page).OfType<TableOptionsSheet>().Any(sheet => sheet.TryClose()))
				return;
			if (page.Navigation.ModalStack.Count > 0 ||
				page.Navigation.NavigationStack.Count > 1 ||
				WindowsKeyboardRegions.FindRecursively(page).OfType<TableTopBar>().Any())
				_window.Page?.SendBackButtonPressed();
			return;
		}
		if (command == GameKeyboardCommand.Search)
		{
			var persistent = WindowsKeyboardRegions.GetSearchEntry(page);
			// Yields once so focus moves after the key event handler has returned.
			await Task.Yield();
			if (persistent is not null) await MoveFocus(page, persistent, current);
			return;
		}
		var visible = Visible(page);
		if (visible.Length == 0) return;
		Microsoft.Maui.Controls.View? next = null;
		// Null when no managed view has focus.
		var key = focused is null ? null : Region(page, focused);
		switch (command)
		{
		// Cycle through the regions, landing on each region's remembered control.
		case GameKeyboardCommand.NextRegion:
		case GameKeyboardCommand.PreviousRegion:
			// Regions follow the order of their first control in Visible's list. Example with 3
			// regions: from index 0, previous gives (0 - 1 + 3) % 3 = 2; with focus outside every
			// region, next starts at 0 and previous at 2.
			var regions = visible.GroupBy(view => Region(page, view)).ToArray();
			var at = Array.FindIndex(regions, grouping => object.Equals(grouping.Key, key));
			var backward = command == GameKeyboardCommand.PreviousRegion;
			var index = at < 0
				? backward ? regions.Length - 1 : 0
				: (at + (backward ? -1 : 1) + regions.Length) % regions.Length;
			next = Remembered(page, regions[index].Key, regions[index].ToArray());
			break;
		case GameKeyboardCommand.FirstItem:
		case GameKeyboardCommand.LastItem:
			// Orders the focused region by row then column, or the whole page when nothing is
			// focused.
			var inRegion = GroupBy(page, key is null
				? visible
				: visible.Where(view => object.Equals(Region(page, view), key)));
			next = command == GameKeyboardCommand.FirstItem
				? inRegion.FirstOrDefault() : inRegion.LastOrDefault();
			break;
		case GameKeyboardCommand.PageStart:
			// Logical positions add scroll offsets, so controls in scrolled content sort by their
			// place in the content.
			next = GroupBy(page, visible, logical: true).FirstOrDefault();
			break;
		case GameKeyboardCommand.PageEnd:
			next = GroupBy(page, visible, logical: true).LastOrDefault();
			break;
		// Page Up/Down move by one viewport inside the scroll view holding the focus.
		case GameKeyboardCommand.PageUp:
		case GameKeyboardCommand.PageDown:
			// Pages within the nearest ScrollView that can scroll; without one, the focused region
			// or the whole page is paged instead.
			var scroll = focused is null ? null :
				Ancestors(focused).OfType<Microsoft.Maui.Controls.ScrollView>()
					.FirstOrDefault(view => view.Orientation != Microsoft.Maui.ScrollOrientation.Neither);
			var sequence = GroupBy(page, scroll is null
				? visible.Where(view => key is null || object.Equals(Region(page, view), key))
				: visible.Where(view => Ancestors(view).Contains(scroll)));
			var horizontal = scroll?.Orientation == Microsoft.Maui.ScrollOrientation.Horizontal;
			var direction = scroll?.FlowDirection == Microsoft.Maui.FlowDirection.RightToLeft ? -1 : 1;
			// The scrolling axis comes first: for a horizontal scroll X, negated in right-to-left,
			// then Y; otherwise Y then X. The length is the scroll view's width or height, or the
			// page height without one.
			var points = sequence.Select(view =>
			{
				var p = Position(view, page);
				return new KeyboardPageNavigation.Point(horizontal ? p.X * direction : p.Y, horizontal ? p.Y : p.X);
			}).ToArray();
			var length = horizontal ? scroll!.Width : scroll?.Height ?? page.Height;
			// A negative target means no move; the focused index is -1 when focus is outside the
			// sequence.
			var target = KeyboardPageNavigation.Target(points, Array.IndexOf(sequence, focused), length,
				command == GameKeyboardCommand.PageUp);
			if (target >= 0) next = sequence[target];
			break;
		case GameKeyboardCommand.TurnAction:
		case GameKeyboardCommand.Players:
			// Players looks for views with the Page role and TurnAction for the RoundTimings role,
			// preferring the remembered one.
			var role = command == GameKeyboardCommand.Players
				? AccessibilityRoles.Page : AccessibilityRoles.RoundTimings;
			next = Remembered(page, role,
				visible.Where(view => object.Equals(WindowsKeyboardRegions.FindCommand(view), role)).ToArray());
			break;
		case GameKeyboardCommand.PlayingArea:
			// Fallbacks: the remembered playing control if still visible, then the RoundShot role,
			// then the first native tab stop, then any playing control.
			var playing = visible.Where(IsPlaying).ToArray();
			next = Alive(_focusMemory.GetOrCreateValue(page).Playing, playing) ??
				playing.FirstOrDefault(view => WindowsKeyboardRegions.FindCommand(view) as string == AccessibilityRoles.RoundShot) ??
				playing.FirstOrDefault(view => view.Handler?.PlatformView is Microsoft.UI.Xaml.Controls.Control { IsTabStop: true }) ??
				playing.FirstOrDefault();
			break;
		}
		// Only the three targeted jumps announce a missing target; other commands fail silently.
		if (next is not null) await MoveFocus(page, next, current);
		else if (command is GameKeyboardCommand.TurnAction or GameKeyboardCommand.Players or GameKeyboardCommand.PlayingArea)
			Say(L.WindowsKeyboard_TargetUnavailable);
	}

	/// <summary>Arrow keys outside a navigation group: the spatially nearest control in that direction.</summary>
	private async Task ArrowMove(Microsoft.Maui.Controls.Page page, Microsoft.Maui.Controls.View? focused, int key)
	{
		var visit = _navigationVersion;
		var controls = GroupBy(page, Visible(page), logical: true);
		var target = KeyboardArrowNavigation.Target(controls.Select(view =>
		{
			var point = Position(view, page);
			return new KeyboardArrowNavigation.Point(point.X, point.Y);
		}).ToArray(), Array.IndexOf(controls, focused), key);
		// A negative target, or one equal to the focused control, means no move.
		if (target < 0 || controls[target] == focused) return;
		await MoveFocus(page, controls[target],
			() => visit == _navigationVersion && _foreground && Page() == page && !PopupOpen());
	}

	private async Task FocusEdit(Microsoft.Maui.Controls.Page page)
	{
		var visit = _navigationVersion;
		// Yields once so focus moves after the key event handler has returned, then looks the
		// writing control up.
		await Task.Yield();
		var target = WindowsKeyboardRegions.GetWriting(page);
		if (target is null) return;
		await MoveFocus(page, target,
			() => visit == _navigationVersion && _foreground && Page() == page && !PopupOpen());
	}

	private async Task MoveFocus(Microsoft.Maui.Controls.Page page, Microsoft.Maui.Controls.View target, Func<bool> current)
	{
		// A control that is still loading gets a few frames to become focusable.
		for (var attempt = 0; current() && ScreenReaderFocus.IsEffectivelyVisible(target) &&
			!Enabled(target) && attempt < 12; attempt++)
			await Task.Delay(25);
		if (!current() || !Enabled(target)) return;
		if (target.Handler?.PlatformView is Microsoft.UI.Xaml.UIElement platform)
			platform.StartBringIntoView(new Microsoft.UI.Xaml.BringIntoViewOptions { AnimationDesired = false });
		ScreenReaderFocus.MarkKeyboardIntent();
		// Buttons in a registered group are focused through the group; other views must accept
		// native focus, and only then is the target remembered.
		if (target is Microsoft.Maui.Controls.Button button &&
			WindowsKeyboardRegions.GetButtonGroup(button) is { } group)
			group.Focus(button);
		else if (!NativeFocus(target))
			return;
		Remember(page, target);
	}

	/// <summary>Yields the managed parents of an element.</summary>
	private static System.Collections.Generic.IEnumerable<Microsoft.Maui.Controls.Element> Ancestors(
		Microsoft.Maui.Controls.Element element)
	{
		// Starts at the parent, so the element itself is never yielded.
		for (var current = element.Parent; current is not null; current = current.Parent)
		{
			yield return current;
		}
	}

	private static bool Focusable(Microsoft.Maui.Controls.View view)
	{
		// Usable, plus one of: a native tab stop, a selectable text block, or membership in a
		// button group.
		if (!Enabled(view)) return false;
		if (view.Handler?.PlatformView is Microsoft.UI.Xaml.UIElement { IsTabStop: true }) return true;
		if (view.Handler?.PlatformView is Microsoft.UI.Xaml.Controls.TextBlock { IsTextSelectionEnabled: true }) return true;
		return WindowsKeyboardRegions.GetButtonGroup(view) is not null;
	}

	private static Microsoft.Maui.Controls.View[] Visible(Microsoft.Maui.Controls.Page page) =>
		WindowsKeyboardRegions.FindRecursively(page).Where(Focusable).ToArray();

	/// <summary>
	/// The region a control belongs to: its registered role, else the outermost container
	/// below the page's single-child layout chain.
	/// </summary>
	private static object Region(Microsoft.Maui.Controls.Page page, Microsoft.Maui.Controls.View view)
	{
		// Example: ContentPage → Grid holding only a VerticalStackLayout with two Borders of
		// buttons. The descent stops at the stack, whose two children both hold focusable content;
		// a button in the first Border walks up to that Border and gets it as region. Inside a
		// ScrollView the descent starts at its content.
		var role = WindowsKeyboardRegions.FindCommand(view);
		if (role is not null) return role;
		var container = Ancestors(view).OfType<Microsoft.Maui.Controls.ScrollView>().FirstOrDefault()?.Content ??
			(page as Microsoft.Maui.Controls.ContentPage)?.Content;
		while (container is Microsoft.Maui.Controls.Layout layout)
		{
			var children = layout.Children.OfType<Microsoft.Maui.Controls.View>()
				.Where(child => WindowsKeyboardRegions.FindRecursively(child).Any(Focusable))
				.ToArray();
			if (children.Length != 1 || children[0] is not Microsoft.Maui.Controls.Layout) break;
			container = children[0];
		}
		Microsoft.Maui.Controls.Element region = view;
		// Stops just below the container, or below the page when the view lies outside the
		// container.
		while (region.Parent is { } parent && parent != container && parent is not Microsoft.Maui.Controls.Page)
			region = parent;
		if (region is Microsoft.Maui.Controls.Layout or Microsoft.Maui.Controls.ContentView or Microsoft.Maui.Controls.Border)
			return region;
		return (object?)container ?? page;
	}

	private static bool IsPlaying(Microsoft.Maui.Controls.View view)
	{
		// RoundShot and Current roles always count; other views count only as button-group members
		// not tagged Options, RoundTimings or Settings.
		var role = WindowsKeyboardRegions.FindCommand(view) as string;
		if (role == AccessibilityRoles.RoundShot || role == AccessibilityRoles.Current) return true;
		return WindowsKeyboardRegions.GetButtonGroup(view) is not null &&
			!(role == AccessibilityRoles.Options || role == AccessibilityRoles.RoundTimings ||
				role == AccessibilityRoles.Settings);
	}

	/// <summary>
	/// Weak references let remembered controls be collected with their page's content; Regions is
	/// keyed by whatever Region returns, a role or an element.
	/// </summary>
	private sealed class FocusMemory
	{
		internal System.WeakReference<Microsoft.Maui.Controls.View>? Last;
		internal System.WeakReference<Microsoft.Maui.Controls.View>? Playing;
		internal readonly Dictionary<object, System.WeakReference<Microsoft.Maui.Controls.View>> Regions = new();
	}

	private void Remember(Microsoft.Maui.Controls.Page page, Microsoft.Maui.Controls.View? view)
	{
		// Unfocusable views are never stored, so memory only points at controls a later jump can
		// land on.
		if (view is null || !Focusable(view)) return;
		var memory = _focusMemory.GetOrCreateValue(page);
		memory.Last = new(view);
		memory.Regions[Region(page, view)] = new(view);
		if (IsPlaying(view)) memory.Playing = new(view);
	}

	private static Microsoft.Maui.Controls.View? Alive(System.WeakReference<Microsoft.Maui.Controls.View>? saved,
		Microsoft.Maui.Controls.View[] visible)
	{
		// A saved view counts only while alive and still in the current visible list.
		return saved is not null && saved.TryGetTarget(out var view) && visible.Contains(view) ? view : null;
	}

	private Microsoft.Maui.Controls.View? Remembered(Microsoft.Maui.Controls.Page page, object key,
		Microsoft.Maui.Controls.View[] visible)
	{
		// Falls back to the first control that owns directional keys, then to the first control.
		_focusMemory.GetOrCreateValue(page).Regions.TryGetValue(key, out var saved);
		return Alive(saved, visible) ??
			visible.FirstOrDefault(FocusOwnsDirectionalKeys) ?? visible.FirstOrDefault();
	}

	/// <summary>Position of a control relative to the page.</summary>
	private static (double X, double Y) Position(Microsoft.Maui.Controls.View button, Microsoft.Maui.Controls.Page page)
	{
		// Views without native elements fall back to their layout X and Y, which MAUI gives
		// relative to the parent.
		if (button.Handler?.PlatformView is Microsoft.UI.Xaml.UIElement native &&
			page.Handler?.PlatformView is Microsoft.UI.Xaml.UIElement root)
		{
			var point = native.TransformToVisual(root).TransformPoint(new Windows.Foundation.Point(0, 0));
			return (point.X, point.Y);
		}
		return (button.X, button.Y);
	}

	/// <summary>
	/// Orders controls by row, then by column in reading direction. With <paramref name="logical"/>
	/// the scroll offsets of the enclosing scroll views are added.
	/// </summary>
	private static Microsoft.Maui.Controls.View[] GroupBy(Microsoft.Maui.Controls.Page page,
		System.Collections.Generic.IEnumerable<Microsoft.Maui.Controls.View> visible, bool logical = false)
	{
		(double X, double Y) Place(Microsoft.Maui.Controls.View view)
		{
			var position = Position(view, page);
			if (logical)
			{
				// Each enclosing scroll view adds its offset, so nested scrolls accumulate.
				foreach (var scroll in Ancestors(view).OfType<Microsoft.Maui.Controls.ScrollView>())
					position = (position.X + scroll.ScrollX, position.Y + scroll.ScrollY);
			}
			return position;
		}
		// Rows come from rounded Y, so controls at Y 9.6 and 10.4 share row 10 and are then
		// ordered by X, negated in right-to-left views so the rightmost comes first.
		return visible.OrderBy(view => System.Math.Round(Place(view).Y)).ThenBy(view =>
			Place(view).X * (view.FlowDirection == Microsoft.Maui.FlowDirection.RightToLeft ? -1 : 1)).ToArray();
	}
}
