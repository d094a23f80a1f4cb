namespace Alsatix.Localization;

public static partial class L
{
    public static string ChessTable_LastMove => UiText.Get("ChessTable.LastMove");
    public static string FarkleDie_Description(int die, string value, string state) => UiText.Format("FarkleDie.Description", ("die", die), ("value", value), ("state", state));
    public static string GameEntry_ChallengeRandom => UiText.Get("GameEntry.ChallengeRandom");
    public static string GameEntry_CreatePrivate => UiText.Get("GameEntry.CreatePrivate");
    public static string GameEntry_HostTournament => UiText.Get("GameEntry.HostTournament");
    public static string GameEntry_Intro => UiText.Get("GameEntry.Intro");
    public static string GameEntry_Title => UiText.Get("GameEntry.Title");
    public static string PlayingCard_NotSelected => UiText.Get("PlayingCard.NotSelected");
    public static string ScopaTable_EmptyTable => UiText.Get("ScopaTable.EmptyTable");
    public static string SplendorTable_Connected => UiText.Get("SplendorTable.Connected");
    public static string Splendor_MyTarget => UiText.Get("Splendor.MyTarget");
    public static string Splendor_WhatIHave => UiText.Get("Splendor.WhatIHave");
}
