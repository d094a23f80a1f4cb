/*
 * Exposes the Splendor and Backgammon interface text as static members of the partial class L.
 * Fixed phrases are expression-bodied properties that call UiText.Get with a dotted key each time
 * they are read. Phrases that carry values are methods that pass a key and (name, value) tuples to
 * UiText.Format. In every member here, the key is the member name with its underscore turned into
 * a dot, so Splendor_Yes reads "Splendor.Yes". The file declares no fields and keeps no state of
 * its own, so members can be called in any order.
 */
using System.Text.Json;
using UiText = Alsatix.Localization.UiText;

namespace Alsatix.Localization
{
    public static partial class L
    {
        /// <summary>
        /// Each read runs UiText.Get again, because nothing is cached in L. A value therefore
        /// follows whatever UiText returns at the moment of the read. Splendor.Yes and Splendor.No
        /// are separate keys from SplendorEntry.Yes and SplendorEntry.No further down, so the two
        /// screens can show different wording.
        /// </summary>
        public static string Splendor_Yes => UiText.Get("Splendor.Yes");
        public static string Splendor_No => UiText.Get("Splendor.No");
        public static string Splendor_WithdrawalPending => UiText.Get("Splendor.WithdrawalPending");

        /// <summary>
        /// Each formatting method passes the template key and one tuple per argument. The quoted
        /// tuple name, not the C# parameter name, is what Format receives. Renaming a parameter
        /// changes nothing that is passed, but editing the quoted string does. For example,
        /// Splendor_Player(2) becomes UiText.Format("Splendor.Player", ("number", 2)).
        /// </summary>
        public static string Splendor_Player(int number)
        {
            return UiText.Format(
                "Splendor.Player",
                ("number", number));
        }

        /// <summary>
        /// count is passed on without any range check, so zero or a negative number reaches Format
        /// unchanged. Splendor_ReturnExcess(3) sends ("count", 3).
        /// </summary>
        public static string Splendor_ReturnExcess(int count)
        {
            return UiText.Format(
                "Splendor.ReturnExcess",
                ("count", count));
        }

        /// <summary>
        /// name is forwarded exactly as given. There is no null or empty check here, so such values
        /// reach Format as they are.
        /// </summary>
        public static string Splendor_Turn(string name)
        {
            return UiText.Format(
                "Splendor.Turn",
                ("name", name));
        }

        /// <summary>
        /// round is forwarded unchanged. Splendor_Round(5) sends ("round", 5) under the key
        /// "Splendor.Round".
        /// </summary>
        public static string Splendor_Round(int round)
        {
            return UiText.Format(
                "Splendor.Round",
                ("round", round));
        }

        /// <summary>
        /// Passes five tuples in the same order as the parameters. points and reserved are ints,
        /// while tokens and bonuses are strings the caller must build first, because this method
        /// does no list formatting of its own. Splendor_PlayerState(n, 7, t, b, 1) sends name n,
        /// points 7, tokens t, bonuses b and reserved 1.
        /// </summary>
        public static string Splendor_PlayerState(string name, int points, string tokens, string bonuses, int reserved)
        {
            return UiText.Format(
                "Splendor.PlayerState",
                ("name", name),
                ("points", points),
                ("tokens", tokens),
                ("bonuses", bonuses),
                ("reserved", reserved));
        }

        /// <summary>
        /// Only the player's name is passed. Any other detail would need a new parameter and a
        /// matching tuple.
        /// </summary>
        public static string Splendor_Resigned(string name)
        {
            return UiText.Format(
                "Splendor.Resigned",
                ("name", name));
        }

        /// <summary>
        /// Sends two tuples, name and number. Splendor_NobleGained(n, 2) passes ("name", n) and
        /// ("number", 2).
        /// </summary>
        public static string Splendor_NobleGained(string name, int number)
        {
            return UiText.Format(
                "Splendor.NobleGained",
                ("name", name),
                ("number", number));
        }

        /// <summary>
        /// Same pattern as NobleGained but with a points int. The key is separate, so the two
        /// messages can be worded independently.
        /// </summary>
        public static string Splendor_PlayerPoints(string name, int points)
        {
            return UiText.Format(
                "Splendor.PlayerPoints",
                ("name", name),
                ("points", points));
        }

        /// <summary>
        /// level and points are ints, and gem and cost are strings prepared by the caller.
        /// Splendor_Card(2, 1, g, c) forwards level 2, points 1 and the two strings unchanged.
        /// </summary>
        public static string Splendor_Card(int level, int points, string gem, string cost)
        {
            return UiText.Format(
                "Splendor.Card",
                ("level", level),
                ("points", points),
                ("gem", gem),
                ("cost", cost));
        }

