using Microsoft.Maui.Controls;
using Microsoft.Maui.Layouts;

namespace Alsatix.AccessibilityLab.Controls;

/// <summary>
/// A table's prominent status line. The player orients by touch: this line is where
/// each action's outcome appears, in place of whatever prompt the screen otherwise
/// shows, and returns to the prompt a few seconds later.
/// </summary>
internal sealed class TableStatusLine : Label
{
    private int _alert;
    private bool _alerting;
    private string _prompt = string.Empty;

    public TableStatusLine(double reserve = 44)
    {
        FontSize = 17;
        FontFamily = GameStyle.Fonts.Text;
        TextColor = GameStyle.OnFelt;
        LineBreakMode = LineBreakMode.WordWrap;
        MaxLines = 2;
        MinimumHeightRequest = reserve;
        HorizontalTextAlignment = TextAlignment.Center;
        VerticalTextAlignment = TextAlignment.Center;
        AutomationProperties.SetIsInAccessibleTree(this, false);
    }

    /// <summary>What the line returns to once no action is in flight.</summary>
    public string Prompt
    {
        get => _prompt;
        set
        {
            _prompt = value ?? string.Empty;
            if (!_alerting)
            {
                Text = _prompt;
            }
        }
    }

    public void Show(string message, int milliseconds = 4500)
    {
        if (string.IsNullOrWhiteSpace(message))
        {
            return;
        }
        var alert = ++_alert;
        _alerting = true;
        Text = message;
        TextColor = GameStyle.Gold;
        Dispatcher.DispatchDelayed(
            TimeSpan.FromMilliseconds(milliseconds),
            () =>
            {
                if (alert != _alert)
                {
                    return;
                }
                _alerting = false;
                TextColor = GameStyle.OnFelt;
                Text = _prompt;
            });
    }
}
