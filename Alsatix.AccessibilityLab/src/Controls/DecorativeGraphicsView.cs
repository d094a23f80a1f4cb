/*
 * A graphics view that ignores input and is excluded, with its children, from the accessibility
 * tree.
 */
using Microsoft.Maui.Controls;

namespace Alsatix.AccessibilityLab.Controls;

public sealed class DecorativeGraphicsView : GraphicsView
{
    public DecorativeGraphicsView()
    {
        InputTransparent = true;
        AutomationProperties.SetIsInAccessibleTree(this, false);
        AutomationProperties.SetExcludedWithChildren(this, true);
    }
}