        /// <summary>
        /// number is an int and cost a caller-built string. Both go to "Splendor.Buy" with no
        /// checks.
        /// </summary>
        public static string Splendor_Buy(int number, string cost)
        {
            return UiText.Format(
                "Splendor.Buy",
                ("number", number),
                ("cost", cost));
        }

        /// <summary>
        /// Takes a level, while Splendor_Reserve below takes a number. They use separate keys and
        /// tuple names, so callers must pick the matching method.
        /// </summary>
        public static string Splendor_ReserveHidden(int level)
        {
            return UiText.Format(
                "Splendor.ReserveHidden",
                ("level", level));
        }

        /// <summary>
        /// Forwards the number unchanged under "Splendor.Reserve".
        /// </summary>
        public static string Splendor_Reserve(int number)
        {
            return UiText.Format(
                "Splendor.Reserve",
                ("number", number));
        }

        /// <summary>
        /// Same single-number shape as Splendor_Reserve, but under its own key
        /// "Splendor.ChooseNoble".
        /// </summary>
        public static string Splendor_ChooseNoble(int number)
        {
            return UiText.Format(
                "Splendor.ChooseNoble",
                ("number", number));
        }

        /// <summary>
        /// Takes a number. Backgammon_Bot further down is a plain property with no argument.
        /// </summary>
        public static string Splendor_Bot(int number)
        {
            return UiText.Format(
                "Splendor.Bot",
                ("number", number));
        }

        /// <summary>
        /// The name is wrapped by the "Splendor.SelfName" template. Backgammon_SelfName uses a
        /// different key, so the two games can phrase it differently.
        /// </summary>
        public static string Splendor_SelfName(string name)
        {
            return UiText.Format(
                "Splendor.SelfName",
                ("name", name));
        }

        /// <summary>
        /// The following properties are fixed phrases looked up on every read. The five gem names
        /// and the five card colours below each have their own key, so Splendor_Diamond and
        /// Splendor_CardWhite can be translated separately.
        /// </summary>
        public static string Splendor_NoblePrompt => UiText.Get("Splendor.NoblePrompt");
        public static string Splendor_YourAction => UiText.Get("Splendor.YourAction");
        public static string Splendor_FinalRound => UiText.Get("Splendor.FinalRound");
        public static string Splendor_ActionPrompt => UiText.Get("Splendor.ActionPrompt");
        public static string Splendor_FinalRoundSentence => UiText.Get("Splendor.FinalRoundSentence");
        public static string Splendor_BankPrefix => UiText.Get("Splendor.BankPrefix");
        public static string Splendor_FinalRoundStarted => UiText.Get("Splendor.FinalRoundStarted");
        public static string Splendor_Target => UiText.Get("Splendor.Target");
        /// <summary>
        /// Gem names, one key apiece.
        /// </summary>
        public static string Splendor_Diamond => UiText.Get("Splendor.Diamond");
        public static string Splendor_Sapphire => UiText.Get("Splendor.Sapphire");
        public static string Splendor_Emerald => UiText.Get("Splendor.Emerald");
        public static string Splendor_Ruby => UiText.Get("Splendor.Ruby");
        public static string Splendor_Onyx => UiText.Get("Splendor.Onyx");
        /// <summary>
        /// Card colour names, kept apart from the gem names above.
        /// </summary>
        public static string Splendor_CardWhite => UiText.Get("Splendor.CardWhite");
        public static string Splendor_CardBlue => UiText.Get("Splendor.CardBlue");
        public static string Splendor_CardGreen => UiText.Get("Splendor.CardGreen");
        public static string Splendor_CardRed => UiText.Get("Splendor.CardRed");
        public static string Splendor_CardBlack => UiText.Get("Splendor.CardBlack");

        /// <summary>
        /// Sends a colour string and a cost string. Splendor_CardSpeechPoints is a separate key
        /// that adds a points int, and the choice between the two is made by the caller, not here.
        /// </summary>
        public static string Splendor_CardSpeech(string colour, string cost)
        {
            return UiText.Format(
                "Splendor.CardSpeech",
                ("colour", colour),
                ("cost", cost));
        }

