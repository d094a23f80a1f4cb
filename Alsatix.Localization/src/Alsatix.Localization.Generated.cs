/*
 * Gives named access to localized text: each member of the static class L stands for one fixed
 * text key, so callers don't handle raw key strings. Each parameterless property calls UiText.Get
 * with its key on every read. Each method calls UiText.Format with its key and one name/value pair
 * per argument. Nothing is cached, checked or defaulted here, so the returned text and how unknown
 * keys or null arguments are handled depend entirely on UiText. Each member's name is its key with
 * the dot written as an underscore, and the class is partial, so other declarations of L can add
 * members without editing these.
 */
namespace Alsatix.Localization;

public static partial class L
{
    /// <summary>
    /// Expression-bodied, so every read repeats the lookup. A caller that stores the string keeps
    /// the text from that moment. The key literal is the only link to the text: a typo in it still
    /// compiles and only shows at run time, while renaming the property breaks its callers at
    /// compile time.
    /// </summary>
    public static string SoundCue_SocialFriendRequest => UiText.Get("SoundCue.SocialFriendRequest");

    public static string SoundCue_SocialCouncilInvite => UiText.Get("SoundCue.SocialCouncilInvite");

    public static string SoundCue_SocialTableInvite => UiText.Get("SoundCue.SocialTableInvite");

    /// <summary>
    /// The keys from SocialRequestSent through SocialExpired are separate entries, even where two
    /// could read alike in one language. Merging them would make their texts impossible to tell
    /// apart in any language.
    /// </summary>
    public static string SoundCue_SocialRequestSent => UiText.Get("SoundCue.SocialRequestSent");

    public static string SoundCue_SocialAccepted => UiText.Get("SoundCue.SocialAccepted");

    public static string SoundCue_SocialDeclined => UiText.Get("SoundCue.SocialDeclined");

    public static string SoundCue_SocialExpired => UiText.Get("SoundCue.SocialExpired");

    public static string SoundCue_SocialMemberJoin => UiText.Get("SoundCue.SocialMemberJoin");

    public static string SoundCue_SocialMemberLeave => UiText.Get("SoundCue.SocialMemberLeave");

    public static string SoundCue_SocialSeated => UiText.Get("SoundCue.SocialSeated");

    public static string SoundCue_SocialSeatLeft => UiText.Get("SoundCue.SocialSeatLeft");

    /// <summary>
    /// The three microphone keys differ only by suffix (On, Off, Error), so a wrong suffix still
    /// compiles and just returns another entry's text.
    /// </summary>
    public static string SoundCue_SocialMicOn => UiText.Get("SoundCue.SocialMicOn");

    public static string SoundCue_SocialMicOff => UiText.Get("SoundCue.SocialMicOff");

    public static string SoundCue_SocialMicError => UiText.Get("SoundCue.SocialMicError");

    /// <summary>
    /// Disconnected, Reconnecting and Reconnected are three independent lookups. This class keeps
    /// no connection state, so choosing which one to show is left entirely to the caller.
    /// </summary>
    public static string SoundCue_SocialDisconnected => UiText.Get("SoundCue.SocialDisconnected");

    public static string SoundCue_SocialReconnecting => UiText.Get("SoundCue.SocialReconnecting");

    public static string SoundCue_SocialReconnected => UiText.Get("SoundCue.SocialReconnected");

    /// <summary>
    /// The call keys follow the same pattern as the rest of this group, one fixed key per property
    /// with no arguments.
    /// </summary>
    public static string SoundCue_SocialCallRing => UiText.Get("SoundCue.SocialCallRing");

    public static string SoundCue_SocialCallConnected => UiText.Get("SoundCue.SocialCallConnected");

    public static string SoundCue_SocialCallEnded => UiText.Get("SoundCue.SocialCallEnded");

    public static string SoundCue_SocialGiftSent => UiText.Get("SoundCue.SocialGiftSent");

    /// <summary>
    /// SoundCue.SocialGiftHeart is a different key from SoundCue.GiftHeart further down, and
    /// SocialGiftCastle differs from GiftCastle in the same way. The two sets are not aliases, and
    /// changing one entry leaves the other untouched.
    /// </summary>
    public static string SoundCue_SocialGiftHeart => UiText.Get("SoundCue.SocialGiftHeart");

