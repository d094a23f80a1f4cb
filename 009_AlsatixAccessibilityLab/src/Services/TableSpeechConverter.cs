using System.Globalization;
using Alsatix.Localization.Extensions;
using Alsatix.Presentation.Services;
using Microsoft.Maui.Controls;
namespace Alsatix.AccessibilityLab.Services;

/// <summary>Value converter that produces table speech for a bound value.</summary>
internal sealed class TableSpeechConverter(ITableSpeech table) : IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        => TableSpeech.SpeechText(table, value?.ToString() ?? L.Get("aria", "label"));

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        => throw new NotSupportedException();
}
