/*
 * Builds a centered, monospaced picker for one part of a birth date, using the given title as both
 * its visible title and its screen-reader description. On Android it also requests a fixed height
 * of 176, above the 52 minimum used on every platform.
 */
using System;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using static Alsatix.AccessibilityLab.Controls.GameStyle;

namespace Alsatix.AccessibilityLab.Controls;

public sealed class BirthDateWheel : Picker
{
    public BirthDateWheel(string title, string id)
    {
        Title = title;
        AutomationId = id;
        FontFamily = Alsatix.Accessibility.AlsatixFonts.Mono;
        FontSize = 15;
        HorizontalTextAlignment = TextAlignment.Center;
        HorizontalOptions = LayoutOptions.Fill;
        MinimumHeightRequest = 52;
        if (OperatingSystem.IsAndroid()) HeightRequest = 176;
        BindColor(this, TextColorProperty, Ink);
        SemanticProperties.SetDescription(this, title);
    }
}
