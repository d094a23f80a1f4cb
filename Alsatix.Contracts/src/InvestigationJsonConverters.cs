using System.Text.Json.Serialization;

namespace Alsatix.Contracts;

/// <summary>Writes the last-action view's nullable investigation enums by name.</summary>
public sealed class InvestigationDeckJsonConverter : JsonStringEnumConverter<InvestigationDeck>;

public sealed class InvestigationToolKindJsonConverter : JsonStringEnumConverter<InvestigationToolKind>;

public sealed class InvestigationEventKindJsonConverter : JsonStringEnumConverter<InvestigationEventKind>;
