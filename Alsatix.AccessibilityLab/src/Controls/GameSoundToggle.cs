/*
 * Lays out a label next to a switch that turns a GameSoundEffects instance on or off. Each change
 * saves the choice to preferences, stops playback when turned off, then invokes the optional
 * changed callback.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;
using Alsatix.AccessibilityLab.Services;

namespace Alsatix.AccessibilityLab.Controls;

public sealed class GameSoundToggle : Grid

{

    /// <summary>Switch bound to a GameSoundEffects instance. The user choice is persisted.</summary>
    public GameSoundToggle(GameSoundEffects sounds, string id, string? label = null, System.Action? changed = null)

    {

        label ??= Alsatix.Localization.L.Table_GameSounds;

        ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));

        ColumnDefinitions.Add(new ColumnDefinition(GridLength.Auto));

        ColumnSpacing = 12;

        Add(GameStyle.Label(label));

        // The switch starts from sounds.Enabled, not from the stored preference, so the caller
        // must load the preference into sounds beforehand for them to agree.
        var toggle = new Switch { IsToggled = sounds.Enabled, AutomationId = id };

        SemanticProperties.SetDescription(toggle, label);

        toggle.Toggled += (_, e) =>

        {

            sounds.Enabled = e.Value;

            Preferences.Default.Set(Alsatix.AccessibilityLab.Services.GameSoundEffects.EnabledPreferenceKey, e.Value);

            if (!e.Value) sounds.Stop();

            changed?.Invoke();

        };

        Grid.SetColumn(toggle, 1);

        Add(toggle);

    }

}
