namespace Alsatix.Contracts;

/// <summary>Public information about a played card; unplayed hands are never represented here.</summary>
public sealed record MilleBornesCardView(int Id, MilleBornesCardKind Kind, int Distance = 0);
