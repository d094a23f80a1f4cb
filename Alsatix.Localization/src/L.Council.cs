namespace Alsatix.Localization;

public static partial class L
{
    public static string CouncilState_Saved => UiText.Get("CouncilState.Saved");
    public static string CouncilState_Sending => UiText.Get("CouncilState.Sending");
    public static string CouncilState_NotSent => UiText.Get("CouncilState.NotSent");
    public static string CouncilState_ConfirmHint => UiText.Get("CouncilState.ConfirmHint");
    public static string LoungeFruitMark_Apple => UiText.Get("LoungeFruitMark.Apple");
    public static string LoungeFruitMark_Banana => UiText.Get("LoungeFruitMark.Banana");
    public static string LoungeFruitMark_Pineapple => UiText.Get("LoungeFruitMark.Pineapple");
    public static string LoungeFruitMark_Orange => UiText.Get("LoungeFruitMark.Orange");
    public static string LoungeFruitMark_Grapes => UiText.Get("LoungeFruitMark.Grapes");
    public static string LoungeFruitMark_Watermelon => UiText.Get("LoungeFruitMark.Watermelon");
    public static string LoungeFruitMark_Strawberry => UiText.Get("LoungeFruitMark.Strawberry");
    public static string LoungeFruitMark_Peach => UiText.Get("LoungeFruitMark.Peach");
    public static string LoungeFruitMark_Kiwi => UiText.Get("LoungeFruitMark.Kiwi");
    public static string LoungeFruitMark_Lemon => UiText.Get("LoungeFruitMark.Lemon");
    public static string LoungeFruitMark_Pear => UiText.Get("LoungeFruitMark.Pear");
    public static string LoungeFruitMark_Mango => UiText.Get("LoungeFruitMark.Mango");
    public static string LoungeFruitMark_Cherry => UiText.Get("LoungeFruitMark.Cherry");
    public static string LoungeFruitMark_Melon => UiText.Get("LoungeFruitMark.Melon");
    public static string LoungeFruitMark_Berries => UiText.Get("LoungeFruitMark.Berries");
    public static string LoungeFruitMark_Avocado => UiText.Get("LoungeFruitMark.Avocado");
    public static string LoungeFruitMark_Coconut => UiText.Get("LoungeFruitMark.Coconut");
    public static string LoungeTask_TextsFallback => UiText.Get("LoungeTask.TextsFallback");
    public static string LoungeTask_TextsDescriptionFallback => UiText.Get("LoungeTask.TextsDescriptionFallback");
    public static string LoungeTask_VoiceFallback => UiText.Get("LoungeTask.VoiceFallback");
    public static string LoungeTask_VoiceDescriptionFallback => UiText.Get("LoungeTask.VoiceDescriptionFallback");
    public static string LoungeTask_InvitationsFallback => UiText.Get("LoungeTask.InvitationsFallback");
    public static string LoungeTask_InvitationsDescriptionFallback => UiText.Get("LoungeTask.InvitationsDescriptionFallback");
    public static string LoungeTask_GoldFallback => UiText.Get("LoungeTask.GoldFallback");
    public static string LoungeTask_GoldDescriptionFallback => UiText.Get("LoungeTask.GoldDescriptionFallback");
    public static string LoungeTask_DiamondsFallback => UiText.Get("LoungeTask.DiamondsFallback");
    public static string LoungeTask_DiamondsDescriptionFallback => UiText.Get("LoungeTask.DiamondsDescriptionFallback");
    public static string LoungeReward_DailyFallbackName => UiText.Get("LoungeReward.DailyFallbackName");
    public static string LoungeReward_DailyFallbackDescription => UiText.Get("LoungeReward.DailyFallbackDescription");
    public static string LoungeReward_LevelFallbackNamePrefix => UiText.Get("LoungeReward.LevelFallbackNamePrefix");
    public static string LoungeReward_LevelFallbackDescription => UiText.Get("LoungeReward.LevelFallbackDescription");
    public static string LoungeReward_PersonalFallbackDescriptionFormat => UiText.Get("LoungeReward.PersonalFallbackDescriptionFormat");
    public static string LoungeReward_TeamFallbackDescriptionFormat => UiText.Get("LoungeReward.TeamFallbackDescriptionFormat");
    public static string LoungeDisplay_MutedState(string state) => UiText.Format("LoungeDisplay.MutedState", ("state", state));
    public static string LoungeSpy_VoteCount(long count) => UiText.Plural("LoungeSpy.VoteCount", count);
}
