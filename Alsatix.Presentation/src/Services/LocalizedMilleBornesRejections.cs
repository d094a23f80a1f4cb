using Alsatix.Localization;

namespace Alsatix.Presentation.Services;

/// <summary>
/// Presents a structured Mille Bornes rejection as localized text. The shared
/// model deliberately transmits only the stable code.
/// </summary>
public static class LocalizedMilleBornesRejections
{
	/// <summary>
	/// Returns a localized reason. Unknown codes from an older or mismatched
	/// server produce a localized generic message rather than a raw identifier.
	/// </summary>
	public static string Reason(string code) => code switch
	{
		Alsatix.Contracts.MilleBornesRejectionCodes.NotYourTurn => L.Mille_Rejection_NotYourTurn,
		Alsatix.Contracts.MilleBornesRejectionCodes.NeedsRoll => L.Mille_Rejection_NeedsRoll,
		Alsatix.Contracts.MilleBornesRejectionCodes.Stopped => L.Mille_Rejection_Stopped,
		Alsatix.Contracts.MilleBornesRejectionCodes.NeedsFuel => L.Mille_Rejection_NeedsFuel,
		Alsatix.Contracts.MilleBornesRejectionCodes.NeedsSpareTire => L.Mille_Rejection_NeedsSpareTire,
		Alsatix.Contracts.MilleBornesRejectionCodes.NeedsRepairs => L.Mille_Rejection_NeedsRepairs,
		Alsatix.Contracts.MilleBornesRejectionCodes.SpeedLimit => L.Mille_Rejection_SpeedLimit,
		Alsatix.Contracts.MilleBornesRejectionCodes.DistanceExceeded => L.Mille_Rejection_DistanceExceeded,
		Alsatix.Contracts.MilleBornesRejectionCodes.TwoHundredsLimit => L.Mille_Rejection_TwoHundredsLimit,
		Alsatix.Contracts.MilleBornesRejectionCodes.ProtectedTarget => L.Mille_Rejection_ProtectedTarget,
		Alsatix.Contracts.MilleBornesRejectionCodes.TargetNotMoving => L.Mille_Rejection_TargetNotMoving,
		Alsatix.Contracts.MilleBornesRejectionCodes.AlreadyLimited => L.Mille_Rejection_AlreadyLimited,
		Alsatix.Contracts.MilleBornesRejectionCodes.RollNotNeeded => L.Mille_Rejection_RollNotNeeded,
		Alsatix.Contracts.MilleBornesRejectionCodes.NoSpeedLimit => L.Mille_Rejection_NoSpeedLimit,
		Alsatix.Contracts.MilleBornesRejectionCodes.NoFuelHazard => L.Mille_Rejection_NoFuelHazard,
		Alsatix.Contracts.MilleBornesRejectionCodes.NoFlatTire => L.Mille_Rejection_NoFlatTire,
		Alsatix.Contracts.MilleBornesRejectionCodes.NoAccident => L.Mille_Rejection_NoAccident,
		Alsatix.Contracts.MilleBornesRejectionCodes.DrawFirst => L.Mille_Rejection_DrawFirst,
		Alsatix.Contracts.MilleBornesRejectionCodes.AlreadyDrawn => L.Mille_Rejection_AlreadyDrawn,
		Alsatix.Contracts.MilleBornesRejectionCodes.ReactionPending => L.Mille_Rejection_ReactionPending,
		Alsatix.Contracts.MilleBornesRejectionCodes.NotReactionPlayer => L.Mille_Rejection_NotReactionPlayer,
		Alsatix.Contracts.MilleBornesRejectionCodes.WrongSafety => L.Mille_Rejection_WrongSafety,
		Alsatix.Contracts.MilleBornesRejectionCodes.InvalidTarget => L.Mille_Rejection_InvalidTarget,
		Alsatix.Contracts.MilleBornesRejectionCodes.CardNotInHand => L.Mille_Rejection_CardNotInHand,
		Alsatix.Contracts.MilleBornesRejectionCodes.GameFinished => L.Mille_Rejection_GameFinished,
		Alsatix.Contracts.MilleBornesRejectionCodes.PlayerWithdrew => L.Mille_Rejection_PlayerWithdrew,
		Alsatix.Contracts.MilleBornesRejectionCodes.WaitingForAcceptance => L.Mille_Rejection_WaitingForAcceptance,
		_ => L.Mille_Rejection_Unknown
	};
}
