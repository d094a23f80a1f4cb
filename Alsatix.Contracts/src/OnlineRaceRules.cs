using System.Collections.Generic;
using System.Linq;

namespace Alsatix.Contracts;

// The rule versions an online race is played under, and what each one changes.
public static class OnlineRaceRules
{
    public const string LudoVersion = "ludo-classic-v1";

    // Ludo played in teams.
    public const string LudoTeamsVersion = "ludo-classic-teams-v1";

    public const string LudoRollFirstVersion = "ludo-roll-first-v2";
    public const string LudoTeamsRollFirstVersion = "ludo-teams-roll-first-v2";

    // v3 rewards captures.
    public const string LudoCaptureVersion = "ludo-roll-first-v3";
    public const string LudoTeamsCaptureVersion = "ludo-teams-roll-first-v3";

    // v4 also rewards reaching home.
    public const string LudoHomeVersion = "ludo-roll-first-v4";
    public const string LudoTeamsHomeVersion = "ludo-teams-roll-first-v4";

    // An optional mode with rockets fixed on squares 6, 19, 32 and 45 (see RocketGuide).
    public const string LudoRocketVersion = "ludo-rockets-v1";
    public const string LudoTeamsRocketVersion = "ludo-teams-rockets-v1";

    // v5 protects stacks of two or more of a player's figures (see StackGuide).
    public const string LudoStackVersion = "ludo-roll-first-v5";
    public const string LudoTeamsStackVersion = "ludo-teams-roll-first-v5";
    public const string LudoStackRocketVersion = "ludo-rockets-v2";
    public const string LudoTeamsStackRocketVersion = "ludo-teams-rockets-v2";

    // v6 adds a sixth colour; v7 seats players by the colours they choose.
    public const string LudoColourSixVersion = "ludo-roll-first-v6";
    public const string LudoColourSixRocketVersion = "ludo-rockets-v3";
    public const string LudoSeatedVersion = "ludo-seated-v7";
    public const string LudoSeatedRocketVersion = "ludo-seated-rockets-v4";

    // What these rules say about stacks, said once for every screen that mentions them.
    public const string StackGuide =
        "تجمع قطعتين أو أكثر للاعب نفسه في مربع يحميها من الأسر؛ يجوز لقطعة منافس الوقوف معها دون إرجاعها إلى القاعدة. القطعة المفردة خارج مربع الأمان تبقى قابلة للأسر. ينطبق ذلك على هبوط النرد والصاروخ.";

    // What board rockets do, as shown to players.
    public const string RocketGuide = "وضع اختياري بقواعد لودو الحالية. صواريخ ثابتة في الخانات 6 و19 و32 و45. الوقوف عليها بحركة نرد يطلق القطعة وكل قطع لونها المتكدسة معها مسافة عشوائية من 1 إلى 8، بالتساوي. يتوقف الصاروخ عند البيت ولا يطلق صاروخًا آخر. تطبق قواعد الأمان والأسر عند الهبوط الأول والأخير، ومكافآت الأسر والوصول للبيت المعتادة. لا يستهلك صاروخ الرقعة أي أداة أو رصيد. هذا توزيع تيبل لهذا الوضع. النرد الذهبي والأداة اليدوية يحتفظان بسلوكهما الحالي.";

    // Snakes and ladders, one version per board.
    public const string SnakesVersion = "snakes-ladders-v1";
    public const string SnakesBusyVersion = "snakes-ladders-v2";
    public const string SnakesClearVersion = "snakes-ladders-v3";
    public const string SnakesGentlerVersion = "snakes-ladders-v4";

    public const string CurrentLudo = LudoSeatedVersion;
    public const string CurrentLudoTeams = LudoTeamsStackVersion;
    public const string CurrentLudoRockets = LudoSeatedRocketVersion;

    public const string PreviousLudo = LudoColourSixVersion;
    public const string PreviousLudoRockets = LudoColourSixRocketVersion;
    public const string CurrentLudoTeamsRockets = LudoTeamsStackRocketVersion;
    public const string CurrentSnakes = SnakesGentlerVersion;

