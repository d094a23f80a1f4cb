using System;
using Alsatix.Client;

namespace Alsatix.Presentation.ViewModels;

public sealed record RaceTokenView(
    int Player, int Number, int Colour, int Progress, bool Legal, string Text, string Description);

/// <summary>Race setup.</summary>
public sealed class RaceSetupViewModel : ObservableViewModel
{
    private int _playersIndex; // 0 = 2 players, 1 = 4 players
    private int _modeIndex;    // 0 = computer opponent, 1 = local multiplayer
    private bool _allowBots;

    public bool AllowBots
    {
        get => _allowBots;
        set => Set(ref _allowBots, value);
    }

    /// <summary>0 = two players, 1 = four players. There are never three players.</summary>
    public int PlayersIndex
    {
        get => _playersIndex;
        set => Set(ref _playersIndex, value == 1 ? 1 : 0);
    }

    /// <summary>0 = vs computer, 1 = local multiplayer.</summary>
    public int ModeIndex
    {
        get => _modeIndex;
        set => Set(ref _modeIndex, value == 1 ? 1 : 0);
    }

    public int PlayerCount => PlayersIndex == 1 ? 4 : 2;
    public bool AgainstBots => ModeIndex == 0;
}
