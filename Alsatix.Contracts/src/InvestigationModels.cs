/*
 * Lists the investigation game's actions, difficulty levels, and its move, deck, question, tool,
 * fact and event kinds.
 */
namespace Alsatix.Contracts;

public enum InvestigationActionKind
{
    Ready,
    Decline,
    Play,
    Resign,
    NextRound
}

/// <summary>
/// The guide text states that in training only the culprit lies.
/// </summary>
public enum InvestigationDifficulty
{
    Training,
    Standard,
    Expert
}

public enum InvestigationMoveKind
{
    Investigate,
    Equip,
    Keep,
    PlayTool,
    Confront,
    Seal,
    EndTurn,
    Discard,
    Accuse
}

/// <summary>
/// These three match the guide's piles to investigate: places, crime scene and motives.
/// </summary>
public enum InvestigationDeck
{
    Where,
    Scene,
    Motive
}

public enum InvestigationQuestionKind
{
    AnyoneAt,
    Together,
    CountAt,
    MethodTrait,
    MotiveAmong,
    WasAt
}

public enum InvestigationToolKind
{
    Search,
    Interrogation,
    LabReport,
    QuestionA,
    QuestionB,
    Surveillance,
    Obstruction,
    Seal,
    Bait,
    TipOff
}

public enum InvestigationFactKind
{
    At,
    NotAt,
    Empty,
    Occupied,
    Count,
    Together,
    Apart,
    Trait,
    NotMethod,
    MotiveNot,
    MotiveClaims,
    MotiveCan,
    MotiveCannot,
    MotiveSecret,
    MotiveAmong,
    Answer,
    Liars
}

/// <summary>
/// These four match the guide's events: blackout, new witness, second testimony and supplies, which
/// are drawn from the places pile.
/// </summary>
public enum InvestigationEventKind
{
    Blackout,
    NewWitness,
    SecondTestimony,
    Supplies
}