    public static string SoundCue_SocialGiftCastle => UiText.Get("SoundCue.SocialGiftCastle");

    /// <summary>
    /// The short keys from SocialLaugh to SocialWow have one-word suffixes. Any new key added next
    /// to them needs a matching property name with the dot replaced by an underscore.
    /// </summary>
    public static string SoundCue_SocialLaugh => UiText.Get("SoundCue.SocialLaugh");

    public static string SoundCue_SocialHello => UiText.Get("SoundCue.SocialHello");

    public static string SoundCue_SocialThanks => UiText.Get("SoundCue.SocialThanks");

    public static string SoundCue_SocialSmile => UiText.Get("SoundCue.SocialSmile");

    public static string SoundCue_SocialHeart => UiText.Get("SoundCue.SocialHeart");

    public static string SoundCue_SocialWow => UiText.Get("SoundCue.SocialWow");

    public static string SoundCue_SocialTableReady => UiText.Get("SoundCue.SocialTableReady");

    public static string SoundCue_SocialTableStarted => UiText.Get("SoundCue.SocialTableStarted");

    public static string SoundCue_SocialActivityStarted => UiText.Get("SoundCue.SocialActivityStarted");

    public static string SoundCue_SocialTimerEnded => UiText.Get("SoundCue.SocialTimerEnded");

    /// <summary>
    /// Keys from here to GiftTrain use the prefix-less Gift naming rather than SocialGift. Code
    /// that picks a member by gift must use this set and not the Social ones above.
    /// </summary>
    public static string SoundCue_GiftRose => UiText.Get("SoundCue.GiftRose");

    public static string SoundCue_GiftHeart => UiText.Get("SoundCue.GiftHeart");

    public static string SoundCue_GiftCrown => UiText.Get("SoundCue.GiftCrown");

    public static string SoundCue_GiftCastle => UiText.Get("SoundCue.GiftCastle");

    public static string SoundCue_GiftStar => UiText.Get("SoundCue.GiftStar");

    public static string SoundCue_GiftCoffee => UiText.Get("SoundCue.GiftCoffee");

    public static string SoundCue_GiftCake => UiText.Get("SoundCue.GiftCake");

    public static string SoundCue_GiftBouquet => UiText.Get("SoundCue.GiftBouquet");

    public static string SoundCue_GiftBalloon => UiText.Get("SoundCue.GiftBalloon");

    public static string SoundCue_GiftPeace => UiText.Get("SoundCue.GiftPeace");

    public static string SoundCue_GiftTambourine => UiText.Get("SoundCue.GiftTambourine");

    public static string SoundCue_GiftNice => UiText.Get("SoundCue.GiftNice");

    public static string SoundCue_GiftLight => UiText.Get("SoundCue.GiftLight");

    public static string SoundCue_GiftFlame => UiText.Get("SoundCue.GiftFlame");

    public static string SoundCue_GiftFruit => UiText.Get("SoundCue.GiftFruit");

    public static string SoundCue_GiftLantern => UiText.Get("SoundCue.GiftLantern");

    public static string SoundCue_GiftOrchid => UiText.Get("SoundCue.GiftOrchid");

    public static string SoundCue_GiftPerfume => UiText.Get("SoundCue.GiftPerfume");

    public static string SoundCue_GiftOud => UiText.Get("SoundCue.GiftOud");

    /// <summary>
    /// Multi-word suffixes such as FalconPendant and RocketTelescope are written in one piece in
    /// both the key and the name. Keep the two spellings identical when editing.
    /// </summary>
    public static string SoundCue_GiftFalconPendant => UiText.Get("SoundCue.GiftFalconPendant");

    public static string SoundCue_GiftRocketHorse => UiText.Get("SoundCue.GiftRocketHorse");

    public static string SoundCue_GiftRocketTelescope => UiText.Get("SoundCue.GiftRocketTelescope");

    public static string SoundCue_GiftLion => UiText.Get("SoundCue.GiftLion");

    public static string SoundCue_GiftFireworks => UiText.Get("SoundCue.GiftFireworks");

    public static string SoundCue_GiftGalaxy => UiText.Get("SoundCue.GiftGalaxy");

