namespace Alsatix.Localization;

public static partial class L
{
    public static string Security_Loading => UiText.Get("Security.Loading");
    public static string Recovery_Generic => UiText.Get("Recovery.Generic");
    public static string Speech_PlayerPrefix => UiText.Get("Speech.PlayerPrefix");
    public static string Speech_YouPrefix => UiText.Get("Speech.YouPrefix");
    public static string Speech_WinnerSuffix => UiText.Get("Speech.WinnerSuffix");
    public static string Games_RaceGames => UiText.Get("Games.RaceGames");
    public static string Games_NinetyNine => UiText.Get("Games.NinetyNine");
    public static string Chat_MessageDeleted => UiText.Get("Chat.MessageDeleted");
    public static string RecordedVoice_Format => UiText.Get("RecordedVoice.Format");
    public static string RecordedVoice_Incomplete => UiText.Get("RecordedVoice.Incomplete");
    public static string RecordedVoice_Corrupt => UiText.Get("RecordedVoice.Corrupt");
    public static string Invite_Accepted => UiText.Get("Invite.Accepted");
    public static string Invite_Accept_UnknownCode => UiText.Get("Invite.Accept.UnknownCode");
    public static string Invite_Accept_OwnCode => UiText.Get("Invite.Accept.OwnCode");
    public static string Invite_Accept_NotNew => UiText.Get("Invite.Accept.NotNew");
    public static string Invite_Accept_DeviceRequired => UiText.Get("Invite.Accept.DeviceRequired");
    public static string Invite_Accept_DeviceUsed => UiText.Get("Invite.Accept.DeviceUsed");
    public static string Invite_Accept_AlreadyInvited => UiText.Get("Invite.Accept.AlreadyInvited");
    public static string Invite_State_Ready => UiText.Get("Invite.State.Ready");
    public static string Invite_State_Collected => UiText.Get("Invite.State.Collected");
    public static string Invite_State_Expired => UiText.Get("Invite.State.Expired");
    public static string Invite_State_DeviceRefused => UiText.Get("Invite.State.DeviceRefused");
    public static string Invite_State_Playing(int matches, int required) => UiText.Format("Invite.State.Playing", ("matches", matches), ("required", required));
}