        /// <summary>
        /// Tuple order is colour, points, cost. Splendor_CardSpeechPoints(c, 3, k) sends points 3
        /// between the two strings.
        /// </summary>
        public static string Splendor_CardSpeechPoints(string colour, int points, string cost)
        {
            return UiText.Format(
                "Splendor.CardSpeechPoints",
                ("colour", colour),
                ("points", points),
                ("cost", cost));
        }

        /// <summary>
        /// A fixed phrase read through UiText.Get.
        /// </summary>
        public static string Splendor_Affordable => UiText.Get("Splendor.Affordable");

        /// <summary>
        /// Sends four tuples: the gem string plus bank, owned and bonus ints. Splendor_GemSpeech(g,
        /// 4, 2, 1) passes bank 4, owned 2 and bonus 1. Splendor_GoldSpeech below has no gem or
        /// bonus.
        /// </summary>
        public static string Splendor_GemSpeech(string gem, int bank, int owned, int bonus)
        {
            return UiText.Format(
                "Splendor.GemSpeech",
                ("gem", gem),
                ("bank", bank),
                ("owned", owned),
                ("bonus", bonus));
        }

        /// <summary>
        /// Sends only the bank and owned counts, under its own key.
        /// </summary>
        public static string Splendor_GoldSpeech(int bank, int owned)
        {
            return UiText.Format(
                "Splendor.GoldSpeech",
                ("bank", bank),
                ("owned", owned));
        }

        /// <summary>
        /// count is forwarded unchanged, with no check on its range.
        /// </summary>
        public static string Splendor_PickedCount(int count)
        {
            return UiText.Format(
                "Splendor.PickedCount",
                ("count", count));
        }

        /// <summary>
        /// Takes level and remaining ints. SplendorTable_BlindReserve sends the same two tuple
        /// names under a different key.
        /// </summary>
        public static string Splendor_Deck(int level, int remaining)
        {
            return UiText.Format(
                "Splendor.Deck",
                ("level", level),
                ("remaining", remaining));
        }

        /// <summary>
        /// cost is a caller-built string passed through unchanged.
        /// </summary>
        public static string Splendor_NobleSpeech(string cost)
        {
            return UiText.Format(
                "Splendor.NobleSpeech",
                ("cost", cost));
        }

        /// <summary>
        /// Sends only the colour. Splendor_BuyMovePoints adds points under a separate key, and the
        /// caller picks which to use.
        /// </summary>
        public static string Splendor_BuyMove(string colour)
        {
            return UiText.Format(
                "Splendor.BuyMove",
                ("colour", colour));
        }

        /// <summary>
        /// Tuple order is colour, then points.
        /// </summary>
        public static string Splendor_BuyMovePoints(string colour, int points)
        {
            return UiText.Format(
                "Splendor.BuyMovePoints",
                ("colour", colour),
                ("points", points));
        }

        /// <summary>
        /// The reserve counterpart of Splendor_BuyMove, again with colour only.
        /// </summary>
        public static string Splendor_ReserveMove(string colour)
        {
            return UiText.Format(
                "Splendor.ReserveMove",
                ("colour", colour));
        }

        /// <summary>
        /// A fixed phrase with no values.
        /// </summary>
        public static string Splendor_NobleChosen => UiText.Get("Splendor.NobleChosen");

        /// <summary>
        /// Forwards the name under "Splendor.NobleVisit".
        /// </summary>
        public static string Splendor_NobleVisit(string name)
        {
            return UiText.Format(
                "Splendor.NobleVisit",
                ("name", name));
        }

        /// <summary>
        /// gems is a string the caller composes, and count is an int. Splendor_ReturnPick(s, 2)
        /// passes ("gems", s) and ("count", 2).
        /// </summary>
        public static string Splendor_ReturnPick(string gems, int count)
        {
            return UiText.Format(
                "Splendor.ReturnPick",
                ("gems", gems),
                ("count", count));
        }

        /// <summary>
        /// A fixed phrase.
        /// </summary>
        public static string Splendor_PickCleared => UiText.Get("Splendor.PickCleared");

        /// <summary>
        /// Like Splendor_ReturnPick but with no count.
        /// </summary>
        public static string Splendor_Picked(string gems)
        {
            return UiText.Format(
                "Splendor.Picked",
                ("gems", gems));
        }

        /// <summary>
        /// Only a cost string is passed. Splendor_BuyFree below is a separate fixed phrase.
        /// </summary>
        public static string Splendor_BuyOption(string cost)
        {
            return UiText.Format(
                "Splendor.BuyOption",
                ("cost", cost));
        }