    public static string SoundCue_GiftWarrior => UiText.Get("SoundCue.GiftWarrior");

    public static string SoundCue_GiftSunset => UiText.Get("SoundCue.GiftSunset");

    public static string SoundCue_GiftEagle => UiText.Get("SoundCue.GiftEagle");

    public static string SoundCue_GiftYacht => UiText.Get("SoundCue.GiftYacht");

    public static string SoundCue_GiftPalace => UiText.Get("SoundCue.GiftPalace");

    public static string SoundCue_GiftPhoenix => UiText.Get("SoundCue.GiftPhoenix");

    public static string SoundCue_GiftTea => UiText.Get("SoundCue.GiftTea");

    public static string SoundCue_GiftSpeedboat => UiText.Get("SoundCue.GiftSpeedboat");

    public static string SoundCue_GiftTrain => UiText.Get("SoundCue.GiftTrain");

    /// <summary>
    /// The Entry keys form their own set. As everywhere here, the property only forwards its key,
    /// so adding an entry means adding both a property and the matching text under the same key.
    /// </summary>
    public static string SoundCue_EntryStars => UiText.Get("SoundCue.EntryStars");

    public static string SoundCue_EntryGarden => UiText.Get("SoundCue.EntryGarden");

    public static string SoundCue_EntryCarriage => UiText.Get("SoundCue.EntryCarriage");

    public static string SoundCue_EntryAirship => UiText.Get("SoundCue.EntryAirship");

    public static string SoundCue_EntrySportscar => UiText.Get("SoundCue.EntrySportscar");

    public static string SoundCue_EntryClub => UiText.Get("SoundCue.EntryClub");

    /// <summary>
    /// The lower-case "h" in "Clubhigh" appears in both the key and the property name. Whether the
    /// lookup treats case as significant is up to UiText, so keep the case as it is.
    /// </summary>
    public static string SoundCue_EntryClubhigh => UiText.Get("SoundCue.EntryClubhigh");

    public static string SoundCue_EntryRoyal => UiText.Get("SoundCue.EntryRoyal");

    /// <summary>
    /// RocketBurst and RocketLaunch are separate keys from GiftRocketHorse and GiftRocketTelescope,
    /// even though they share the word Rocket.
    /// </summary>
    public static string SoundCue_RocketBurst => UiText.Get("SoundCue.RocketBurst");

    public static string SoundCue_RocketLaunch => UiText.Get("SoundCue.RocketLaunch");

    /// <summary>
    /// The Cue keys from CueMove onward are shared by several games rather than tied to one.
    /// Game-specific texts appear later under prefixes such as Snakes, Farkle and MilleBornes.
    /// </summary>
    public static string SoundCue_CueMove => UiText.Get("SoundCue.CueMove");

    public static string SoundCue_CueScore => UiText.Get("SoundCue.CueScore");

    public static string SoundCue_CuePenalty => UiText.Get("SoundCue.CuePenalty");

    public static string SoundCue_CueRound => UiText.Get("SoundCue.CueRound");

    public static string SoundCue_CueFinish => UiText.Get("SoundCue.CueFinish");

    public static string SoundCue_CueReserve => UiText.Get("SoundCue.CueReserve");

    public static string SoundCue_CueBank => UiText.Get("SoundCue.CueBank");

    /// <summary>
    /// SoundCue.CueHotDice and SoundCue.FarkleHotDice are two different keys. Pointing one caller
    /// at the other would show different text even though both members compile.
    /// </summary>
    public static string SoundCue_CueHotDice => UiText.Get("SoundCue.CueHotDice");

    public static string SoundCue_CueRecordStart => UiText.Get("SoundCue.CueRecordStart");

    public static string SoundCue_CueRecordStop => UiText.Get("SoundCue.CueRecordStop");

    public static string SoundCue_CueSent => UiText.Get("SoundCue.CueSent");

    public static string SoundCue_CueUnconfirmed => UiText.Get("SoundCue.CueUnconfirmed");

    public static string SoundCue_CuePurchase => UiText.Get("SoundCue.CuePurchase");

    /// <summary>
    /// Dice and OwnTurn have no Cue word after the dot, unlike their neighbours. The names follow
    /// the keys exactly, so do not add it to either one.
    /// </summary>
    public static string SoundCue_Dice => UiText.Get("SoundCue.Dice");

