/*
 * Holds the whole saved state of one investigation game as a mutable property bag with no logic of
 * its own. Per-seat data sits in arrays such as Decks, Hands, Notes, Scores and Winners. Shared
 * piles, the random secret and the action and random counters sit alongside them. Every array
 * starts empty, so whatever builds a state must size the arrays before it indexes any seat.
 */
using Alsatix.Contracts;

namespace Alsatix.Investigation;

public sealed class InvestigationSavedState
{
    public int Players { get; set; }

    public int Scenario { get; set; }

    public bool Eased { get; set; }

    public string RulesVersion { get; set; } = "investigation-v1";

    /// <summary>
    /// Starts as null despite its non-null type, so it must be assigned before it is read.
    /// </summary>
    public InvestigationCaseData Case { get; set; } = default!;

    public bool SpareRevealed { get; set; }

    public int Turn { get; set; }

    public int CurrentPlayer { get; set; }

    /// <summary>
    /// A new state starts in the draw phase.
    /// </summary>
    public string Phase { get; set; } = "draw";

    /// <summary>
    /// When an array of lists is created at a size, it holds null entries until each list is filled
    /// in.
    /// </summary>
    public List<int>[] Decks { get; set; } = [];

    public InvestigationDeck DrawnDeck { get; set; }

    public List<int> Drawn { get; set; } = [];

    public List<int> DrawnTools { get; set; } = [];

    public List<int> ToolDraw { get; set; } = [];

    public List<int> ToolDiscard { get; set; } = [];

    public List<int>[] Files { get; set; } = [];

    public List<int>[] Seen { get; set; } = [];

    public List<int>[] Watched { get; set; } = [];

    public List<int>[] Hands { get; set; } = [];

    public int[] Obstructed { get; set; } = [];

    public bool UsedTool { get; set; }

    public bool UsedConfrontation { get; set; }

    public bool[] Attacked { get; set; } = [];

    public int[] Bait { get; set; } = [];

    public List<int>[] Proved { get; set; } = [];

    public int[] ExposedRound { get; set; } = [];

    public int[] ConfrontPoints { get; set; } = [];

    public int[] Refused { get; set; } = [];

    public InvestigationAccusationView[] Seals { get; set; } = [];

    public int[] SealRound { get; set; } = [];

    public InvestigationAccusationView[] Accusations { get; set; } = [];

    public bool[] Out { get; set; } = [];

    public List<InvestigationNote>[] Notes { get; set; } = [];

    public List<int> PublicFacts { get; set; } = [];

    public List<InvestigationFact> Announcements { get; set; } = [];

    public int BlackoutRound { get; set; }

    public InvestigationPrivateResult[] Private { get; set; } = [];

    public string RandomSecret { get; set; } = "";

    public long ActionCount { get; set; }

    public long RandomCounter { get; set; }

    public InvestigationScoreLine[] Scores { get; set; } = [];

    public int[] Winners { get; set; } = [];

    public InvestigationEventKind[] Events { get; set; } = [];
}
