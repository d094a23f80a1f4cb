using Microsoft.Maui.Graphics;

namespace Alsatix.AccessibilityLab.Controls;

/// <summary>
/// A focusable, transparent, read-only multiline control whose spoken description is set apart from its text.
/// </summary>
internal static class KeyboardReadingText
{
    /// <summary>Builds one read-only editor with the given text, automation id and spoken description.</summary>
    internal static View Create(string text, string automationId, string speechText)
    {
        var editor = new Editor
        {
            Text = text,
            AutomationId = automationId,
            IsReadOnly = true,
            AutoSize = EditorAutoSizeOption.TextChanges,
            FontFamily = GameStyle.Fonts.Text,
            FontSize = 17,
            BackgroundColor = Colors.Transparent,
            MinimumHeightRequest = 48,
            HorizontalOptions = LayoutOptions.Fill,
        };
        GameStyle.BindColor(editor, Editor.TextColorProperty, GameStyle.Ink);
        SemanticProperties.SetDescription(editor, speechText);
        return editor;
    }
}