    public static string SoundCue_OwnTurn => UiText.Get("SoundCue.OwnTurn");

    public static string SoundCue_CueSafe => UiText.Get("SoundCue.CueSafe");

    public static string SoundCue_CueHomeLane => UiText.Get("SoundCue.CueHomeLane");

    public static string SoundCue_CueBearOff => UiText.Get("SoundCue.CueBearOff");

    public static string SoundCue_CueReenter => UiText.Get("SoundCue.CueReenter");

    public static string SoundCue_CueBlocked => UiText.Get("SoundCue.CueBlocked");

    public static string SoundCue_CueDraw => UiText.Get("SoundCue.CueDraw");

    /// <summary>
    /// The spectator and search keys are placed among the Cue entries but keep the Social naming.
    /// Their position in this class has no effect on lookup.
    /// </summary>
    public static string SoundCue_SocialSpectatorJoin => UiText.Get("SoundCue.SocialSpectatorJoin");

    public static string SoundCue_SocialSpectatorLeave => UiText.Get("SoundCue.SocialSpectatorLeave");

    public static string SoundCue_SocialSearchStart => UiText.Get("SoundCue.SocialSearchStart");

    public static string SoundCue_SocialMatchFound => UiText.Get("SoundCue.SocialMatchFound");

    public static string SoundCue_SocialSearchTick => UiText.Get("SoundCue.SocialSearchTick");

    public static string SoundCue_SocialOfficialMessage => UiText.Get("SoundCue.SocialOfficialMessage");

    /// <summary>
    /// The three clock keys use the Cue naming. MatchClock further down is a separate prefix with
    /// its own keys, so the two sets do not overlap.
    /// </summary>
    public static string SoundCue_CueClockWarning => UiText.Get("SoundCue.CueClockWarning");

    public static string SoundCue_CueClockTick => UiText.Get("SoundCue.CueClockTick");

    public static string SoundCue_CueClockTimeout => UiText.Get("SoundCue.CueClockTimeout");

    /// <summary>
    /// The trailing digits in SnakesHop1 and SnakesRung1 are part of the key itself. Nothing here
    /// selects a variant by number, so a caller that wants another digit needs its own property and
    /// key.
    /// </summary>
    public static string SoundCue_SnakesHop1 => UiText.Get("SoundCue.SnakesHop1");

    public static string SoundCue_SnakesRung1 => UiText.Get("SoundCue.SnakesRung1");

    public static string SoundCue_SnakesBite => UiText.Get("SoundCue.SnakesBite");

    public static string SoundCue_SnakesBounce => UiText.Get("SoundCue.SnakesBounce");

    /// <summary>
    /// The Farkle keys name scoring combinations one by one. A combination with no key here has no
    /// text through this class.
    /// </summary>
    public static string SoundCue_FarkleSingleOne => UiText.Get("SoundCue.FarkleSingleOne");

    public static string SoundCue_FarkleSingleFive => UiText.Get("SoundCue.FarkleSingleFive");

    public static string SoundCue_FarkleThreeKind => UiText.Get("SoundCue.FarkleThreeKind");

    public static string SoundCue_FarkleFourKind => UiText.Get("SoundCue.FarkleFourKind");

    public static string SoundCue_FarkleFiveKind => UiText.Get("SoundCue.FarkleFiveKind");

    public static string SoundCue_FarkleSixKind => UiText.Get("SoundCue.FarkleSixKind");

    public static string SoundCue_FarkleStraightFive => UiText.Get("SoundCue.FarkleStraightFive");

    public static string SoundCue_FarkleStraightSix => UiText.Get("SoundCue.FarkleStraightSix");

    public static string SoundCue_FarkleThreePairs => UiText.Get("SoundCue.FarkleThreePairs");

    public static string SoundCue_FarkleFourPair => UiText.Get("SoundCue.FarkleFourPair");

    public static string SoundCue_FarkleTwoTriples => UiText.Get("SoundCue.FarkleTwoTriples");

    public static string SoundCue_FarkleHotDice => UiText.Get("SoundCue.FarkleHotDice");

    public static string SoundCue_FarkleBust => UiText.Get("SoundCue.FarkleBust");