        /// <summary>
        /// Three fixed purchase and reserve phrases follow, each with its own key.
        /// </summary>
        public static string Splendor_BuyFree => UiText.Get("Splendor.BuyFree");
        public static string Splendor_ReserveOption => UiText.Get("Splendor.ReserveOption");
        public static string Splendor_ReserveGoldOption => UiText.Get("Splendor.ReserveGoldOption");

        /// <summary>
        /// The level is forwarded unchanged under "Splendor.DeckReserve".
        /// </summary>
        public static string Splendor_DeckReserve(int level)
        {
            return UiText.Format(
                "Splendor.DeckReserve",
                ("level", level));
        }

        /// <summary>
        /// A run of fixed phrases from the Splendor group. Splendor_Pass is a different key from
        /// SplendorTable_Pass below.
        /// </summary>
        public static string Splendor_Gold => UiText.Get("Splendor.Gold");
        public static string Splendor_None => UiText.Get("Splendor.None");
        public static string Splendor_TakePrefix => UiText.Get("Splendor.TakePrefix");
        public static string Splendor_ReturnPrefix => UiText.Get("Splendor.ReturnPrefix");
        public static string Splendor_Pass => UiText.Get("Splendor.Pass");
        public static string Splendor_Review => UiText.Get("Splendor.Review");
        public static string Splendor_ReadOnly => UiText.Get("Splendor.ReadOnly");
        public static string Splendor_ReturnTokens => UiText.Get("Splendor.ReturnTokens");
        public static string Splendor_AdjustReturn => UiText.Get("Splendor.AdjustReturn");
        public static string Splendor_ConfirmReturn => UiText.Get("Splendor.ConfirmReturn");
        public static string Splendor_GemSelection => UiText.Get("Splendor.GemSelection");
        public static string Splendor_CompleteSelection => UiText.Get("Splendor.CompleteSelection");
        public static string Splendor_Ready => UiText.Get("Splendor.Ready");
        /// <summary>
        /// The SplendorEntry group begins here. It reads from its own key prefix, so the entry
        /// screen's text is separate from the in-game Splendor keys.
        /// </summary>
        public static string SplendorEntry_Name => UiText.Get("SplendorEntry.Name");
        public static string SplendorEntry_Checking => UiText.Get("SplendorEntry.Checking");
        public static string SplendorEntry_Players => UiText.Get("SplendorEntry.Players");
        /// <summary>
        /// Player-count words are stored as three separate keys, not formatted from a number.
        /// </summary>
        public static string SplendorEntry_Two => UiText.Get("SplendorEntry.Two");
        public static string SplendorEntry_Three => UiText.Get("SplendorEntry.Three");
        public static string SplendorEntry_Four => UiText.Get("SplendorEntry.Four");
        public static string SplendorEntry_PlayersSpeech => UiText.Get("SplendorEntry.PlayersSpeech");
        public static string SplendorEntry_Friends => UiText.Get("SplendorEntry.Friends");
        public static string SplendorEntry_Resume => UiText.Get("SplendorEntry.Resume");
        public static string SplendorEntry_NewPractice => UiText.Get("SplendorEntry.NewPractice");
        public static string SplendorEntry_NewTitle => UiText.Get("SplendorEntry.NewTitle");
        public static string SplendorEntry_Replace => UiText.Get("SplendorEntry.Replace");
        public static string SplendorEntry_Yes => UiText.Get("SplendorEntry.Yes");
        public static string SplendorEntry_No => UiText.Get("SplendorEntry.No");
        public static string SplendorEntry_Rules => UiText.Get("SplendorEntry.Rules");
        /// <summary>
        /// Status and error phrases for the entry screen, each fixed and read on demand.
        /// </summary>
        public static string SplendorEntry_RestoreFailed => UiText.Get("SplendorEntry.RestoreFailed");
        public static string SplendorEntry_NoServer => UiText.Get("SplendorEntry.NoServer");
        public static string SplendorEntry_Online => UiText.Get("SplendorEntry.Online");
        public static string SplendorEntry_Unsupported => UiText.Get("SplendorEntry.Unsupported");
        public static string SplendorEntry_CheckFailed => UiText.Get("SplendorEntry.CheckFailed");
        /// <summary>
        /// Heading and rules text for the entry screen, each read through UiText.Get.
        /// </summary>
        public static string SplendorEntry_RulesHeading => UiText.Get("SplendorEntry.RulesHeading");
        public static string SplendorEntry_Heading => UiText.Get("SplendorEntry.Heading");
        public static string SplendorEntry_Intro => UiText.Get("SplendorEntry.Intro");
        public static string SplendorEntry_RulesOrigin => UiText.Get("SplendorEntry.RulesOrigin");
        /// <summary>
        /// The SplendorTable group begins here and reads keys prefixed "SplendorTable.".
        /// </summary>
        public static string SplendorTable_SaveFailed => UiText.Get("SplendorTable.SaveFailed");
        public static string SplendorTable_Practice => UiText.Get("SplendorTable.Practice");
        public static string SplendorTable_Retry => UiText.Get("SplendorTable.Retry");
        public static string SplendorTable_Clear => UiText.Get("SplendorTable.Clear");
        public static string SplendorTable_Store => UiText.Get("SplendorTable.Store");
        public static string SplendorTable_Rules => UiText.Get("SplendorTable.Rules");
        public static string SplendorTable_Withdraw => UiText.Get("SplendorTable.Withdraw");
        public static string SplendorTable_Withdrawn => UiText.Get("SplendorTable.Withdrawn");
        public static string SplendorTable_Choose => UiText.Get("SplendorTable.Choose");
        public static string SplendorTable_Gems => UiText.Get("SplendorTable.Gems");
        public static string SplendorTable_Nobles => UiText.Get("SplendorTable.Nobles");
        public static string SplendorTable_Reserved => UiText.Get("SplendorTable.Reserved");
        /// <summary>
        /// More fixed table phrases follow. Each property reads its own key with no arguments.
        /// </summary>
        public static string SplendorTable_ResetPayment => UiText.Get("SplendorTable.ResetPayment");
        public static string SplendorTable_ChoiceSpeech => UiText.Get("SplendorTable.ChoiceSpeech");
        public static string SplendorTable_Confirm => UiText.Get("SplendorTable.Confirm");
        public static string SplendorTable_Pass => UiText.Get("SplendorTable.Pass");
        public static string SplendorTable_PassSpeech => UiText.Get("SplendorTable.PassSpeech");
        public static string SplendorTable_Close => UiText.Get("SplendorTable.Close");
        public static string SplendorTable_Holdings => UiText.Get("SplendorTable.Holdings");
        public static string SplendorTable_SelectedSuffix => UiText.Get("SplendorTable.SelectedSuffix");
        public static string SplendorTable_CardUnavailable => UiText.Get("SplendorTable.CardUnavailable");
        public static string SplendorTable_ConfirmPrefix => UiText.Get("SplendorTable.ConfirmPrefix");
        public static string SplendorTable_ConfirmChoice => UiText.Get("SplendorTable.ConfirmChoice");

