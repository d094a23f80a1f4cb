namespace Alsatix.Contracts;

/// <summary>The stable Mille Bornes rejection codes (see MilleBornesRejectionText).</summary>
public static class MilleBornesRejectionCodes
{
    public const string NotYourTurn = "NotYourTurn";
    public const string NeedsRoll = "NeedsRoll";
    public const string Stopped = "Stopped";
    public const string NeedsFuel = "NeedsFuel";
    public const string NeedsSpareTire = "NeedsSpareTire";
    public const string NeedsRepairs = "NeedsRepairs";
    public const string SpeedLimit = "SpeedLimit";
    public const string DistanceExceeded = "DistanceExceeded";
    public const string TwoHundredsLimit = "TwoHundredsLimit";
    public const string ProtectedTarget = "ProtectedTarget";
    public const string TargetNotMoving = "TargetNotMoving";
    public const string AlreadyLimited = "AlreadyLimited";
    public const string RollNotNeeded = "RollNotNeeded";
    public const string NoSpeedLimit = "NoSpeedLimit";
    public const string NoFuelHazard = "NoFuelHazard";
    public const string NoFlatTire = "NoFlatTire";
    public const string NoAccident = "NoAccident";
    public const string DrawFirst = "DrawFirst";
    public const string AlreadyDrawn = "AlreadyDrawn";
    public const string ReactionPending = "ReactionPending";
    public const string NotReactionPlayer = "NotReactionPlayer";
    public const string WrongSafety = "WrongSafety";
    public const string InvalidTarget = "InvalidTarget";
    public const string CardNotInHand = "CardNotInHand";
    public const string GameFinished = "GameFinished";
    public const string PlayerWithdrew = "PlayerWithdrew";
    public const string WaitingForAcceptance = "WaitingForAcceptance";
    public const string IllegalPlay = "IllegalPlay";
}