    /// <summary>
    /// As with the Snakes keys, the 1 in FarkleBank1 belongs to the key and does not stand for an
    /// index into a list.
    /// </summary>
    public static string SoundCue_FarkleBank1 => UiText.Get("SoundCue.FarkleBank1");

    /// <summary>
    /// The NinetyNine keys, like the rest, take no arguments. Any player name or count has to be
    /// placed in the text by the caller, since these properties never call UiText.Format.
    /// </summary>
    public static string SoundCue_NinetyNineLoseYou => UiText.Get("SoundCue.NinetyNineLoseYou");

    public static string SoundCue_NinetyNineLoseOther => UiText.Get("SoundCue.NinetyNineLoseOther");

    public static string SoundCue_NinetyNineLoseTwo => UiText.Get("SoundCue.NinetyNineLoseTwo");

    public static string SoundCue_NinetyNineReverse => UiText.Get("SoundCue.NinetyNineReverse");

    /// <summary>
    /// SplendorGem1 and BackgammonLock are single game-specific keys. They are used exactly like
    /// the shared Cue entries.
    /// </summary>
    public static string SoundCue_SplendorGem1 => UiText.Get("SoundCue.SplendorGem1");

    public static string SoundCue_BackgammonLock => UiText.Get("SoundCue.BackgammonLock");

    /// <summary>
    /// The numbers and the trailing A in the Drive keys are part of each key, so Drive25A and
    /// Drive50A are unrelated lookups. Nothing here computes one from the other.
    /// </summary>
    public static string SoundCue_MilleBornesDrive25A => UiText.Get("SoundCue.MilleBornesDrive25A");

    public static string SoundCue_MilleBornesDrive50A => UiText.Get("SoundCue.MilleBornesDrive50A");

    public static string SoundCue_MilleBornesDrive75A => UiText.Get("SoundCue.MilleBornesDrive75A");

    public static string SoundCue_MilleBornesDrive100A => UiText.Get("SoundCue.MilleBornesDrive100A");

    public static string SoundCue_MilleBornesDrive200A => UiText.Get("SoundCue.MilleBornesDrive200A");

    public static string SoundCue_MilleBornesRoll1 => UiText.Get("SoundCue.MilleBornesRoll1");

    public static string SoundCue_MilleBornesStop => UiText.Get("SoundCue.MilleBornesStop");

    public static string SoundCue_MilleBornesLimit => UiText.Get("SoundCue.MilleBornesLimit");

    public static string SoundCue_MilleBornesLimitEnd => UiText.Get("SoundCue.MilleBornesLimitEnd");

    public static string SoundCue_MilleBornesStall => UiText.Get("SoundCue.MilleBornesStall");

    public static string SoundCue_MilleBornesFuel => UiText.Get("SoundCue.MilleBornesFuel");

    public static string SoundCue_MilleBornesFlat => UiText.Get("SoundCue.MilleBornesFlat");

    public static string SoundCue_MilleBornesSpare => UiText.Get("SoundCue.MilleBornesSpare");

    /// <summary>
    /// Crash1, Roll1, Draw1, Play1 and Discard1 follow the same suffix rule: the digit is literal
    /// key text.
    /// </summary>
    public static string SoundCue_MilleBornesCrash1 => UiText.Get("SoundCue.MilleBornesCrash1");

    public static string SoundCue_MilleBornesRepair => UiText.Get("SoundCue.MilleBornesRepair");

    public static string SoundCue_MilleBornesRightOfWay => UiText.Get("SoundCue.MilleBornesRightOfWay");

    public static string SoundCue_MilleBornesExtraTank => UiText.Get("SoundCue.MilleBornesExtraTank");

    public static string SoundCue_MilleBornesPunctureProof => UiText.Get("SoundCue.MilleBornesPunctureProof");

    public static string SoundCue_MilleBornesDrivingAce => UiText.Get("SoundCue.MilleBornesDrivingAce");

    public static string SoundCue_MilleBornesFinish => UiText.Get("SoundCue.MilleBornesFinish");

    public static string SoundCue_MilleBornesDraw1 => UiText.Get("SoundCue.MilleBornesDraw1");

    public static string SoundCue_MilleBornesPlay1 => UiText.Get("SoundCue.MilleBornesPlay1");