        /// <summary>
        /// The level is forwarded under "SplendorTable.Level".
        /// </summary>
        public static string SplendorTable_Level(int level)
        {
            return UiText.Format(
                "SplendorTable.Level",
                ("level", level));
        }

        /// <summary>
        /// Sends the gem string unchanged.
        /// </summary>
        public static string SplendorTable_GoldInstead(string gem)
        {
            return UiText.Format(
                "SplendorTable.GoldInstead",
                ("gem", gem));
        }

        /// <summary>
        /// Wraps a single name under its own key.
        /// </summary>
        public static string SplendorTable_PlayerHoldings(string name)
        {
            return UiText.Format(
                "SplendorTable.PlayerHoldings",
                ("name", name));
        }

        /// <summary>
        /// Tuple order is round, then name. SplendorTable_Info(4, n) sends round 4 and name n.
        /// </summary>
        public static string SplendorTable_Info(int round, string name)
        {
            return UiText.Format(
                "SplendorTable.Info",
                ("round", round),
                ("name", name));
        }

        /// <summary>
        /// Two ints are passed unchanged. SplendorTable_Seat(10, 2) sends points 10 and reserved 2.
        /// </summary>
        public static string SplendorTable_Seat(int points, int reserved)
        {
            return UiText.Format(
                "SplendorTable.Seat",
                ("points", points),
                ("reserved", reserved));
        }

        /// <summary>
        /// Both values are strings the caller builds beforehand.
        /// </summary>
        public static string SplendorTable_SeatSpeech(string gems, string bonuses)
        {
            return UiText.Format(
                "SplendorTable.SeatSpeech",
                ("gems", gems),
                ("bonuses", bonuses));
        }

