/*
 * Provides a chainable extension that sets a MAUI button's screen-reader description.
 */
namespace Alsatix.AccessibilityLab.Pages;

internal static class CommunityButtonSemantics
{
    internal static Microsoft.Maui.Controls.Button WithSemanticDescription(this Microsoft.Maui.Controls.Button button, string description)
    {
        Microsoft.Maui.Controls.SemanticProperties.SetDescription(button, description);
        // Returns the same button so further calls can be chained.
        return button;
    }
}
