using Alsatix.Localization;

namespace Alsatix.AccessibilityLab.Controls;

/// A labelled advanced-options region. It opens by default when the content
/// owns a wide detail column and closes in a single column. A keyboard or
/// assistive-technology user can choose either state with the same control.
public sealed class GameOptionsSection : VerticalStackLayout
{
    private readonly Button _toggle;
    private readonly View _details;
    private readonly string _title;
    private bool _expanded, _chosen, _initialized;

    public GameOptionsSection(string title, string id, View details)
    {
        Spacing = 12;
        _title = title;
        _details = details;
        _toggle = GameStyle.Button(title, id, Toggle,
            true, false, false);
        Add(_toggle);
        Add(details);
        SetExpanded(false);
    }

    public void AdaptToWidth(double width)
    {
        if (_initialized || width <= 0)
        {
            return;
        }

        _initialized = true;
        if (!_chosen)
        {
            SetExpanded(width >= 900);
        }
    }

    private void SetExpanded(bool expanded)
    {
        _expanded = expanded;
        _details.IsVisible = expanded;
        _toggle.Text = expanded ? L.Disclosure_Hide(_title) : L.Disclosure_Show(_title);
        SemanticProperties.SetDescription(_toggle,
            L.Disclosure_Description(_title, expanded ? L.Disclosure_Expanded : L.Disclosure_Collapsed));
    }

    private void Toggle()
    {
        _chosen = true;
        SetExpanded(!_expanded);
    }
}