        /// <summary>
        /// Uses the same gem, bank and owned names as Splendor_GemSpeech, but under a separate key
        /// and with no bonus tuple.
        /// </summary>
        public static string SplendorTable_GemBank(string gem, int bank, int owned)
        {
            return UiText.Format(
                "SplendorTable.GemBank",
                ("gem", gem),
                ("bank", bank),
                ("owned", owned));
        }

        /// <summary>
        /// Sends the number int and a cost string.
        /// </summary>
        public static string SplendorTable_NobleNeeds(int number, string cost)
        {
            return UiText.Format(
                "SplendorTable.NobleNeeds",
                ("number", number),
                ("cost", cost));
        }

        /// <summary>
        /// Sends only the number, under "SplendorTable.Noble".
        /// </summary>
        public static string SplendorTable_Noble(int number)
        {
            return UiText.Format(
                "SplendorTable.Noble",
                ("number", number));
        }

        /// <summary>
        /// Sends level and remaining. SplendorTable_BlindReserve(3, 12) sends level 3 and remaining
        /// 12.
        /// </summary>
        public static string SplendorTable_BlindReserve(int level, int remaining)
        {
            return UiText.Format(
                "SplendorTable.BlindReserve",
                ("level", level),
                ("remaining", remaining));
        }

        /// <summary>
        /// Sends six tuples in parameter order. points, purchased and reserved are ints, and gems,
        /// bonuses and nobles are caller-built strings. SplendorTable_HoldingsDetails(8, 5, 1, g,
        /// b, n) passes 8, 5 and 1, then the three strings unchanged.
        /// </summary>
        public static string SplendorTable_HoldingsDetails(int points, int purchased, int reserved, string gems, string bonuses, string nobles)
        {
            return UiText.Format(
                "SplendorTable.HoldingsDetails",
                ("points", points),
                ("purchased", purchased),
                ("reserved", reserved),
                ("gems", gems),
                ("bonuses", bonuses),
                ("nobles", nobles));
        }

        /// <summary>
        /// The only member here that uses the SplendorCard prefix.
        /// </summary>
        public static string SplendorCard_Selected => UiText.Get("SplendorCard.Selected");
        /// <summary>
        /// Splendor.Rules is a separate key from SplendorEntry.Rules and SplendorTable.Rules.
        /// </summary>
        public static string Splendor_Rules => UiText.Get("Splendor.Rules");

        /// <summary>
        /// The Backgammon members begin here. They follow the same Get and Format pattern under the
        /// "Backgammon." prefix.
        /// </summary>
        public static string Backgammon_Player(int number)
        {
            return UiText.Format(
                "Backgammon.Player",
                ("number", number));
        }

        /// <summary>
        /// Sends a name and two ints named first and second. Backgammon_WonSet(n, 3, 1) passes
        /// first 3 and second 1.
        /// </summary>
        public static string Backgammon_WonSet(string name, int first, int second)
        {
            return UiText.Format(
                "Backgammon.WonSet",
                ("name", name),
                ("first", first),
                ("second", second));
        }

        /// <summary>
        /// Sends a name and a points int.
        /// </summary>
        public static string Backgammon_Won(string name, int points)
        {
            return UiText.Format(
                "Backgammon.Won",
                ("name", name),
                ("points", points));
        }

        /// <summary>
        /// Tuple order is round, first, second.
        /// </summary>
        public static string Backgammon_RoundScore(int round, int first, int second)
        {
            return UiText.Format(
                "Backgammon.RoundScore",
                ("round", round),
                ("first", first),
                ("second", second));
        }

        /// <summary>
        /// Forwards the name only.
        /// </summary>
        public static string Backgammon_Turn(string name)
        {
            return UiText.Format(
                "Backgammon.Turn",
                ("name", name));
        }

        /// <summary>
        /// dice is a caller-composed string, so this method does no dice formatting of its own.
        /// </summary>
        public static string Backgammon_Remaining(string dice)
        {
            return UiText.Format(
                "Backgammon.Remaining",
                ("dice", dice));
        }

        /// <summary>
        /// round is forwarded unchanged.
        /// </summary>
        public static string Backgammon_Round(int round)
        {
            return UiText.Format(
                "Backgammon.Round",
                ("round", round));
        }

        /// <summary>
        /// Passes the same dice string shape as Backgammon_Remaining, but under a different key.
        /// </summary>
        public static string Backgammon_Dice(string dice)
        {
            return UiText.Format(
                "Backgammon.Dice",
                ("dice", dice));
        }