    public static string SoundCue_MilleBornesDiscard1 => UiText.Get("SoundCue.MilleBornesDiscard1");

    /// <summary>
    /// This is the first parameterised member. It calls UiText.Format with the key and a pair whose
    /// name is "label" and whose value is the argument. For example, SoundLibrary_Listen("Dice")
    /// passes ("label", "Dice"). The parameter is nullable, and what a null produces is decided by
    /// UiText.Format.
    /// </summary>
    public static string SoundLibrary_Listen(string? label) => UiText.Format("SoundLibrary.Listen", ("label", label));

    public static string SoundLibrary_Preview(string? label) => UiText.Format("SoundLibrary.Preview", ("label", label));

    /// <summary>
    /// Listen, Preview and Last each take one label under the same pair name "label". The three
    /// templates differ only by their keys.
    /// </summary>
    public static string SoundLibrary_Last(string? label) => UiText.Format("SoundLibrary.Last", ("label", label));

    /// <summary>
    /// From here on the SoundLibrary members are plain lookups with no arguments, unlike the three
    /// Format methods just above.
    /// </summary>
    public static string SoundLibrary_Choose => UiText.Get("SoundLibrary.Choose");

    public static string SoundLibrary_Title => UiText.Get("SoundLibrary.Title");

    public static string SoundLibrary_Intro => UiText.Get("SoundLibrary.Intro");

    public static string SoundLibrary_Stop => UiText.Get("SoundLibrary.Stop");

    /// <summary>
    /// The category keys from Social to Entrances are independent entries. This class does not link
    /// them to the SoundCue keys above, so any grouping of cues under a category has to happen in
    /// the caller.
    /// </summary>
    public static string SoundLibrary_Social => UiText.Get("SoundLibrary.Social");

    public static string SoundLibrary_Gifts => UiText.Get("SoundLibrary.Gifts");

    public static string SoundLibrary_Network => UiText.Get("SoundLibrary.Network");

    public static string SoundLibrary_Calls => UiText.Get("SoundLibrary.Calls");

    public static string SoundLibrary_Microphone => UiText.Get("SoundLibrary.Microphone");

    public static string SoundLibrary_Games => UiText.Get("SoundLibrary.Games");

    public static string SoundLibrary_Sending => UiText.Get("SoundLibrary.Sending");

    public static string SoundLibrary_Recording => UiText.Get("SoundLibrary.Recording");

    public static string SoundLibrary_Entrances => UiText.Get("SoundLibrary.Entrances");

    /// <summary>
    /// SoundLibrary.Hint ends the SoundLibrary prefix. Adding a new entry means adding both a
    /// property and the matching text under the same key.
    /// </summary>
    public static string SoundLibrary_Hint => UiText.Get("SoundLibrary.Hint");

    /// <summary>
    /// The Help keys come in Title/body pairs, such as TouchTitle and Touch, and each half is
    /// fetched separately. A caller showing a section has to read both members.
    /// </summary>
    public static string Help_TouchTitle => UiText.Get("Help.TouchTitle");

    public static string Help_Touch => UiText.Get("Help.Touch");

    public static string Help_KeyboardTitle => UiText.Get("Help.KeyboardTitle");

    public static string Help_Keyboard => UiText.Get("Help.Keyboard");

    public static string Help_ScreenReaderTitle => UiText.Get("Help.ScreenReaderTitle");

    public static string Help_ScreenReader => UiText.Get("Help.ScreenReader");

    public static string Help_AvailableTitle => UiText.Get("Help.AvailableTitle");

    public static string Help_Available => UiText.Get("Help.Available");

    /// <summary>
    /// The game sections keep the same pairing: LudoTitle with Ludo, SnakesTitle with Snakes, and
    /// so on. A missing half only shows up at run time.
    /// </summary>
    public static string Help_LudoTitle => UiText.Get("Help.LudoTitle");

    public static string Help_Ludo => UiText.Get("Help.Ludo");

    public static string Help_SnakesTitle => UiText.Get("Help.SnakesTitle");

    public static string Help_Snakes => UiText.Get("Help.Snakes");

    public static string Help_RaceOnlineTitle => UiText.Get("Help.RaceOnlineTitle");

