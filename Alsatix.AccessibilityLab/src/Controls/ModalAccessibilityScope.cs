namespace Alsatix.AccessibilityLab.Controls;

/// <summary>
/// While a sheet is open over a view, the view behind it leaves the accessibility tree, so the
/// screen reader stays in the sheet; disposing the scope puts it back. The static helpers move the
/// reader's focus to a control or read one out.
/// </summary>
internal sealed class ModalAccessibilityScope : IDisposable
{
    private readonly VisualElement _background;

    /// <param name="addEscape">Kept for callers: Escape is handled by the page that owns the sheet.</param>
    public ModalAccessibilityScope(VisualElement background, bool addEscape)
    {
        _background = background;
        AutomationProperties.SetExcludedWithChildren(background, true);
    }

    /// <summary>Reads the sheet's title once the sheet is on screen.</summary>
    public Task AnnounceOpenedAsync(string title) =>
        _background.Dispatcher.DispatchAsync(() => SemanticScreenReader.Default.Announce(title));

    public void Dispose() => AutomationProperties.SetExcludedWithChildren(_background, false);

    public static void Focus(VisualElement target) => target.SetSemanticFocus();

    public static void Mark(VisualElement target) => Focus(target);

    public static void A(VisualElement target) => Focus(target);

    public static void Announce(VisualElement target) =>
        SemanticScreenReader.Default.Announce(SemanticProperties.GetDescription(target)
            ?? (target as Button)?.Text ?? (target as Label)?.Text ?? string.Empty);
}