        /// <summary>
        /// Sends two ints under "Backgammon.Set".
        /// </summary>
        public static string Backgammon_Set(int first, int second)
        {
            return UiText.Format(
                "Backgammon.Set",
                ("first", first),
                ("second", second));
        }

        /// <summary>
        /// Sends a name, a colour string and a count int. The colour text comes from the caller.
        /// </summary>
        public static string Backgammon_PlayerOff(string name, string color, int count)
        {
            return UiText.Format(
                "Backgammon.PlayerOff",
                ("name", name),
                ("color", color),
                ("count", count));
        }

        /// <summary>
        /// Forwards the count unchanged.
        /// </summary>
        public static string Backgammon_LockedCount(int count)
        {
            return UiText.Format(
                "Backgammon.LockedCount",
                ("count", count));
        }

        /// <summary>
        /// Same count shape as Backgammon_LockedCount, but under its own key.
        /// </summary>
        public static string Backgammon_BarCount(int count)
        {
            return UiText.Format(
                "Backgammon.BarCount",
                ("count", count));
        }

        /// <summary>
        /// Sends four tuples: the mover's colour and count, then the other side's colour and count.
        /// Backgammon_Bar(w, 1, b, 0) passes a zero count through as it is.
        /// </summary>
        public static string Backgammon_Bar(string moverColor, int moverCount, string otherColor, int otherCount)
        {
            return UiText.Format(
                "Backgammon.Bar",
                ("moverColor", moverColor),
                ("moverCount", moverCount),
                ("otherColor", otherColor),
                ("otherCount", otherCount));
        }

        /// <summary>
        /// Sends white and black ints under those tuple names.
        /// </summary>
        public static string Backgammon_Off(int white, int black)
        {
            return UiText.Format(
                "Backgammon.Off",
                ("white", white),
                ("black", black));
        }

        /// <summary>
        /// Forwards only the colour string.
        /// </summary>
        public static string Backgammon_Pinned(string color)
        {
            return UiText.Format(
                "Backgammon.Pinned",
                ("color", color));
        }

        /// <summary>
        /// Several methods below send the same ("point", value) tuple under different keys, namely
        /// ToPoint, FromPoint, From, To, Destination and Via. Picking the method picks the
        /// template.
        /// </summary>
        public static string Backgammon_ToPoint(int point)
        {
            return UiText.Format(
                "Backgammon.ToPoint",
                ("point", point));
        }

        /// <summary>
        /// The die is a string here, not an int.
        /// </summary>
        public static string Backgammon_WithDie(string die)
        {
            return UiText.Format(
                "Backgammon.WithDie",
                ("die", die));
        }

        /// <summary>
        /// Passes a dice string under "Backgammon.Rolled".
        /// </summary>
        public static string Backgammon_Rolled(string dice)
        {
            return UiText.Format(
                "Backgammon.Rolled",
                ("dice", dice));
        }

        /// <summary>
        /// Sends the point unchanged.
        /// </summary>
        public static string Backgammon_FromPoint(int point)
        {
            return UiText.Format(
                "Backgammon.FromPoint",
                ("point", point));
        }

        /// <summary>
        /// Forwards the points int.
        /// </summary>
        public static string Backgammon_RoundWon(int points)
        {
            return UiText.Format(
                "Backgammon.RoundWon",
                ("points", points));
        }

        /// <summary>
        /// Same tuple as Backgammon_FromPoint, but a different key.
        /// </summary>
        public static string Backgammon_From(int point)
        {
            return UiText.Format(
                "Backgammon.From",
                ("point", point));
        }

        /// <summary>
        /// Same tuple as Backgammon_ToPoint, but a different key.
        /// </summary>
        public static string Backgammon_To(int point)
        {
            return UiText.Format(
                "Backgammon.To",
                ("point", point));
        }

        /// <summary>
        /// Sends the point as a destination. Backgammon_DestinationOff below is the fixed phrase
        /// with no point.
        /// </summary>
        public static string Backgammon_Destination(int point)
        {
            return UiText.Format(
                "Backgammon.Destination",
                ("point", point));
        }

        /// <summary>
        /// A fixed phrase read on every access.
        /// </summary>
        public static string Backgammon_DestinationOff => UiText.Get("Backgammon.DestinationOff");

        /// <summary>
        /// Sends the point under "Backgammon.Via".
        /// </summary>
        public static string Backgammon_Via(int point)
        {
            return UiText.Format(
                "Backgammon.Via",
                ("point", point));
        }

