namespace Alsatix.Localization;

public static partial class L
{
    public static string Chat_Send => UiText.Get("Chat.Send");
    public static string PhotoCapture_MicrophonePermissionFailed => UiText.Get("PhotoCapture.MicrophonePermissionFailed");
    public static string TournamentHonors_BannerAction => UiText.Get("TournamentHonors.BannerAction");
    public static string Invite_Title => UiText.Get("Invite.Title");
    public static string Invite_Share => UiText.Get("Invite.Share");
    public static string Invite_ShareMessage(string code, string link) => UiText.Format("Invite.ShareMessage", ("code", code), ("link", link));
    public static string Invite_Subtitle(string reward) => UiText.Format("Invite.Subtitle", ("reward", reward));
    public static string Invite_YourCode(string code) => UiText.Format("Invite.YourCode", ("code", code));
    public static string Invite_Month(int count, int limit) => UiText.Format("Invite.Month", ("count", count), ("limit", limit));
    public static string Invite_EnterTitle => UiText.Get("Invite.EnterTitle");
    public static string Invite_EnterPlaceholder => UiText.Get("Invite.EnterPlaceholder");
    public static string Invite_EnterSend => UiText.Get("Invite.EnterSend");
    public static string Invite_Friends => UiText.Get("Invite.Friends");
    public static string Invite_Empty => UiText.Get("Invite.Empty");
    public static string Invite_Rules => UiText.Get("Invite.Rules");
    public static string Invite_HideRules => UiText.Get("Invite.HideRules");
    public static string Invite_RulesText(int matches, int limit) => UiText.Format("Invite.RulesText", ("matches", matches), ("limit", limit));
    public static string Invite_ClaimSpeech(string name, string reward) => UiText.Format("Invite.ClaimSpeech", ("name", name), ("reward", reward));
}
