/*
 * Immutable records for a spectator's view of a player, listed tables to watch, requests to watch
 * a match, their results and table management commands.
 */
using System;
using System.Collections.Generic;

namespace Alsatix.Contracts;

public sealed record SpectatorView(
    Guid PlayerId,
    string DisplayName,
    string AvatarId,
    bool MicrophoneAllowed);

public sealed record SpectatingTable(
    Guid MatchId,
    string RulesVersion,
    string HostName,
    IReadOnlyList<TableParticipantView> Players,
    int Spectators,
    bool HasTicket,
    string Visibility,
    string? InvitedBy = null,
    int EntryFee = 200);

/// <summary>
/// AcceptedFee defaults to 200, matching SpectatingTable's default EntryFee, while every Supports
/// flag and ResumeOnly default to false and RulesGeneration to 1.
/// </summary>
public sealed record SpectatingRequest(
    Guid MatchId,
    int AcceptedFee = 200,
    bool ResumeOnly = false,
    bool SupportsNinetyNine = false,
    bool SupportsSplendor = false,
    bool SupportsFarkle = false,
    bool SupportsClocks = false,
    int RulesGeneration = 1);

/// <summary>
/// Unless the caller sets them, ErrorCode stays null and Charged stays false.
/// </summary>
public sealed record SpectatingResult(
    bool Success,
    string? ErrorCode = null,
    bool Charged = false);

public sealed record SpectatingManagement(
    Guid MatchId,
    string Action,
    Guid? TargetId = null,
    string? Visibility = null);
