using Alsatix.AccessibilityLab.Services;

namespace Alsatix.AccessibilityLab.Controls;

/// <summary>A switch for one of the table's ambience cues. It persists its own preference
/// and refreshes the ambience when toggled.</summary>
public sealed class TableAmbienceToggle : Grid
{
    public TableAmbienceToggle(TableAmbience ambience, string preferenceKey, string id, string label)
    {
        ColumnDefinitions.Add(new(GridLength.Star));
        ColumnDefinitions.Add(new(GridLength.Auto));
        ColumnSpacing = 12;
        Add(GameStyle.Label(label, 16));
        var toggle = new Switch { IsToggled = Preferences.Default.Get(preferenceKey, true), AutomationId = id };
        SemanticProperties.SetDescription(toggle, label);
        toggle.Toggled += (_, args) =>
        {
            Preferences.Default.Set(preferenceKey, args.Value);
            ambience.Refresh();
        };
        Grid.SetColumn(toggle, 1);
        Add(toggle);
    }
}
