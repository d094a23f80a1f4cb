using Microsoft.Maui.Graphics;

namespace Alsatix.AccessibilityLab.Controls;

/// <summary>
/// One colour treatment for <see cref="DiceView"/>'s face. The styles define
/// how the same neutral pip geometry is coloured.
/// </summary>
public sealed record DiceStyle(
    Color Body,
    Color Shade,
    Color Edge,
    Color Pip,
    Color? AcePip = null,
    float Gloss = .38f,
    bool Photographed = false)
{
    /// <summary>
    /// Style for a die drawn from a photograph.
    /// </summary>
    public static DiceStyle Photo { get; } = new(
        Color.FromArgb("#E8E0CC"),
        Color.FromArgb("#EEF3F8"),
        Color.FromArgb("#B9B0A2"),
        Color.FromArgb("#C2242B"),
        AcePip: null,
        Gloss: .38f,
        Photographed: true);

    /// <summary>
    /// Ivory body with dark pips.
    /// </summary>
    public static DiceStyle Ivory { get; } = new(
        Color.FromArgb("#E8E7E0"),
        Color.FromArgb("#C8C7BE"),
        Color.FromArgb("#B1AFA5"),
        Color.FromArgb("#242428"));

    /// <summary>
    /// Bone ivory body with jade pips and a red ace pip.
    /// </summary>
    public static DiceStyle Pearl { get; } = new(
        Color.FromArgb("#E8E0CC"),
        Color.FromArgb("#C8BFA8"),
        Color.FromArgb("#B9B0A2"),
        Color.FromArgb("#2E7D5B"),
        AcePip: Color.FromArgb("#B42318"));

    /// <summary>
    /// Antique gold body with walnut pips.
    /// </summary>
    public static DiceStyle Gold { get; } = new(
        Color.FromArgb("#E2B755"),
        Color.FromArgb("#9A7420"),
        Color.FromArgb("#B8902B"),
        Color.FromArgb("#49311A"),
        Gloss: .62f);
}

/// <summary>
/// A real die photograph: one cell of a sprite sheet.
/// </summary>
public readonly record struct DicePhotograph(
    Microsoft.Maui.Graphics.IImage Sheet,
    int Column,
    int Row,
    int Columns,
    int Rows);
