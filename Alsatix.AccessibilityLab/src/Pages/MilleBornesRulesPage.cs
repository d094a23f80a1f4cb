/*
 * Builds a static Mille Bornes rules page with a size-28 heading, the rules text at 17, and a
 * muted source line at 15.
 */
using Alsatix.AccessibilityLab.Controls;
using Alsatix.Localization;

namespace Alsatix.AccessibilityLab.Pages;

/// <summary>Shows the match rules for Mille Bornes.</summary>
public sealed class MilleBornesRulesPage : ClubPage
{
    /// <inheritdoc/>
    public MilleBornesRulesPage() : base(L.Mille_RulesTitle)
    {
        Body.Add(GameStyle.Title(L.Mille_Rules_Heading, 28));
        Body.Add(GameStyle.Label(L.Mille_Rules_Text, 17));
        Body.Add(GameStyle.Label(L.Mille_Rules_Source, 15, GameStyle.Muted));
    }
}
