using Alsatix.Localization;

namespace Alsatix.AccessibilityLab.Controls;

/// <summary>
/// The actions offered on one piece: the button's context menu holds them, and
/// <see cref="ActivateFocused"/> lists them in a sheet. Each action answers whether it ran.
/// </summary>
internal sealed class PieceAccessibilityActions : IDisposable
{
    private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<Button, PieceAccessibilityActions> Attached = new();
    private readonly Button _button;
    private readonly Func<string>? _describe;
    private readonly (string Name, Func<bool> Act)[] _actions;
    private readonly MenuFlyout _menu = new();
    private bool _disposed;

    public PieceAccessibilityActions(Button button, (string Name, Func<bool> Act)[] actions)
        : this(button, (Func<string>?)null, actions)
    {
    }

    /// <summary>The title of the sheet <see cref="Open"/> lists the actions in.</summary>
    public string? MenuTitle { get; init; }

    /// <summary>Each action is spoken as <paramref name="speak"/> says for its name.</summary>
    public PieceAccessibilityActions(Button button, Func<string, string>? speak, (string Name, Func<bool> Act)[] actions)
        : this(button, (Func<string>?)null, actions)
    {
        if (speak is null) return;
        foreach (var item in _menu.OfType<MenuFlyoutItem>()) SemanticProperties.SetDescription(item, speak(item.Text));
    }

    public PieceAccessibilityActions(Button button, Func<string>? describe, (string Name, Func<bool> Act)[] actions)
    {
        _button = button;
        _describe = describe;
        _actions = actions;
        foreach (var (name, act) in actions)
        {
            var item = new MenuFlyoutItem { Text = name };
            item.Clicked += (_, _) => { if (!_disposed) act(); };
            _menu.Add(item);
        }
        FlyoutBase.SetContextFlyout(button, _menu);
        Attached.AddOrUpdate(button, this);
    }

    /// <summary>The actions now attached to a button, if any.</summary>
    public static PieceAccessibilityActions? For(Button button) => Attached.TryGetValue(button, out var actions) ? actions : null;

    public void Open() => _ = ActivateFocused();

    /// <summary>Lists the actions, titled by the piece's description, and runs the one chosen.</summary>
    public async Task ActivateFocused()
    {
        Element? parent = _button;
        while (parent is not null and not Page) parent = parent.Parent;
        if (_disposed || parent is not Page page) return;
        var title = MenuTitle ?? _describe?.Invoke() ?? SemanticProperties.GetDescription(_button) ?? _button.Text;
        var choice = await page.DisplayActionSheetAsync(title, L.Common_Back, null, _actions.Select(action => action.Name).ToArray());
        if (!_disposed && _actions.FirstOrDefault(action => action.Name == choice) is { Act: { } act }) act();
    }

    public void Dispose()
    {
        _disposed = true;
        if (ReferenceEquals(FlyoutBase.GetContextFlyout(_button), _menu)) FlyoutBase.SetContextFlyout(_button, null);
        if (For(_button) == this) Attached.Remove(_button);
    }
}