    public static string Help_RaceOnline => UiText.Get("Help.RaceOnline");

    public static string Help_DominoOptionsTitle => UiText.Get("Help.DominoOptionsTitle");

    public static string Help_DominoOptions => UiText.Get("Help.DominoOptions");

    public static string Help_DominoOnlineTitle => UiText.Get("Help.DominoOnlineTitle");

    public static string Help_DominoOnline => UiText.Get("Help.DominoOnline");

    public static string Help_FriendsTitle => UiText.Get("Help.FriendsTitle");

    public static string Help_Friends => UiText.Get("Help.Friends");

    public static string Help_ChessOptionsTitle => UiText.Get("Help.ChessOptionsTitle");

    public static string Help_ChessOptions => UiText.Get("Help.ChessOptions");

    public static string Help_ChessOnlineTitle => UiText.Get("Help.ChessOnlineTitle");

    public static string Help_ChessOnline => UiText.Get("Help.ChessOnline");

    public static string Help_AppearanceTitle => UiText.Get("Help.AppearanceTitle");

    public static string Help_Appearance => UiText.Get("Help.Appearance");

    /// <summary>
    /// Title, Heading and Rules are standalone Help keys with no matching body or title partner.
    /// </summary>
    public static string Help_Title => UiText.Get("Help.Title");

    public static string Help_Heading => UiText.Get("Help.Heading");

    public static string Help_Rules => UiText.Get("Help.Rules");

    /// <summary>
    /// The developer and diagnostic keys are ordinary lookups. This class attaches no condition to
    /// them, so when they appear is decided by the caller.
    /// </summary>
    public static string Help_DeveloperTitle => UiText.Get("Help.DeveloperTitle");

    public static string Help_DeveloperHeading => UiText.Get("Help.DeveloperHeading");

    public static string Help_DevelopmentServer => UiText.Get("Help.DevelopmentServer");

    public static string Help_LocalOnly => UiText.Get("Help.LocalOnly");

    public static string Help_MatchmakingStates => UiText.Get("Help.MatchmakingStates");

    public static string Help_MatchmakingIntro => UiText.Get("Help.MatchmakingIntro");

    public static string Help_MatchmakingLab => UiText.Get("Help.MatchmakingLab");

    public static string Help_DominoElements => UiText.Get("Help.DominoElements");

    public static string Help_DominoDiagnosticsIntro => UiText.Get("Help.DominoDiagnosticsIntro");

    public static string Help_DominoDiagnostics => UiText.Get("Help.DominoDiagnostics");

    /// <summary>
    /// Each argument is passed as a name/value pair. Here start and end go under the names "start"
    /// and "end". For example, ("2 Jan", "9 Jan") yields the pairs ("start", "2 Jan") and ("end",
    /// "9 Jan"). Keep those name strings in step if the parameters are renamed.
    /// </summary>
    public static string Leaderboard_Period(string? start, string? end) => UiText.Format("Leaderboard.Period", ("start", start), ("end", end));

    /// <summary>
    /// The rank is passed as an int, so turning it into text is left to UiText.Format. The XP
    /// arrives already as a string, so any digit grouping is done by the caller. For example, (3,
    /// "1,200") yields ("rank", 3) and ("xp", "1,200").
    /// </summary>
    public static string Leaderboard_OwnRank(int rank, string? xp) => UiText.Format("Leaderboard.OwnRank", ("rank", rank), ("xp", xp));

    /// <summary>
    /// This takes only the rank, under the same pair name "rank" as OwnRank but with a separate
    /// key.
    /// </summary>
    public static string Leaderboard_Rank(int rank) => UiText.Format("Leaderboard.Rank", ("rank", rank));

    /// <summary>
    /// Level is an int and xp a nullable string, with the same split as OwnRank: the caller formats
    /// XP and UiText.Format handles the level.
    /// </summary>
    public static string Leaderboard_Detail(int level, string? xp) => UiText.Format("Leaderboard.Detail", ("level", level), ("xp", xp));

    /// <summary>
    /// The Leaderboard members from Empty onward take no arguments and are plain UiText.Get
    /// lookups.
    /// </summary>
    public static string Leaderboard_Empty => UiText.Get("Leaderboard.Empty");

