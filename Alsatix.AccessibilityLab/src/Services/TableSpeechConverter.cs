/*
 * Turns a bound value into spoken table text for MAUI bindings by passing its string form and the
 * injected ITableSpeech to TableSpeech.SpeechText.
 */
using System.Globalization;
using Alsatix.Localization;
using Alsatix.Presentation.Services;
using Microsoft.Maui.Controls;
namespace Alsatix.AccessibilityLab.Services;

/// <summary>Value converter that produces table speech for a bound value.</summary>
internal sealed class TableSpeechConverter(ITableSpeech table) : IValueConverter
{
    /// <summary>
    /// A null value, or one whose ToString returns null, falls back to L.Aria_Label; targetType,
    /// parameter and culture are ignored.
    /// </summary>
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        => TableSpeech.SpeechText(table, value?.ToString() ?? L.Aria_Label);

    /// <summary>
    /// This always throws, so the converter only suits bindings that never write back to the
    /// source.
    /// </summary>
    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        => throw new NotSupportedException();
}
