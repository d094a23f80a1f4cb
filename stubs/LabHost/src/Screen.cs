// Stand-in for the MAUI platform host (Windows/Android), which cannot run here: what the platform would draw, as text —
// the page's title, then each visible label, entry, button, picker (with its items), switch, check box, slider, radio button
// and view with a tap gesture in order (each one a user acts on numbered), then the tabs.
using System.Reflection;
using System.Text;

namespace Alsatix.LabHost;

internal sealed class Screen
{
    private readonly StringBuilder _text = new();
    private readonly List<(Action Tap, bool Enabled)> _buttons = [];
    private readonly List<InputView> _entries = [];
    private readonly List<Picker> _pickers = [];
    private readonly List<Slider> _sliders = [];

    /// <summary>What a platform calls on a tap: the recognizer's command with its parameter, then its Tapped event.</summary>
    private static readonly MethodInfo SendTapped = typeof(TapGestureRecognizer).GetMethod("SendTapped", BindingFlags.Instance | BindingFlags.NonPublic)!;

    public string Text => _text.ToString();

    /// <summary>The page on show: the top modal page, else the window's page, down through its shell or navigation.</summary>
    public static Page? Shown(Window window) => Inner(window.Page?.Navigation.ModalStack.LastOrDefault() ?? window.Page);

    public static Screen Read(Window window)
    {
        var screen = new Screen();
        if (Shown(window) is not { } page) return screen;
        var title = string.IsNullOrWhiteSpace(page.Title) ? $"({page.GetType().Name})" : page.Title;
        screen._text.AppendLine($"# {title}");
        foreach (var item in page.ToolbarItems) screen.Button(item.Text, ((IMenuItemController)item).Activate, item.IsEnabled);
        screen.Walk(page);
        if (window.Page is Shell { CurrentItem: { } tabs } && window.Page.Navigation.ModalStack.Count == 0)
            foreach (var tab in tabs.Items.Where(tab => tab.IsVisible))
                screen.Button($"tab: {tab.Title}{(tab == tabs.CurrentItem ? " (open)" : "")}", () => tabs.CurrentItem = tab, true);
        return screen;
    }

    public bool Tap(int number)
    {
        if (number < 1 || number > _buttons.Count || !_buttons[number - 1].Enabled) return false;
        _buttons[number - 1].Tap();
        return true;
    }

    public bool Type(int number, string text)
    {
        if (number < 1 || number > _entries.Count) return false;
        _entries[number - 1].Text = text;
        return true;
    }

    public bool Pick(int number, int item)
    {
        if (number < 1 || number > _pickers.Count || !_pickers[number - 1].IsEnabled || item < 1 || item > _pickers[number - 1].Items.Count) return false;
        _pickers[number - 1].SelectedIndex = item - 1;
        return true;
    }

    public bool Set(int number, double value)
    {
        if (number < 1 || number > _sliders.Count || !_sliders[number - 1].IsEnabled) return false;
        _sliders[number - 1].Value = value;
        return true;
    }

    private static Page? Inner(Page? page) => page switch
    {
        Shell shell => Inner(shell.CurrentPage),
        NavigationPage navigation => Inner(navigation.CurrentPage),
        FlyoutPage flyout => Inner(flyout.Detail),
        TabbedPage tabs => Inner(tabs.CurrentPage),
        _ => page
    };

    /// <summary>Shows the visible views under <paramref name="parent"/>; inside a tappable view its labels are already its name.</summary>
    private void Walk(Element parent, bool labels = true)
    {
        foreach (var child in ((IVisualTreeElement)parent).GetVisualChildren().OfType<Element>())
        {
            if (child is VisualElement { IsVisible: false }) continue;
            switch (child)
            {
                case View view when view.GestureRecognizers.OfType<TapGestureRecognizer>().ToArray() is { Length: > 0 } taps:
                    var described = SemanticProperties.GetDescription(view) is { Length: > 0 };
                    Button(Name(view, described ? null : string.Join(" ", Labels(view))), () => { foreach (var tap in taps) SendTapped.Invoke(tap, [view, null]); }, view.IsEnabled);
                    Walk(view, false);
                    continue;
                case Label label:
                    var text = TextOf(label);
                    if (labels && !string.IsNullOrWhiteSpace(text)) _text.AppendLine(text);
                    continue;
                case Button button:
                    Button(Name(button, button.Text), ((IButton)button).Clicked, button.IsEnabled);
                    continue;
                case ImageButton image:
                    Button(Name(image, null), ((IButton)image).Clicked, image.IsEnabled);
                    continue;
                case InputView input:
                    _entries.Add(input);
                    var shown = input is Entry { IsPassword: true } ? new string('*', input.Text?.Length ?? 0) : input.Text;
                    _text.AppendLine($"<{_entries.Count}> {Name(input, input.Placeholder)}: {shown}");
                    continue;
                case Picker picker:
                    _pickers.Add(picker);
                    _text.AppendLine($"{{pick {_pickers.Count}}} {Name(picker, picker.Title)}: {picker.Items.ElementAtOrDefault(picker.SelectedIndex) ?? "(none)"}{(picker.IsEnabled ? "" : " (off)")}");
                    if (picker.Items.Count > 0) _text.AppendLine($"    {string.Join("; ", picker.Items.Select((item, i) => $"{i + 1} {item}"))}");
                    continue;
                case Switch toggle:
                    Button($"{Name(toggle, null)}: {(toggle.IsToggled ? "on" : "off")}", () => toggle.IsToggled = !toggle.IsToggled, toggle.IsEnabled);
                    continue;
                case CheckBox box:
                    Button($"{Name(box, null)}: {(box.IsChecked ? "on" : "off")}", () => box.IsChecked = !box.IsChecked, box.IsEnabled);
                    continue;
                case RadioButton radio:
                    Button($"{Name(radio, radio.Content as string)}: {(radio.IsChecked ? "checked" : "not checked")}", () => radio.IsChecked = true, radio.IsEnabled);
                    continue;
                case Slider slider:
                    _sliders.Add(slider);
                    _text.AppendLine(FormattableString.Invariant($"{{set {_sliders.Count}}} {Name(slider, null)}: {slider.Value:0.##} ({slider.Minimum:0.##} to {slider.Maximum:0.##}){(slider.IsEnabled ? "" : " (off)")}"));
                    continue;
            }
            Walk(child, labels);
        }
    }

    private static string? TextOf(Label label) => label.FormattedText is { } spans ? string.Concat(spans.Spans.Select(span => span.Text)) : label.Text;

    private static IEnumerable<string> Labels(Element element) => element switch
    {
        VisualElement { IsVisible: false } => [],
        Label label => string.IsNullOrWhiteSpace(TextOf(label)) ? [] : [TextOf(label)!],
        _ => ((IVisualTreeElement)element).GetVisualChildren().OfType<Element>().SelectMany(Labels)
    };

    private void Button(string name, Action tap, bool enabled)
    {
        _buttons.Add((tap, enabled));
        _text.AppendLine($"[{_buttons.Count}] {name}{(enabled ? "" : " (off)")}");
    }

    private static string Name(VisualElement view, string? text) =>
        !string.IsNullOrWhiteSpace(text) ? text
        : SemanticProperties.GetDescription(view) is { Length: > 0 } description ? description
        : AutomationProperties.GetName(view) is { Length: > 0 } name ? name
        : $"({view.AutomationId ?? view.GetType().Name})";
}
