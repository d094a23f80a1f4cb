namespace Alsatix.Localization;

public static partial class L
{
    public static string AccessibilityLab_Board_Window_Description => UiText.Get("AccessibilityLab.Board.Window.Description");
    public static string BackgammonEntry_CreatePrivateTable => UiText.Get("BackgammonEntry.CreatePrivateTable");
    public static string BackgammonEntry_PlayOnline => UiText.Get("BackgammonEntry.PlayOnline");
    public static string ChooseGame => UiText.Get("ChooseGame");
    public static string Common_CardSounds => UiText.Get("Common.CardSounds");
    public static string Fidanken_Start => UiText.Get("Fidanken.Start");
    public static string Game_AccessibilityDiceAction => UiText.Get("Game.AccessibilityDiceAction");
    public static string Games_StartMatch => UiText.Get("Games.StartMatch");
    public static string GamesWithLobby => UiText.Get("GamesWithLobby");
    public static string Investigation_PickAll => UiText.Get("Investigation.PickAll");
    public static string Investigation_PickDifferent => UiText.Get("Investigation.PickDifferent");
    public static string Investigation_PickOther => UiText.Get("Investigation.PickOther");
    public static string Investigation_PickSuspect => UiText.Get("Investigation.PickSuspect");
    public static string Investigation_PickTrait => UiText.Get("Investigation.PickTrait");
    public static string Investigation_YourAction => UiText.Get("Investigation.YourAction");
    public static string Mille_Action_More => UiText.Get("Mille.Action.More");
    public static string Mille_Entry_Friends => UiText.Get("Mille.Entry.Friends");
    public static string Mille_Entry_Online => UiText.Get("Mille.Entry.Online");
    public static string Mille_Entry_Rules => UiText.Get("Mille.Entry.Rules");
    public static string Navigation_Options => UiText.Get("Navigation.Options");
    public static string NetworkRequired => UiText.Get("NetworkRequired");
    public static string Online_StartNow => UiText.Get("Online.StartNow");
    public static string PlayLocal => UiText.Get("PlayLocal");
    public static string RaceTable_ArrangeBoard => UiText.Get("RaceTable.ArrangeBoard");
    public static string RaceTable_Players => UiText.Get("RaceTable.Players");
    public static string RaceTable_ReadSquare(int square) => UiText.Format("RaceTable.ReadSquare", ("square", square));
    public static string RaceTable_UpdateLiveRegion => UiText.Get("RaceTable.UpdateLiveRegion");
    public static string Rockets_ConfigureTeams => UiText.Get("Rockets.ConfigureTeams");
    public static string Table_StreetDescription => UiText.Get("Table.StreetDescription");
}
