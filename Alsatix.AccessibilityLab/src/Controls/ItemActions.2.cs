using Microsoft.Maui.Controls;

namespace Alsatix.AccessibilityLab.Controls;

/// <summary>A per-item Actions menu built on a button. Each entry pairs an
/// action name with the command it runs; the menu is rebuilt only when the
/// title, the key or the set of entries changes.</summary>
internal sealed class ItemActions : IDisposable
{
    private readonly Button _button;
    private PieceAccessibilityActions? _actions;
    private string _signature;

    public ItemActions(Button button)
    {
        _button = button;
        // Rebuild only on a genuinely new item set or title.
        _signature = string.Empty;
    }

    internal static bool Supported => false;

    internal void Set(string title, IEnumerable<(string Action, Func<bool> Command)> definitions,
        object? key = null)
    {
        var list = definitions.ToArray();
        var value = $"{key}{'\u001F'}{title}{'\u001F'}{string.Join('\u001F', list.Select(d => d.Action))}";
        if (value == _signature) return;
        _actions?.Dispose();
        _signature = value;
        _actions = list.Length > 0
            ? new PieceAccessibilityActions(_button, list) { MenuTitle = title }
            : null;
    }

    public void Dispose()
    {
        _actions?.Dispose();
        _actions = null;
        _signature = string.Empty;
    }
}
