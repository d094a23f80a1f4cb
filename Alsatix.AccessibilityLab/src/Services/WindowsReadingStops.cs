/*
 * Appends a LabelHandler mapping so that each Windows TextBlock behind a MAUI Label has its text
 * selection and tab-stop state recomputed on load, on selected property changes and on each
 * mapping run. Update treats a label as readable when it has a semantic description, text or a
 * non-blank span, has not been removed from the accessible tree or set to the Raw view, and has no
 * hidden, disabled, excluded or input-transparent element in its parent chain. Navigate raises a
 * shared depth counter while it moves focus, so Tab skips labels, then recomputes them afterwards.
 * Labels mapped before Configure runs get no hooks, though ApplyPageLabels still updates them.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Handlers;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml;
using System.Runtime.CompilerServices;
using Label = Microsoft.Maui.Controls.Label;
using Page = Microsoft.Maui.Controls.Page;
using AutomationProperties = Microsoft.Maui.Controls.AutomationProperties;

namespace Alsatix.AccessibilityLab.Services;

/// <summary>
/// Makes read-only Windows labels stops in Narrator's reading navigation.
/// </summary>
internal static class WindowsReadingStops
{
    /// <summary>
    /// Marks labels that are already hooked without keeping them alive, so rerunning the mapping
    /// never adds duplicate Loaded or PropertyChanged handlers.
    /// </summary>
    static readonly ConditionalWeakTable<Label, object> Attached = new();
    /// <summary>
    /// Prevents the mapping from being appended more than once.
    /// </summary>
    static bool _configured;
    /// <summary>
    /// Nonzero while Navigate is running; Update then clears IsTabStop on every label it touches.
    /// </summary>
    static int _tabNavigationDepth;

    internal static void Configure()
    {
        if (_configured)
            return;
        _configured = true;
        LabelHandler.Mapper.AppendToMapping(
            ada.ctq.DK(),
            (handler, _) =>
            {
                if (handler.VirtualView is not Label label)
                    return;
                if (!Attached.TryGetValue(label, out var _))
                {
                    Attached.Add(label, new());
                    label.Loaded += (_, _) => Update(label);
                    label.PropertyChanged += (_, e) =>
                    {
                        var name = e.PropertyName;
                        // Only these property names, taken from ada.ctq, trigger a recompute;
                        // other changes leave the TextBlock alone.
                        if (name == ada.ctq.Sr() ||
                            name == ada.ctq.SS() ||
                            name == ada.ctq.kj() ||
                            name == ada.ctq.kK() ||
                            name == ada.ctq.Ss() ||
                            name == ada.ctq.ST())
                            Update(label);
                    };
                }
                // Runs on every mapping pass, including the first, so a freshly created TextBlock
                // gets its state right away.
                Update(label);
            });
    }

    internal static void ApplyPageLabels(Page page)
    {
        // Recomputes every label under the page in one pass, using the same recursive search as
        // Navigate.
        foreach (var label in WindowsKeyboardRegions.FindRecursively(page).OfType<Label>())
            Update(label);
    }

    /// <summary>Moves focus one keyboard stop, passing over the page's labels.</summary>

    internal static bool Navigate(
        Page page,
        UIElement container,
        bool backward)
    {
        // The array is built once so the same labels are updated before and after the focus move.
        var leaves = WindowsKeyboardRegions
            .FindRecursively(page)
            .OfType<Label>()
            .ToArray();
        // During TryMoveFocus the depth is 1, so readable labels report IsTabStop false and Tab
        // passes over them. The finally block drops the depth back and restores the labels, even
        // if the move throws.
        _tabNavigationDepth++;
        try
        {
            foreach (var label in leaves)
                Update(label);
            // SearchRoot confines the next or previous candidate to container; the result is false
            // when no element can take focus.
            return FocusManager.TryMoveFocus(
                backward
                    ? FocusNavigationDirection.Previous
                    : FocusNavigationDirection.Next,
                new FindNextElementOptions
                {
                    SearchRoot = container
                });
        }
        finally
        {
            _tabNavigationDepth--;
            foreach (var label in leaves)
                Update(label);
        }
    }

    internal static void Update(Label label)
    {
        // Labels without a TextBlock platform view are left untouched.
        if (label.Handler?.PlatformView is not TextBlock view)
            return;
        // A description alone counts, even when Text and every span are blank.
        var text =
            !String.IsNullOrWhiteSpace(
                SemanticProperties.GetDescription(label)) ||
            !String.IsNullOrWhiteSpace(label.Text) ||
            (label.FormattedText?.Spans.Any(
                s => !String.IsNullOrWhiteSpace(s.Text)) ?? false);
        // An unset IsInAccessibleTree (null) counts as included; only an explicit false excludes
        // the label.
        var visible = text &&
            AutomationProperties.GetIsInAccessibleTree(label) != false &&
            Microsoft.UI.Xaml.Automation.AutomationProperties.GetAccessibilityView(view) !=
                AccessibilityView.Raw;
        // The walk starts at the label itself and stops as soon as any element fails the test.
        for (Element? element = label; visible && element is not null;
            element = element.Parent)
            if (element is VisualElement v && (!v.IsVisible ||
                !v.IsEnabled ||
                AutomationProperties.GetExcludedWithChildren(v) == true ||
                v.InputTransparent))
                visible = false;
        // Selection follows the readability test directly; tab-stop status also requires that no
        // Navigate call is in progress.
        view.IsTextSelectionEnabled = visible;
        view.IsTabStop = visible && _tabNavigationDepth == 0;
        // Set on every update regardless of the outcome.
        view.UseSystemFocusVisuals = true;
    }
}