    // Which colour a seat plays is the players' choice from version seven on.
    public static bool SeatsColours(string version) =>
        version is LudoSeatedVersion or LudoSeatedRocketVersion;

    public static bool ColourSixPlays(string version) =>
        version is LudoColourSixVersion or LudoColourSixRocketVersion || SeatsColours(version);

    public static bool ProtectsStacks(string version) =>
        version is LudoStackVersion or LudoTeamsStackVersion or LudoStackRocketVersion or LudoTeamsStackRocketVersion
        || ColourSixPlays(version);

    public static bool HasBoardRockets(string version) =>
        version is LudoRocketVersion or LudoTeamsRocketVersion
            or LudoStackRocketVersion or LudoTeamsStackRocketVersion
            or LudoColourSixRocketVersion or LudoSeatedRocketVersion;

    public static bool RewardsHome(string version) =>
        version is LudoHomeVersion or LudoTeamsHomeVersion ||
        HasBoardRockets(version) || ProtectsStacks(version);

    public static bool RewardsCapture(string version) =>
        version is LudoCaptureVersion or LudoTeamsCaptureVersion || RewardsHome(version);

    public static bool ChoosesColours(string version) =>
        version is LudoHomeVersion or LudoRocketVersion or LudoStackVersion or LudoStackRocketVersion
            or LudoColourSixVersion or LudoColourSixRocketVersion;

    public static bool RollsForStart(string version) =>
        ChoosesColours(version) || SeatsColours(version);

    // Ludo played in teams.
    public static bool IsLudoTeams(string version) => version is LudoTeamsVersion or LudoTeamsRocketVersion
        or LudoTeamsStackRocketVersion or LudoTeamsRollFirstVersion or LudoTeamsCaptureVersion
        or LudoTeamsHomeVersion or LudoTeamsStackVersion;

    // Ludo versions where each player plays alone.
    public static bool IsLudoSolo(string version) => version is LudoVersion or LudoRocketVersion
        or LudoStackRocketVersion or LudoRollFirstVersion or LudoCaptureVersion or LudoHomeVersion
        or LudoStackVersion || ColourSixPlays(version);

    // Every Ludo version, solo or teams.
    public static bool IsLudo(string version) => IsLudoSolo(version) || IsLudoTeams(version);

    public static bool IsTeams(string version) => IsLudoTeams(version);

    public static bool RollsFirst(string version) =>
        version is LudoRollFirstVersion or LudoTeamsRollFirstVersion || RewardsCapture(version);

    public static bool IsSnakes(string version) =>
        version is SnakesVersion or SnakesBusyVersion or SnakesClearVersion or SnakesGentlerVersion;

    // The board a Snakes race is on, by its version. An unrecognised version
    // falls to the first board.
    public static int SnakesBoard(string version) => version switch
    {
        "snakes-ladders-v4" => 4,
        SnakesClearVersion => 3,
        SnakesBusyVersion => 2,
        _ => 1,
    };

    public static bool Supports(string version) => IsLudo(version) || IsSnakes(version);

    // Every supported version.
    public static IReadOnlyList<string> AllVersions { get; } =
    [
        LudoVersion, LudoTeamsVersion, LudoRollFirstVersion, LudoTeamsRollFirstVersion,
        LudoCaptureVersion, LudoTeamsCaptureVersion, LudoHomeVersion, LudoTeamsHomeVersion,
        LudoRocketVersion, LudoTeamsRocketVersion,
        SnakesVersion, SnakesBusyVersion, SnakesClearVersion, SnakesGentlerVersion,
        LudoStackVersion, LudoTeamsStackVersion, LudoStackRocketVersion, LudoTeamsStackRocketVersion,
        LudoColourSixVersion, LudoColourSixRocketVersion, LudoSeatedVersion, LudoSeatedRocketVersion,
    ];
}
