/*
 * Describes a computed domino board layout: grid size, tile size, gap and one placement rectangle
 * per tile. The overall size comes from an explicit frame when one is set, otherwise from the
 * farthest tile edges.
 */
using System.Diagnostics.CodeAnalysis;
using Alsatix.Domino;
using Alsatix.Presentation.Services;
using Alsatix.Localization;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace Alsatix.AccessibilityLab.Controls;

public sealed record DominoBoardLayoutResult(
    int Columns,
    int Rows,
    double TileWidth,
    double TileHeight,
    double Gap,
    IReadOnlyList<DominoBoardPlacement> Tiles)
{
    public double? FrameWidth { get; init; }
    public double? FrameHeight { get; init; }
    /// <summary>
    /// Tiles ending at 40 and 90 give 90. An empty list gives 0, because Max would throw on it.
    /// </summary>
    public double Width => FrameWidth ?? (Tiles.Count == 0 ? 0 : Tiles.Max(piece => piece.X + piece.Width));
    public double Height => FrameHeight ?? (Tiles.Count == 0 ? 0 : Tiles.Max(piece => piece.Y + piece.Height));
}

public readonly record struct DominoBoardPlacement(
    int Index,
    BoardPosition Position,
    bool ReverseFace,
    double X,
    double Y,
    double Width,
    double Height,
    bool IsVertical)
{
    /// <summary>
    /// With X 10 and Width 30, the center is 25.
    /// </summary>
    public double CenterX => X + Width / 2;
    public double CenterY => Y + Height / 2;
}
