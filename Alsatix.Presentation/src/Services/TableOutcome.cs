namespace Alsatix.Presentation.Services;

/// <summary>Outcome of a board game for each participant.</summary>
public enum TableOutcome { Won, Lost, Draw, Ended }
