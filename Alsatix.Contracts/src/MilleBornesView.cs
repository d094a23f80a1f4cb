namespace Alsatix.Contracts;

/// <summary>Mille Bornes server-owned viewer snapshot. It never contains opponent hands or the deck.</summary>
public sealed record MilleBornesView(
    System.Guid MatchId,
    string RulesVersion,
    string Status,
    System.Guid ViewerId,
    int PlayerCount,
    int CurrentPlayer,
    System.Guid? TurnPlayerId,
    bool TeamPlay,
    string Phase,
    int TargetDistance,
    int DeckCount,
    MilleBornesCardView DiscardTop,
    int? Winner,
    System.Collections.Generic.IReadOnlyList<System.Guid> WinnerIds,
    System.Collections.Generic.IReadOnlyList<MilleBornesPlayerView> Players,
    System.Collections.Generic.IReadOnlyList<MilleBornesCardView> Hand,
    System.Collections.Generic.IReadOnlyList<MilleBornesPlay> LegalPlays,
    MilleBornesReactionView Reaction,
    MilleBornesLastActionView LastAction,
    // Recent legal actions (plays, draws, discards) so clients narrate intermediate
    // rewrites such as a Safety or Limit applied inside another card's bundled action.
    System.Collections.Generic.IReadOnlyList<MilleBornesLastActionView> RecentActions,
    GameClock Clock = null,
    // Server-validated rejection, shown only to the actor who attempted the play. Invalid
    // requests must not fabricate an agreed last-action replay for other players.
    System.Collections.Generic.IReadOnlyList<MilleBornesRejectedPlay> Rejections = null,
    int Reshuffles = 0);

/// <summary>A Mille Bornes snapshot carrying its server-assigned event order.</summary>
public sealed record MilleBornesSnapshot(long Version, MilleBornesView View);

public static class MilleBornesRejectionText
{
    public static string Reason(string code) => code switch
    {
        "NotYourTurn" => "ليس دورك",
        "NeedsRoll" or "Stopped" => "لا يمكن لعبها: تحتاج إلى إشارة انطلاق",
        "NeedsFuel" => "لا يمكن لعبها: تحتاج إلى الوقود",
        "NeedsSpareTire" => "لا يمكن لعبها: تحتاج إلى إطار احتياطي",
        "NeedsRepairs" => "لا يمكن لعبها: تحتاج إلى إصلاح السيارة",
        "SpeedLimit" => "لا يمكن لعبها: الحد المسموح ٥٠",
        "DistanceExceeded" => "لا يمكن لعبها: ستتجاوز مسافة النهاية",
        "TwoHundredsLimit" => "لا يمكن لعبها: استخدمت بطاقتي ٢٠٠",
        "ProtectedTarget" => "لا يمكن لعبها: المنافس محمي من هذا الهجوم",
        "TargetNotMoving" => "لا يمكن لعبها: سيارة المنافس متوقفة",
        "AlreadyLimited" => "لا يمكن لعبها: المنافس تحت تحديد السرعة بالفعل",
        "RollNotNeeded" => "لا يمكن لعبها: لا تحتاج إلى إشارة انطلاق الآن",
        "NoSpeedLimit" => "لا يمكن لعبها: لا يوجد تحديد سرعة",
        "NoFuelHazard" => "لا يمكن لعبها: الوقود لم ينفد",
        "NoFlatTire" => "لا يمكن لعبها: لا يوجد ثقب في الإطار",
        "NoAccident" => "لا يمكن لعبها: لا يوجد حادث يحتاج إلى إصلاح",
        "DrawFirst" => "اسحب بطاقة أولًا",
        "AlreadyDrawn" => "سحبت بطاقتك؛ العب بطاقة أو استبعدها",
        "ReactionPending" => "انتظر انتهاء فرصة رد الحماية",
        "NotReactionPlayer" => "هذه ليست فرصة رد لك",
        "WrongSafety" => "لا يمكن لعبها: هذه الحماية لا ترد الهجوم الحالي",
        "InvalidTarget" => "اختر منافسًا صالحًا لهذا الهجوم",
        "CardNotInHand" => "البطاقة لم تعد في يدك",
        "GameFinished" => "انتهت المباراة",
        "PlayerWithdrew" => "لقد انسحبت من المباراة",
        "WaitingForAcceptance" => "بانتظار استعداد اللاعبين",
        _ => "لا يمكن لعب هذه البطاقة الآن"
    };
}
