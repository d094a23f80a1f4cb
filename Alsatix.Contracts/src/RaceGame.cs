/*
 * Declares race-game actions and the gold, diamond and hourly limits for rewarded ads.
 */
namespace Alsatix.Contracts;

public enum RaceActionKind { Ready, Decline, Roll, Move, Resign, GoldenRoll, Rocket, ChooseColour }
public static class RewardedAdRules
{
    public const int Gold = 200, Diamonds = 1, HourlyLimit = 10, DiamondEvery = 5;
    public const int UnlimitedFromAndroidBuild = 38;
}
