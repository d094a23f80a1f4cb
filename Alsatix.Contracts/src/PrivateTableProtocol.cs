/*
 * Defines the immutable messages for a private table: its disconnect policy, its setup, the
 * commands sent against a session, and its live pause and bot state. Options nest inside the
 * configuration, and a configuration can ride along on a session command. Each record re-declares
 * its positional properties over explicit readonly fields, which are set from the primary
 * constructor and can be replaced through init accessors or `with`.
 */
using System;
using System.Text.Json.Serialization;

namespace Alsatix.Contracts;

/// <summary>
/// The constructor does not check the policy, so any string is kept; callers must use Valid to
/// reject unknown values.
/// </summary>
public sealed record PrivateTableOptions(string DisconnectPolicy = "wait")
{
    private readonly string disconnectPolicy=DisconnectPolicy;

    public string DisconnectPolicy{get=>disconnectPolicy;init=>disconnectPolicy=value;}

    /// <summary>
    /// Only the exact lowercase strings "wait" and "bot" pass, so null, "Bot" or " wait" all return
    /// false.
    /// </summary>
    public static bool Valid(string? value)=>value is"wait"or"bot";

    /// <summary>
    /// Only exactly "bot" selects the first text; every other value, including invalid ones, falls
    /// through to the waiting text.
    /// </summary>
    public string Description=>DisconnectPolicy=="bot"
        ?"يتولى البوت المقعد بعد دقيقة من الانقطاع، ويعود لصاحبه عند اتصاله. نتيجة المقعد لصاحبه."
        :"ننتظر الصديق عشر دقائق عند انقطاعه قبل تطبيق الانسحاب.";
}

public sealed record PrivateTableConfiguration(int PlayerCount,string RulesVersion,string TimeControl,Guid[] SeatOrder,PrivateTableOptions Options)
{
    private readonly int playerCount=PlayerCount;
    private readonly string rulesVersion=RulesVersion;
    private readonly string timeControl=TimeControl;
    private readonly Guid[] seatOrder=SeatOrder;
    private readonly PrivateTableOptions options=Options;

    public int PlayerCount{get=>playerCount;init=>playerCount=value;}

    public string RulesVersion{get=>rulesVersion;init=>rulesVersion=value;}

    public string TimeControl{get=>timeControl;init=>timeControl=value;}

    /// <summary>
    /// The array is held by reference, so `with` copies share it and mutating its elements changes
    /// every copy.
    /// </summary>
    public Guid[] SeatOrder{get=>seatOrder;init=>seatOrder=value;}

    public PrivateTableOptions Options{get=>options;init=>options=value;}
}

public sealed record PrivateTableSessionCommand(Guid RequestId,long ExpectedRevision,string Action,Guid? TargetId=null,PrivateTableConfiguration?Configuration=null,bool?ManualDominoDraw=null)
{
    private readonly Guid requestId=RequestId;
    private readonly long expectedRevision=ExpectedRevision;
    private readonly string action=Action;
    private readonly Guid?targetId=TargetId;
    private readonly PrivateTableConfiguration?configuration=Configuration;
    private readonly bool?manualDominoDraw=ManualDominoDraw;

    public Guid RequestId{get=>requestId;init=>requestId=value;}

    public long ExpectedRevision{get=>expectedRevision;init=>expectedRevision=value;}

    public string Action{get=>action;init=>action=value;}

    public Guid? TargetId{get=>targetId;init=>targetId=value;}

    public PrivateTableConfiguration?Configuration{get=>configuration;init=>configuration=value;}

    /// <summary>
    /// Only this property is left out of System.Text.Json output when null; a null TargetId or
    /// Configuration is still written as null under default options.
    /// </summary>
    [property:JsonIgnore(Condition=JsonIgnoreCondition.WhenWritingNull)]
    public bool?ManualDominoDraw{get=>manualDominoDraw;init=>manualDominoDraw=value;}
}

/// <summary>
/// Record equality compares the Guid arrays by reference, so two runtimes holding equal approval
/// lists in different arrays are not equal.
/// </summary>
public sealed record PrivateTableRuntime(Guid MatchId,bool Paused,DateTimeOffset?PauseUntil,Guid?PauseRequestedBy,Guid[] PauseApprovals,Guid[] TemporaryBots,DateTimeOffset?RequestExpiresAt=null,int PauseCount=0)
{
    private readonly Guid matchId=MatchId;
    private readonly bool paused=Paused;
    private readonly DateTimeOffset?pauseUntil=PauseUntil;
    private readonly Guid?pauseRequestedBy=PauseRequestedBy;
    private readonly Guid[]pauseApprovals=PauseApprovals;
    private readonly Guid[]temporaryBots=TemporaryBots;
    private readonly DateTimeOffset?requestExpiresAt=RequestExpiresAt;
    private readonly int pauseCount=PauseCount;

    public Guid MatchId{get=>matchId;init=>matchId=value;}

    public bool Paused{get=>paused;init=>paused=value;}

    public DateTimeOffset?PauseUntil{get=>pauseUntil;init=>pauseUntil=value;}

    public Guid?PauseRequestedBy{get=>pauseRequestedBy;init=>pauseRequestedBy=value;}

    public Guid[]PauseApprovals{get=>pauseApprovals;init=>pauseApprovals=value;}

    public Guid[]TemporaryBots{get=>temporaryBots;init=>temporaryBots=value;}

    public DateTimeOffset?RequestExpiresAt{get=>requestExpiresAt;init=>requestExpiresAt=value;}

    public int PauseCount{get=>pauseCount;init=>pauseCount=value;}
}
