/*
 * Records describe a versioned game catalog whose guides list player counts, online play and bot
 * allowance.
 */
namespace Alsatix.Contracts;

public sealed record GameGuide(
    string GameId,
    string RulesVersion,
    string Title,
    string Instructions,
    int[] PlayerCounts,
    bool Online,
    bool AllowBots);

public sealed record GameCatalog(int SchemaVersion, string Revision, GameGuide[] Games);