        /// <summary>
        /// Passes the dice string under "Backgammon.EnterBar".
        /// </summary>
        public static string Backgammon_EnterBar(string dice)
        {
            return UiText.Format(
                "Backgammon.EnterBar",
                ("dice", dice));
        }

        /// <summary>
        /// The singular and plural forms use two keys with the same dice argument. The caller
        /// chooses between them.
        /// </summary>
        public static string Backgammon_UnplayedMove(string dice)
        {
            return UiText.Format(
                "Backgammon.UnplayedMove",
                ("dice", dice));
        }

        /// <summary>
        /// The plural counterpart of Backgammon_UnplayedMove.
        /// </summary>
        public static string Backgammon_UnplayedMoves(string dice)
        {
            return UiText.Format(
                "Backgammon.UnplayedMoves",
                ("dice", dice));
        }

        /// <summary>
        /// Wraps the name under the Backgammon key, separate from Splendor_SelfName.
        /// </summary>
        public static string Backgammon_SelfName(string name)
        {
            return UiText.Format(
                "Backgammon.SelfName",
                ("name", name));
        }

        /// <summary>
        /// The remaining Backgammon members are fixed phrases, each read through UiText.Get on
        /// every access.
        /// </summary>
        public static string Backgammon_Unavailable => UiText.Get("Backgammon.Unavailable");
        public static string Backgammon_Waiting => UiText.Get("Backgammon.Waiting");
        public static string Backgammon_Cancelled => UiText.Get("Backgammon.Cancelled");
        public static string Backgammon_Gammon => UiText.Get("Backgammon.Gammon");
        public static string Backgammon_Backgammon => UiText.Get("Backgammon.Backgammon");
        public static string Backgammon_Opening => UiText.Get("Backgammon.Opening");
        public static string Backgammon_Roll => UiText.Get("Backgammon.Roll");
        public static string Backgammon_UnavailableAccount => UiText.Get("Backgammon.UnavailableAccount");
        public static string Backgammon_DisconnectedState => UiText.Get("Backgammon.DisconnectedState");
        public static string Backgammon_NotRolled => UiText.Get("Backgammon.NotRolled");
        public static string Backgammon_RollDone => UiText.Get("Backgammon.RollDone");
        public static string Backgammon_Practice => UiText.Get("Backgammon.Practice");
        public static string Backgammon_Changed => UiText.Get("Backgammon.Changed");
        public static string Backgammon_Confirming => UiText.Get("Backgammon.Confirming");
        public static string Backgammon_Connected => UiText.Get("Backgammon.Connected");
        public static string Backgammon_Disconnected => UiText.Get("Backgammon.Disconnected");
        public static string Backgammon_Bot => UiText.Get("Backgammon.Bot");
        /// <summary>
        /// The colour words each have their own key and take no arguments.
        /// </summary>
        public static string Backgammon_White => UiText.Get("Backgammon.White");
        public static string Backgammon_Black => UiText.Get("Backgammon.Black");
        public static string Backgammon_BoardUnavailable => UiText.Get("Backgammon.BoardUnavailable");
        public static string Backgammon_NoBar => UiText.Get("Backgammon.NoBar");
        public static string Backgammon_EmptyBar => UiText.Get("Backgammon.EmptyBar");
        public static string Backgammon_Empty => UiText.Get("Backgammon.Empty");
        public static string Backgammon_AvailableSuffix => UiText.Get("Backgammon.AvailableSuffix");
        public static string Backgammon_SelectedSuffix => UiText.Get("Backgammon.SelectedSuffix");
        public static string Backgammon_Ended => UiText.Get("Backgammon.Ended");
        public static string Backgammon_AwaitStart => UiText.Get("Backgammon.AwaitStart");
        public static string Backgammon_Spectating => UiText.Get("Backgammon.Spectating");
        public static string Backgammon_WaitTurn => UiText.Get("Backgammon.WaitTurn");
        public static string Backgammon_RollPrompt => UiText.Get("Backgammon.RollPrompt");
        public static string Backgammon_DestinationPrompt => UiText.Get("Backgammon.DestinationPrompt");
        public static string Backgammon_Completing => UiText.Get("Backgammon.Completing");
        public static string Backgammon_BarFirst => UiText.Get("Backgammon.BarFirst");
        public static string Backgammon_ChoosePrompt => UiText.Get("Backgammon.ChoosePrompt");
        /// <summary>
        /// The last member follows the same pattern and reads "Backgammon.Continuing".
        /// </summary>
        public static string Backgammon_Continuing => UiText.Get("Backgammon.Continuing");
    }
}
