/*
 * Defines the records that make up an activities snapshot, plus a static catalog of constants: the
 * policy version, one rules version per activity, timing and player limits, dice variants and the
 * kind names. A snapshot always carries the server time, a poll, clock, topic and singing state.
 * Every later activity field is optional and defaults to null.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Alsatix.Contracts;

/// <summary>
/// SupportedKinds defaults to null rather than an empty array, so an absent list and an empty list
/// stay distinct values.
/// </summary>
public sealed record CouncilActivitiesSnapshot(
    string PolicyVersion, DateTimeOffset ServerNow, CouncilPoll Poll, CouncilClock Clock,
    CouncilTopic Topic, int TopicChangesLeft, CouncilSinging Singing,
    CouncilTicTacToe? TicTacToe = null, string[]? SupportedKinds = null, CouncilSpy? Spy = null,
    CouncilGuess? Guess = null, CouncilCrocodile? Crocodile = null, CouncilBomb? Bomb = null,
    CouncilFruit? Fruit = null, CouncilDice? Dice = null, CouncilSurprise? Surprise = null,
    CouncilShare? Share = null);
/// <summary>
/// Reached is stored next to Target rather than computed from it, so this record itself does not
/// tie the two together.
/// </summary>
public sealed record CouncilCooperativeGoal(
    int Tier, string Name, long Target, bool Reached);
/// <summary>
/// Week is a DateOnly, so a trophy carries a calendar day with no time of day or offset.
/// </summary>
public sealed record CouncilTrophy(
    DateOnly Week, int Tier, string Name, long Points);

public sealed record CouncilShare(
    Guid Id, long Revision, CouncilActivityPerson Sharer, DateTimeOffset StartedAt);

public static class CouncilActivityCatalog
{
    /// <summary>
    /// This single policy version sits above the per-activity rules strings declared below, each of
    /// which is versioned on its own.
    /// </summary>
    public const string PolicyVersion = "dorrilix-council-activities-v1";
    public const string Header = "X-Dorrilix-Council-Activities";
    public const int TopicLimit = 5, QueueLimit = 15;
    public const string TicTacToeRules = "dorrilix-council-tictactoe-v1";
    public const int TicTacToeTurnSeconds = 20;
    public const string SpyRules = "dorrilix-council-spy-v1";
    public const int SpyStepSeconds = 45, SpyMinimumPlayers = 4, SpyMaximumPlayers = 10, SpyMaximumRounds = 20;
    public const string GuessRules = "dorrilix-council-guess-v1";
    public const int GuessTurnSeconds = 60, GuessMaximumPlayers = 10, GuessDescriberPoints = 20, GuessMaximumClues = 5;
    public const string CrocodileRules = "dorrilix-council-crocodile-v1";
    public const int CrocodileTurnSeconds = 45, CrocodileMaximumPlayers = 4, CrocodileTeeth = 10;
    public const string BombRules = "dorrilix-council-bomb-v1";
    public const int BombMaximumPlayers = 15, BombPassSeconds = 3;
    public const string FruitRules = "dorrilix-council-fruit-v1";
    public const int FruitMaximumPlayers = 25, FruitTurnSeconds = 60;
    public const string DiceRules = "dorrilix-council-dice-v1";
    public const string SurpriseRules = "dorrilix-council-surprise-v1";
    /// <summary>
    /// Both arrays hold three entries, so any index that is valid in one is valid in the other.
    /// </summary>
    public static readonly string[] DiceVariants = ["classic", "triple", "bomb"];
    public static readonly int[] DicePrices = [5, 9, 5];
    public const string Poll = "poll", Clock = "clock", Topic = "topic", Singing = "singing", TicTacToe = "tictactoe", Spy = "spy",
        Guess = "guess", Crocodile = "crocodile", Bomb = "bomb", Fruit = "fruit", Dice = "dice", Surprise = "surprise", Share = "share";
    /// <summary>
    /// Holds all thirteen kind names in the same order as the constants above, ending with Share.
    /// </summary>
    public static readonly string[] Kinds = [Poll, Clock, Topic, Singing, TicTacToe, Spy, Guess, Crocodile, Bomb, Fruit, Dice, Surprise, Share];
}
