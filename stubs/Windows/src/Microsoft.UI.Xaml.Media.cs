// Inert stand-in for the Windows App SDK / WinRT types that Alsatix.AccessibilityLab calls; nothing here runs on this machine.
using Microsoft.UI.Xaml.Controls.Primitives;
using Windows.Foundation;

namespace Microsoft.UI.Xaml.Media;

public static class VisualTreeHelper
{
    public static DependencyObject? GetParent(DependencyObject reference) => null;

    public static IReadOnlyList<Popup> GetOpenPopupsForXamlRoot(XamlRoot xamlRoot) => [];
}

public class GeneralTransform
{
    public Point TransformPoint(Point point) => default;
}

public class Brush : DependencyObject
{
}

public sealed class SolidColorBrush : Brush
{
    public SolidColorBrush(Windows.UI.Color color)
    {
    }
}
