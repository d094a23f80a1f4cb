/*
 * A WebView shrunk to one pixel, hidden, transparent to input and excluded with its children from
 * the accessibility tree. It runs scripts without being shown or announced, and RunScriptAsync
 * returns the result of evaluating the given JavaScript.
 */
using System.Threading.Tasks;

namespace Alsatix.AccessibilityLab.Controls;

public sealed class VoiceEngineWebView : WebView
{
    public VoiceEngineWebView()
    {
        WidthRequest = 1;
        HeightRequest = 1;
        MaximumWidthRequest = 1;
        MaximumHeightRequest = 1;
        HorizontalOptions = LayoutOptions.Start;
        VerticalOptions = LayoutOptions.Start;
        Opacity = 0;
        BackgroundColor = Colors.Transparent;
        InputTransparent = true;
        IsVisible = false;
        AutomationProperties.SetIsInAccessibleTree(this, false);
        AutomationProperties.SetExcludedWithChildren(this, true);
    }

    public async Task<string?> RunScriptAsync(string script)
        => await EvaluateJavaScriptAsync(script);
}
