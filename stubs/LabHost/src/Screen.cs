// Stand-in for the MAUI platform host (Windows/Android), which cannot run here: what the platform would draw, as text —
// the page's title, then each visible label, entry and button in order (buttons and entries numbered), then the tabs.
using System.Text;

namespace Alsatix.LabHost;

internal sealed class Screen
{
    private readonly StringBuilder _text = new();
    private readonly List<(Action Tap, bool Enabled)> _buttons = [];
    private readonly List<InputView> _entries = [];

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

    private static Page? Inner(Page? page) => page switch
    {
        Shell shell => Inner(shell.CurrentPage),
        NavigationPage navigation => Inner(navigation.CurrentPage),
        FlyoutPage flyout => Inner(flyout.Detail),
        TabbedPage tabs => Inner(tabs.CurrentPage),
        _ => page
    };

    private void Walk(Element parent)
    {
        foreach (var child in ((IVisualTreeElement)parent).GetVisualChildren().OfType<Element>())
        {
            if (child is VisualElement { IsVisible: false }) continue;
            switch (child)
            {
                case Label label:
                    var text = label.FormattedText is { } spans ? string.Concat(spans.Spans.Select(span => span.Text)) : label.Text;
                    if (!string.IsNullOrWhiteSpace(text)) _text.AppendLine(text);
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
            }
            Walk(child);
        }
    }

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
