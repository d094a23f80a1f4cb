/*
 * Maps tournament notice keys, tournament and fixture statuses, schedule modes and player states
 * to localized display strings. Each method is an independent switch with no shared state. They
 * differ in fallback: Notice, Status and Fixture return an unrecognized input unchanged, while
 * Mode and PlayerState fall back to a default localized label.
 */
using Alsatix.Localization;

namespace Alsatix.Presentation.Services;

/// <summary>
/// Translates tournament states and attention notices at the UI boundary. The
/// service sends stable statuses and machine notice keys; the presentation
/// layer owns the player's language.
/// </summary>
public static class LocalizedTournamentText
{
	/// <summary>
	/// Three notice keys are matched as literal strings, not contract constants. Any other key is
	/// returned as given, and a null notice becomes an empty string.
	/// </summary>
	public static string Notice(string notice) => notice switch
	{
		"tournament.notice.checkInOpen" => L.TournamentSchedule_CheckInNotice,
		"tournament.notice.started" => L.TournamentSchedule_StartedNotice,
		"tournament.notice.extended" => L.TournamentSchedule_ExtendedNotice,
		Alsatix.Contracts.TournamentNoticeCodes.Cancelled => L.TournamentSchedule_CancelledNotice,
		Alsatix.Contracts.TournamentNoticeCodes.CancelledMinimum => L.TournamentNotice_CancelledMinimum,
		Alsatix.Contracts.TournamentNoticeCodes.RescheduleRequired => L.TournamentNotice_RescheduleRequired,
		Alsatix.Contracts.TournamentNoticeCodes.PlayerBusy => L.TournamentNotice_PlayerBusy,
		Alsatix.Contracts.TournamentNoticeCodes.NoChampion => L.TournamentNotice_NoChampion,
		_ => notice ?? ""
	};

	/// <summary>
	/// Unknown statuses pass through unchanged, so the result is null only when the input is null.
	/// </summary>
	public static string? Status(string? status) => status switch
	{
		Alsatix.Contracts.TournamentStatuses.Draft => L.TournamentStatus_Draft,
		Alsatix.Contracts.TournamentStatuses.Upcoming => L.TournamentStatus_Upcoming,
		Alsatix.Contracts.TournamentStatuses.Running => L.TournamentStatus_Running,
		Alsatix.Contracts.TournamentStatuses.Paused => L.TournamentStatus_Paused,
		Alsatix.Contracts.TournamentStatuses.Review => L.TournamentStatus_Review,
		Alsatix.Contracts.TournamentStatuses.Completed => L.TournamentStatus_Completed,
		Alsatix.Contracts.TournamentStatuses.Cancelled => L.TournamentStatus_Cancelled,
		_ => status
	};

	/// <summary>
	/// Queued and Waiting are matched only here. Review maps to a fixture-specific label rather
	/// than the tournament one. Unmatched values pass through as in Status.
	/// </summary>
	public static string? Fixture(string? status) => status switch
	{
		Alsatix.Contracts.TournamentStatuses.Queued => L.TournamentSchedule_Queued,
		Alsatix.Contracts.TournamentStatuses.Waiting => L.TournamentStatus_Waiting,
		Alsatix.Contracts.TournamentStatuses.Running => L.TournamentStatus_Running,
		Alsatix.Contracts.TournamentStatuses.Completed => L.TournamentStatus_Completed,
		Alsatix.Contracts.TournamentStatuses.Review => L.TournamentStatus_FixtureReview,
		_ => status
	};

	/// <summary>
	/// A null mode, or any mode other than Target or Both, reads as the scheduled mode.
	/// </summary>
	public static string Mode(string? mode) => mode switch
	{
		Alsatix.Contracts.TournamentScheduleModes.Target => L.TournamentSchedule_ModeTarget,
		Alsatix.Contracts.TournamentScheduleModes.Both => L.TournamentSchedule_ModeBoth,
		_ => L.TournamentSchedule_ModeScheduled
	};

	/// <summary>
	/// A null or unknown state reads as registered, so the raw state text is never shown.
	/// </summary>
	public static string PlayerState(string? state) => state switch
	{
		Alsatix.Contracts.TournamentPlayerStates.Ready => L.TournamentSchedule_Ready,
		Alsatix.Contracts.TournamentPlayerStates.Waitlist => L.TournamentSchedule_Waitlist,
		Alsatix.Contracts.TournamentPlayerStates.WaitlistReady => L.TournamentSchedule_WaitlistReady,
		Alsatix.Contracts.TournamentPlayerStates.Missed => L.TournamentSchedule_Missed,
		_ => L.TournamentSchedule_Registered
	};
}
