/*
 * Keeps one set of named accessibility actions on a button and rebuilds it only when the identity,
 * title or action names change. Set disposes the old actions before replacing them, and an empty
 * list leaves no actions attached. Dispose clears the signature so the next Set always rebuilds.
 */
namespace Alsatix.AccessibilityLab.Controls;

internal sealed class ItemActions : IDisposable
{
    private Button _owner;
    private PieceAccessibilityActions? _actions;
    private string? _signature;

    public ItemActions(Button button) { _owner = button; _signature = string.Empty; }
    internal static bool Supported => false;

    internal void Set(string title,
        IEnumerable<(string Name, Func<bool> Run)> definitions, object? identity = null)
    {
        var actions = definitions.ToArray();
        // The strings are joined with a unit separator between them, so identity 7, title "Move"
        // and the names "Up" and "Down" give "7\u001FMove\u001FUp\u001FDown".
        var signature = identity + "\u001F" + title + "\u001F"
            + string.Join("\u001F", actions.Select(d => d.Name));
        if (signature == _signature)
            return;
        _actions?.Dispose();
        _signature = signature;
        _actions = actions.Length == 0 ? null
            : new PieceAccessibilityActions(_owner, actions) { MenuTitle = title };
    }

    public void Dispose()
    {
        _actions?.Dispose();
        _actions = null;
        _signature = string.Empty;
    }
}