    public static string Leaderboard_Title => UiText.Get("Leaderboard.Title");

    public static string Leaderboard_Heading => UiText.Get("Leaderboard.Heading");

    public static string Leaderboard_Subtitle => UiText.Get("Leaderboard.Subtitle");

    public static string Leaderboard_NoOwnXp => UiText.Get("Leaderboard.NoOwnXp");

    /// <summary>
    /// The count is passed as an int under the name "count". Any wording that depends on the
    /// number, such as singular or plural, has to come from UiText.Format or the stored text,
    /// because this method adds none.
    /// </summary>
    public static string InvitationSession_NewCount(int count) => UiText.Format("InvitationSession.NewCount", ("count", count));

    /// <summary>
    /// The remaining InvitationSession keys are fixed strings without placeholders passed from
    /// here.
    /// </summary>
    public static string InvitationSession_OpenHint => UiText.Get("InvitationSession.OpenHint");

    public static string InvitationSession_RefreshFailed => UiText.Get("InvitationSession.RefreshFailed");

    /// <summary>
    /// UnavailableTitle and Unavailable, like OpenFailedTitle and OpenFailed, are title/body pairs
    /// that a caller reads as two lookups.
    /// </summary>
    public static string InvitationSession_UnavailableTitle => UiText.Get("InvitationSession.UnavailableTitle");

    public static string InvitationSession_Unavailable => UiText.Get("InvitationSession.Unavailable");

    public static string InvitationSession_Okay => UiText.Get("InvitationSession.Okay");

    public static string InvitationSession_OpenFailedTitle => UiText.Get("InvitationSession.OpenFailedTitle");

    public static string InvitationSession_OpenFailed => UiText.Get("InvitationSession.OpenFailed");

    public static string InvitationSession_Title => UiText.Get("InvitationSession.Title");

    public static string InvitationSession_CloseModal => UiText.Get("InvitationSession.CloseModal");

    /// <summary>
    /// The MatchClock keys take no time values. Any remaining-time figure has to be put together by
    /// the caller around these strings.
    /// </summary>
    public static string MatchClock_Read => UiText.Get("MatchClock.Read");

    public static string MatchClock_Timeout => UiText.Get("MatchClock.Timeout");

    public static string MatchClock_Paused => UiText.Get("MatchClock.Paused");

    /// <summary>
    /// White, Black and You are separate fixed labels. This class does not choose between them.
    /// </summary>
    public static string MatchClock_White => UiText.Get("MatchClock.White");

    public static string MatchClock_Black => UiText.Get("MatchClock.Black");

    public static string MatchClock_You => UiText.Get("MatchClock.You");

    public static string MatchClock_YourTime => UiText.Get("MatchClock.YourTime");

    public static string MatchClock_TurnTime => UiText.Get("MatchClock.TurnTime");

    public static string MatchClock_Warning => UiText.Get("MatchClock.Warning");

    public static string MatchClock_Disconnected => UiText.Get("MatchClock.Disconnected");

    /// <summary>
    /// The three Seat keys are fixed labels, and choosing which one applies is left to the caller.
    /// </summary>
    public static string Seat_WaitingTurn => UiText.Get("Seat.WaitingTurn");

    public static string Seat_YourTurn => UiText.Get("Seat.YourTurn");

    public static string Seat_TheirTurn => UiText.Get("Seat.TheirTurn");

    /// <summary>
    /// Each CatalogLegacy key returns one fixed name. The prefix is part of the key, so these are
    /// distinct from the Help and SoundCue keys with similar words.
    /// </summary>
    public static string CatalogLegacy_DominoFives => UiText.Get("CatalogLegacy.DominoFives");

    public static string CatalogLegacy_Ludo => UiText.Get("CatalogLegacy.Ludo");

    public static string CatalogLegacy_Snakes => UiText.Get("CatalogLegacy.Snakes");

    public static string CatalogLegacy_NinetyNine => UiText.Get("CatalogLegacy.NinetyNine");

    public static string CatalogLegacy_Farkle => UiText.Get("CatalogLegacy.Farkle");

    /// <summary>
    /// GameCatalog.Or is a single fixed word fetched on every read, like every other property here.
    /// </summary>
    public static string GameCatalog_Or => UiText.Get("GameCatalog.Or");
}
