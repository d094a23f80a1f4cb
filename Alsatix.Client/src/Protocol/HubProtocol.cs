namespace Alsatix.Client;

/// <summary>The platform hub's route, its liveness method and its server-change event.</summary>
public static class AlsatixRoutes
{
    public const string Hub = "hubs/platform";
    public const string Ticks = "api/ticks";
    public const string MethodTicks = "Ticks";
    public const string EventServerChanged = "ServerChanged";
}

public static class HubMethods
{
    public const string GetCommunicationVersion = "GetCommunicationVersion";
    public const string GetMySpectatingTables = "GetMySpectatingTables";
    public const string ResumeTableMatchSession = "ResumeTableMatchSession";
    public const string GetSnapshot = "GetSnapshot";
    public const string GetChess = "GetChess";
    public const string GetRace = "GetRace";
    public const string GetJackaroo = "GetJackaroo";
    public const string GetNinetyNine = "GetNinetyNine";
    public const string GetScopa = "GetScopa";
    public const string GetEstimation = "GetEstimation";
    public const string GetMilleBornes = "GetMilleBornes";
    public const string GetSplendor = "GetSplendor";
    public const string GetFarkle = "GetFarkle";
    public const string GetBackgammon = "GetBackgammon";
    public const string GetInvestigation = "GetInvestigation";
}

public static class PlatformHubMethods
{
    public const string GetProtocolVersion = "GetProtocolVersion";
    public const string GetKeepAliveInterval = "GetKeepAliveInterval";
    public const string GetTableChatSnapshot = "GetTableChatSnapshot";
    public const string SendTableChat = "SendTableChat";
    public const string SendTableReaction = "SendTableReaction";
}

public static class PlatformEndpointContract
{
    public const string JoinQueue = "JoinQueue";
    public const string AcknowledgeQueueCancellation = "AcknowledgeQueueCancellation";
    public const string Cancel = "Cancel";
    public const string Withdraw = "Withdraw";
}

public static class SessionActionNames
{
    public const string GetQueueStatus = "GetQueueStatus";
    public const string Heartbeat = "Heartbeat";
    public const string Spectate = "Spectate";
    public const string GetSpectatorSnapshot = "GetSpectatorSnapshot";
}

public static class ClientEvents
{
    public const string GetSpectatableTables = "GetSpectatableTables";
    public const string ManageSpectating = "ManageSpectating";
    public const string InviteSpectating = "InviteSpectating";
    public const string GetSpectatingList = "GetSpectatingList";
    public const string GetTableGifts = "GetTableGifts";
}

public static class AlsatixHubContract
{
    public const string SendGiftToTable = "SendGiftToTable";
    public const string JoinTeamQueue = "JoinTeamQueue";
    public const string CreateTeam = "CreateTeam";
    public const string JoinTeam = "JoinTeam";
    public const string StartTeamSearch = "StartTeamSearch";
    public const string CancelTeamSearch = "CancelTeamSearch";
    public const string GetTableReactions = "GetTableReactions";
    public const string ReadTeam = "ReadTeam";
}

/// <summary>The command types a <see cref="Alsatix.Contracts.CommandRequest"/> carries, one per game.</summary>
public static class CommandTypes
{
    public const string DominoApply = "DominoApply";
    public const string ChessApply = "ChessApply";
    public const string RaceApply = "RaceApply";
    public const string NinetyNineApply = "NinetyNineApply";
    public const string ScopaApply = "ScopaApply";
    public const string EstimationApply = "EstimationApply";
    public const string MilleBornesApply = "MilleBornesApply";
    public const string FarkleApply = "FarkleApply";
    public const string SplendorApply = "SplendorApply";
    public const string JackarooApply = "JackarooApply";
    public const string BackgammonApply = "BackgammonApply";
    public const string InvestigationApply = "InvestigationApply";
}

public static class AlsatixCommands
{
    public const string FinishedStatus = "completed";
    public const string AbandonedStatus = "abandoned";
}
