/*
 * Keeps one music session per window in a static registry and works out, on every relevant event,
 * whether that window's track may play. The static switches (call state, the council guard set and
 * the stored Enabled preference) reach every live session through Update. Each session follows its
 * window's current page through application page events, shell navigation and window activation.
 * It also listens to focus changes on every InputView under that page, re-subscribing as
 * descendants are added or removed. Update turns all of this into the arguments passed to the
 * playback object, and Dispose removes the subscriptions and the registry entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;
using Alsatix.Presentation.Services;

namespace Alsatix.AccessibilityLab.Services;

/// <summary>
/// One background music session per window. The track plays while the window is in the
/// foreground and yields while a call is active, while the current page blocks it, while a
/// guard is held, or while a visible input has focus.
/// </summary>
public sealed class BackgroundMusicSession : IDisposable
{
    static readonly List<BackgroundMusicSession> Sessions = [];

    static readonly HashSet<object> CouncilMusicListeners = [];

    private static bool _callActive;

    internal static void SetCallActive(bool value)
    {
        // True only on the change from no call to a call, so sound effects stop once when a call
        // begins; a second true leaves them alone.
        var calledIn = value && !_callActive;
        _callActive = value;
        if (calledIn)
            GameSoundEffects.StopAll();
        TableAmbience.RefreshAll();
        // A copy is iterated so the registry can change while sessions update.
        foreach (var session in Sessions.ToArray())
            session.Update();
    }

    internal static void SetCouncilMusicGuard(object listener, bool active)
    {
        // Add and Remove return false when the set is unchanged, so a repeated guard or removing
        // an absent listener triggers no update; music yields while any listener is held.
        if (active ? CouncilMusicListeners.Add(listener) : CouncilMusicListeners.Remove(listener))
            foreach (var session in Sessions.ToArray())
                session.Update();
    }

    internal static bool CallActive => _callActive;

    public static bool Enabled
    {
        // Defaults to true when nothing has been stored.
        get => Preferences.Default.Get(nameof(Enabled), true);
        set
        {
            Preferences.Default.Set(nameof(Enabled), value);
            foreach (var session in Sessions.ToArray())
                session.Update();
        }
    }

    /// <summary>
    /// Attached flag, false by default, which Update reads on both the tracked page and the shell's
    /// current page.
    /// </summary>
    static readonly BindableProperty BlockedProperty = BindableProperty.CreateAttached(
        "BackgroundMusicBlocked", typeof(bool), typeof(BackgroundMusicSession), false);

    /// <summary>
    /// Marks a page on which the background music must not play.
    /// </summary>
    public static void BlockOn(Page page)
    {
        page.SetValue(BlockedProperty, true);
    }

    /// <summary>
    /// Suppresses the music of the session for the page's window; null when no session belongs
    /// to that window.
    /// </summary>
    public static IDisposable? Suppress(Page page) => Sessions.FirstOrDefault(session => session._window == page.Window)?._playback.Suppress();

    /// <summary>
    /// Starts a session for the given window.
    /// </summary>
    public static void Attach(Window window, Application application) => new BackgroundMusicSession(window, application);

    private BackgroundMusicSession(Window window, Application application)
    {
        _window = window;
        _application = application;
        // The static list holds the instance after Attach drops it, until Dispose removes it.
        Sessions.Add(this);
        _playback.Failed += static exception => AppFaultLog.Record("Background music", exception);
        application.PageAppearing += OnPageAppearing;
        application.PageDisappearing += OnPageDisappearing;
        // Activated and Resumed both mark the window as foreground; Deactivated and Stopped both
        // mark it as background.
        window.Activated += OnActivated;
        window.Resumed += OnActivated;
        window.Deactivated += OnDeactivated;
        window.Stopped += OnDeactivated;
        window.Destroying += OnDestroying;
        // Shell navigation is followed only when the window's root page is already a Shell at this
        // point.
        if (window.Page is Shell shell)
            shell.Navigated += OnShellNavigated;
    }

    private readonly BackgroundMusicPlayback _playback = new(new BackgroundMusicTrack());
    private readonly HashSet<VisualElement> _inputs = [];
    private readonly Window _window;
    private readonly Application _application;
    private Page? _page;
    private bool _foreground;
    private bool _disposed;

    private void OnPageAppearing(object? sender, Page page)
    {
        // Only ContentPages belonging to this window become the tracked page.
        if (page is ContentPage && page.Window == _window)
            TrackCurrentPage(page);
    }

    private void OnPageDisappearing(object? sender, Page page)
    {
        if (ReferenceEquals(_page, page))
            TrackCurrentPage(null);
    }

    private void OnActivated(object? sender, EventArgs e)
    {
        _foreground = true;
        // With no page tracked yet, the shell's current page is used, or the root page when there
        // is no Shell.
        if (_page is null)
            TrackCurrentPage((_window.Page as Shell)?.CurrentPage ?? _window.Page);
        else
            Update();
    }

    private void OnDeactivated(object? sender, EventArgs e)
    {
        _foreground = false;
        Update();
    }

    private void OnDestroying(object? sender, EventArgs e) => Dispose();

    private void OnShellNavigated(object? sender, ShellNavigatedEventArgs e) => TrackCurrentPage((_window.Page as Shell)?.CurrentPage);

    private void TrackCurrentPage(Page? current)
    {
        // The same page only needs a recompute, and its subscriptions stay as they are.
        if (ReferenceEquals(_page, current))
        {
            Update();
            return;
        }
        if (_page is { } previous)
        {
            previous.DescendantAdded -= OnDescendantAdded;
            previous.DescendantRemoved -= OnDescendantRemoved;
        }
        // Dropping every input from the old page first keeps _inputs limited to inputs under the
        // current page.
        foreach (var input in _inputs.ToArray())
            DetachInput(input);
        _page = current;
        if (current is not null)
        {
            current.DescendantAdded += OnDescendantAdded;
            current.DescendantRemoved += OnDescendantRemoved;
            foreach (var input in current.GetVisualTreeDescendants().OfType<VisualElement>())
                AttachInput(input);
        }
        Update();
    }

    private void OnDescendantAdded(object? sender, ElementEventArgs e)
    {
        if (e.Element is VisualElement element)
            AttachInput(element);
        // Inputs inside an added subtree are attached as well; because _inputs is a set, reaching
        // the same element twice attaches it once.
        if (e.Element is { } descendant)
            foreach (var input in descendant.GetVisualTreeDescendants().OfType<VisualElement>())
                AttachInput(input);
        Update();
    }

    private void OnDescendantRemoved(object? sender, ElementEventArgs e)
    {
        if (e.Element is VisualElement element)
            DetachInput(element);
        if (e.Element is { } descendant)
            foreach (var input in descendant.GetVisualTreeDescendants().OfType<VisualElement>())
                DetachInput(input);
        Update();
    }

    private void AttachInput(VisualElement element)
    {
        // Only InputView elements take part in the focus check.
        if (element is not InputView)
            return;
        if (_inputs.Add(element))
        {
            element.Focused += OnInputFocused;
            element.Unfocused += OnInputUnfocused;
        }
    }

    private void DetachInput(VisualElement element)
    {
        if (!_inputs.Remove(element))
            return;
        element.Focused -= OnInputFocused;
        element.Unfocused -= OnInputUnfocused;
    }

    private void OnInputFocused(object? sender, FocusEventArgs e) => Update();
    /// <summary>
    /// Dispatching runs the recompute after the current event handling returns, instead of at once.
    /// </summary>
    private void OnInputUnfocused(object? sender, FocusEventArgs e) => _window.Dispatcher.Dispatch(Update);

    private void Update()
    {
        if (_disposed)
            return;
        var page = _page;
        // Example: during a call, or while any council guard is held, yields is true whatever the
        // page; with no tracked page it is true as well.
        var yields = _callActive || page is null || (bool)page.GetValue(BlockedProperty) || CouncilMusicListeners.Count > 0;
        // The shell's current page can block the music as well.
        if (_window.Page is Shell shell && shell.CurrentPage is { } shellPage)
            yields |= (bool)shellPage.GetValue(BlockedProperty);
        _playback.Update(
            enabled: Enabled,
            foreground: _foreground,
            allowedPage: !yields,
            // A focused input only counts while it is actually on screen.
            writing: _inputs.Any(input => input.IsFocused && AreAncestorsVisible(input)));
    }

    /// <summary>
    /// IsVisible does not cascade up the tree, so the walk is the only way to read "on screen"
    /// rather than just presence.
    /// </summary>
    private static bool AreAncestorsVisible(VisualElement element)
    {
        for (Element? current = element; current is not null; current = current.Parent)
            if (current is VisualElement visual && !visual.IsVisible)
                return false;
        return true;
    }

    public void Dispose()
    {
        if (_disposed)
            return;
        // This runs before _disposed is set, so page and input handlers are unhooked and the
        // playback gets a final Update.
        TrackCurrentPage(null);
        _disposed = true;
        _playback.Dispose();
        Sessions.Remove(this);
        _application.PageAppearing -= OnPageAppearing;
        _application.PageDisappearing -= OnPageDisappearing;
        _window.Activated -= OnActivated;
        _window.Resumed -= OnActivated;
        _window.Deactivated -= OnDeactivated;
        _window.Stopped -= OnDeactivated;
        _window.Destroying -= OnDestroying;
        if (_window.Page is Shell shell)
            shell.Navigated -= OnShellNavigated;
    }
}
