namespace Alsatix.Localization;

public static partial class L
{
    public static string Common_Error => UiText.Get("Common.Error");
    public static string Common_Loading => UiText.Get("Common.Loading");
    public static string Common_None => UiText.Get("Common.None");
    public static string CouncilStaging_Follow => UiText.Get("CouncilStaging.Follow");
    public static string LoungeActivity_CurrentSinger(string name, int position, int seconds) => UiText.Format("LoungeActivity.CurrentSinger", ("name", name), ("position", position), ("seconds", seconds));
    public static string LoungeActivity_NextPersonSong(int seconds) => UiText.Format("LoungeActivity.NextPersonSong", ("seconds", seconds));
    public static string LoungeActivity_NextSongZero(int seconds) => UiText.Format("LoungeActivity.NextSongZero", ("seconds", seconds));
    public static string LoungeActivity_QueueSpeech(int position, int count, string names) => UiText.Format("LoungeActivity.QueueSpeech", ("position", position), ("count", count), ("names", names));
    public static string LoungeActivity_SongStopped => UiText.Get("LoungeActivity.SongStopped");
    public static string LoungeActivity_TopicLimit(int count) => UiText.Format("LoungeActivity.TopicLimit", ("count", count));
    public static string LoungeActivity_VoteCast(string option) => UiText.Format("LoungeActivity.VoteCast", ("option", option));
    public static string LoungeActivity_VoteChange(string option) => UiText.Format("LoungeActivity.VoteChange", ("option", option));
    public static string LoungeCommunity_MembershipFeeHint => UiText.Get("LoungeCommunity.MembershipFeeHint");
    public static string LoungeCooperation_TrophyEntry(DateOnly week, string name) => UiText.Format("LoungeCooperation.TrophyEntry", ("week", week), ("name", name));
    public static string LoungeCouncil_ItemMenu(string name) => UiText.Format("LoungeCouncil.ItemMenu", ("name", name));
    public static string LoungeDisplay_RefreshFailed => UiText.Get("LoungeDisplay.RefreshFailed");
    public static string LoungeDisplay_Updating => UiText.Get("LoungeDisplay.Updating");
    public static string LoungeGifts_Count(int count) => UiText.Format("LoungeGifts.Count", ("count", count));
    public static string LoungeInvitation_Create => UiText.Get("LoungeInvitation.Create");
    public static string LoungeLifecycle_DeleteHint => UiText.Get("LoungeLifecycle.DeleteHint");
    public static string LoungeMedia_Message(string message) => UiText.Format("LoungeMedia.Message", ("message", message));
    public static string LoungePeople_Failed => UiText.Get("LoungePeople.Failed");
    public static string LoungePeople_KickConfirm => UiText.Get("LoungePeople.KickConfirm");
    public static string LoungePeople_RejectConfirm => UiText.Get("LoungePeople.RejectConfirm");
    public static string LoungeSurprisePanel_BoxClosed => UiText.Get("LoungeSurprisePanel.BoxClosed");
    public static string LoungeSurprisePanel_BoxOpened => UiText.Get("LoungeSurprisePanel.BoxOpened");
}
