/*
 * Record of a person's social profile, whose trailing council, presence, match and title fields
 * are optional.
 */
using System;

namespace Alsatix.Contracts;

public sealed record SocialPerson(
    Guid PlayerId,
    long PublicNumber,
    string UserName,
    string DisplayName,
    string Avatar,
    int Level,
    string Nickname,
    bool NotificationsMuted,

    Guid? CouncilId = null,
    string? CouncilName = null,
    string? CountryCode = null,
    bool Online = false,
    string? PlayingRules = null,
    Guid? MatchId = null,
    TournamentTitle? Champion = null)
{
    /// <summary>
    /// A null, empty or whitespace-only Nickname falls back to DisplayName.
    /// </summary>
    public string Name => string.IsNullOrWhiteSpace(Nickname) ? DisplayName : Nickname;
}
