/*
 * Shared rules for the investigation game: a clue record that derives its deck from its kind, a
 * static class holding version strings, scoring and size constants and per-player-count formulas,
 * and a fixed table of case setups. Difficulty maps any unknown string to Standard, so Supports is
 * the validity check. The count formulas treat every value except 2 as the larger game, so counts
 * outside 2 or 4 must be rejected with SupportsPlayers.
 */
using System;
using System.Text.Json.Serialization;

namespace Alsatix.Contracts;

/// <summary>
/// A, B and C hold the clue's integer arguments and stay 0 when unused.
/// </summary>
public sealed record InvestigationFact(InvestigationFactKind Kind, int A = 0, int B = 0, int C = 0,
	bool Yes = true, bool Negated = false)
{
	/// <summary>
	/// Sorting relies on the enum's numeric order: Trait through NotMethod go to Scene, MotiveNot
	/// through MotiveAmong go to Motive, and every other kind goes to Where. A member added
	/// between those bounds changes deck. JSON ignores this property because it is derived from
	/// Kind.
	/// </summary>
	[JsonIgnore] public InvestigationDeck Deck => Kind is >= InvestigationFactKind.Trait
		and <= InvestigationFactKind.NotMethod ? InvestigationDeck.Scene :
		Kind is >= InvestigationFactKind.MotiveNot
		and <= InvestigationFactKind.MotiveAmong ? InvestigationDeck.Motive : InvestigationDeck.Where;
}

public static class OnlineInvestigationRules
{
	public const string Version = "investigation-v1", ExpertVersion = "investigation-expert-v1",
		TrainingVersion = "investigation-training-v1";
	public const int Suspects = 4, Places = 5,
		Scene = 0, Motives = 4,
		Methods = 4, HandLimit = 5, StartTools = 4,
		CulpritPoints = 4, WrongCulpritPoints = -2, MotivePoints = 3, MethodPoints = 3,
		FirstExposurePoints = 2, LaterExposurePoints = 1, RefusedConfrontationPoints = -1,
		ConfrontationCap = 4, SealBonusCap = 3, WrongSealPoints = -1, AccusationSeconds = 60;
	/// <summary>
	/// There are ten kinds totalling 40 cards, for example 6 Surveillance and 6 Seal.
	/// </summary>
	public static readonly (InvestigationToolKind Kind, int Count)[] ToolDeck =
	{
		(InvestigationToolKind.Search, 5), (InvestigationToolKind.Interrogation, 6),
		(InvestigationToolKind.LabReport, 3), (InvestigationToolKind.QuestionA, 2),
		(InvestigationToolKind.QuestionB, 2), (InvestigationToolKind.Surveillance, 6),
		(InvestigationToolKind.Obstruction, 3), (InvestigationToolKind.Seal, 6),
		(InvestigationToolKind.Bait, 3), (InvestigationToolKind.TipOff, 4)
	};
	/// <summary>
	/// Any count other than 2 gets the four-player sizes (20, 8, 16).
	/// </summary>
	public static (int Tools, int Events, int Questions) PoolSize(int players) =>
		players == 2 ? (14, 6, 10) : (20, 8, 16);
	/// <summary>
	/// Two players take 7 turns each (14 in total) and four players take 5 each (20 in total),
	/// equal to the Tools pool sizes.
	/// </summary>
	public static int TurnsEach(int players) => players == 2 ? 7 : 5;
	public static int EventCount(int players) => players == 2 ? 1 : 2;
	public static bool Supports(string version) =>
		version is Version or ExpertVersion or TrainingVersion;
	/// <summary>
	/// Training is supported but not played online.
	/// </summary>
	public static bool Online(string version) => version is Version or ExpertVersion;
	public static InvestigationDifficulty Difficulty(string version) => version switch
	{
		ExpertVersion => InvestigationDifficulty.Expert,
		TrainingVersion => InvestigationDifficulty.Training,
		_ => InvestigationDifficulty.Standard
	};
	public static bool SupportsPlayers(int players) => players is 2 or 4;
	/// <summary>
	/// Shift binds tighter than &amp;, so this reads bit trait of method: method 5 (binary 101)
	/// gives 1 for traits 0 and 2 and gives 0 for trait 1.
	/// </summary>
	public static int Trait(int method, int trait) => method >> trait & 1;
}
/// <summary>
/// Female holds one flag per suspect, four entries matching Suspects.
/// </summary>
public sealed record InvestigationScenario(
	string Code, bool[] Female, InvestigationEventKind[] Events, InvestigationQuestionKind[] Questions);
public static class InvestigationScenarios
{
	/// <summary>
	/// Every case lists two events and two questions, which covers EventCount's maximum of 2.
	/// </summary>
	public static readonly InvestigationScenario[] All =
	{
		new("Vault", new[] { false, true, false, false },
			new[] { InvestigationEventKind.Blackout, InvestigationEventKind.NewWitness },
			new[] { InvestigationQuestionKind.AnyoneAt, InvestigationQuestionKind.Together }),
		new("Study", new[] { true, false, false, false },
			new[] { InvestigationEventKind.SecondTestimony, InvestigationEventKind.Blackout },
			new[] { InvestigationQuestionKind.WasAt, InvestigationQuestionKind.MotiveAmong }),
		new("Dossier", new[] { false, true, false, false },
			new[] { InvestigationEventKind.NewWitness, InvestigationEventKind.Supplies },
			new[] { InvestigationQuestionKind.CountAt, InvestigationQuestionKind.MethodTrait }),
		new("Gallery", new[] { false, false, true, false },
			new[] { InvestigationEventKind.Blackout, InvestigationEventKind.SecondTestimony },
			new[] { InvestigationQuestionKind.Together, InvestigationQuestionKind.MethodTrait }),
		new("Ship", new[] { false, false, true, false },
			new[] { InvestigationEventKind.Blackout, InvestigationEventKind.Supplies },
			new[] { InvestigationQuestionKind.AnyoneAt, InvestigationQuestionKind.MotiveAmong }),
		new("Witness", new[] { false, true, false, false },
			new[] { InvestigationEventKind.SecondTestimony, InvestigationEventKind.NewWitness },
			new[] { InvestigationQuestionKind.WasAt, InvestigationQuestionKind.CountAt }),
		new("Oud", new[] { false, true, false, false },
			new[] { InvestigationEventKind.Supplies, InvestigationEventKind.SecondTestimony },
			new[] { InvestigationQuestionKind.Together, InvestigationQuestionKind.MotiveAmong }),
		new("Cup", new[] { false, false, false, true },
			new[] { InvestigationEventKind.NewWitness, InvestigationEventKind.Blackout },
			new[] { InvestigationQuestionKind.CountAt, InvestigationQuestionKind.WasAt }),
	};
}
