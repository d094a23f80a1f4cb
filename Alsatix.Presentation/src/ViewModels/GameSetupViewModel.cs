/*
 * Holds the table choice for a setup screen: chess or dominoes, two or four domino players, and
 * flags for bots, all-fives scoring and manual drawing. GameIndex and SizeIndex turn selector
 * positions into the chess flag and the domino player count. A change to either index or to
 * AllFives goes through NotifyTable, which refreshes the computed texts and both size commands.
 * The size commands only set SizeIndex and are disabled while chess is chosen.
 */
using System;
using System.Threading.Tasks;
using Alsatix;
using Alsatix.Localization;

namespace Alsatix.Presentation.ViewModels;

/// <summary>
/// Choix d'une table : dominos à deux ou quatre joueurs, ou échecs.
/// </summary>
public sealed class GameSetupViewModel : ObservableViewModel
{
    private bool _isChess;
    private int _dominoCount;
    private bool _allowBots;
    private bool _allFives;
    private bool _manualDraw;

    public bool ManualDraw
    {
        get => _manualDraw;
        set => Set(ref _manualDraw, value);
    }

    public bool AllFives
    {
        get => _allFives;
        set
        {
            // Notifies the whole table because RulesVersion and EntryDescription both depend on
            // this flag.
            if (Set(ref _allFives, value))
            {
                NotifyTable();
            }
        }
    }

    public string RulesVersion => AllFives
        ? Alsatix.Contracts.DominoRules.AllFivesVersion
        : Alsatix.Contracts.DominoRules.Version;

    public bool AllowBots
    {
        get => _allowBots;
        set => Set(ref _allowBots, value);
    }
    public bool IsChess => _isChess;

    /// <summary>
    /// The stored domino count survives a switch to chess, so turning chess off restores the
    /// earlier 2 or 4.
    /// </summary>
    public int PlayerCount => IsChess ? 2 : _dominoCount;

    public int GameIndex
    {
        get => IsChess ? 1 : 0;
        set
        {
            // Values outside 0..1 are ignored rather than rejected; 1 selects chess.
            if (value is < 0 or > 1)
            {
                return;
            }

            if (Set(ref _isChess, value == 1))
            {
                NotifyTable();
            }
        }
    }

    public int SizeIndex
    {
        get => PlayerCount == 4 ? 1 : 0;
        set
        {
            // Does nothing while chess is chosen; otherwise 1 stores 4 players and 0 stores 2, so
            // SizeIndex = 1 later reads back as 1.
            if (!IsChess && value is >= 0 and <= 1 && Set(ref _dominoCount, value == 1 ? 4 : 2))
            {
                NotifyTable();
            }
        }
    }

    public bool CanChooseSize => !IsChess;

    /// <summary>
    /// For dominoes the all-fives text takes precedence over the player-count texts.
    /// </summary>
    public string EntryDescription => IsChess
        ? L.GameEntry_ChessDescription
        : AllFives
            ? L.GameEntry_FivesRules
            : PlayerCount == 2
                ? L.GameEntry_StandardRules
                : L.GameEntry_TeamRules;

    public string TrainingDescription => IsChess
        ? L.GameEntry_ChessPractice
        : PlayerCount == 4
            ? L.GameEntry_TeamPractice
            : L.GameEntry_DominoPractice;

    public AsyncCommand ChooseTwoCommand { get; }
    public AsyncCommand ChooseFourCommand { get; }

    public GameSetupViewModel(bool chess = false, int playerCount = 2)
    {
        // Only the two sizes SizeIndex can produce are accepted.
        if (playerCount is not (2 or 4))
        {
            throw new ArgumentOutOfRangeException(nameof(playerCount));
        }

        _isChess = chess;
        _dominoCount = playerCount;
        ChooseTwoCommand = new AsyncCommand(ChooseTwoAsync, () => CanChooseSize);
        ChooseFourCommand = new AsyncCommand(ChooseFourAsync, () => CanChooseSize);
    }

    private void NotifyTable()
    {
        // A null name reports a change to every property; the commands are re-queried because
        // their CanExecute follows IsChess.
        Raise(null);
        ChooseTwoCommand.NotifyCanExecuteChanged();
        ChooseFourCommand.NotifyCanExecuteChanged();
    }

    private Task ChooseTwoAsync()
    {
        SizeIndex = 0;
        return Task.CompletedTask;
    }

    private Task ChooseFourAsync()
    {
        SizeIndex = 1;
        return Task.CompletedTask;
    }
}
