namespace Alsatix.Presentation.ViewModels;

/// <summary>One timeline entry of an investigation: its kind, its text and the seat it concerns (-1 for none).</summary>
public sealed record InvestigationMoment(string Kind, string Text, int Seat = -1);
