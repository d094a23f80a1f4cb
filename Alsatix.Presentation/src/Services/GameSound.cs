namespace Alsatix.Presentation.Services;

/// <summary>Sounds played by a game, identified independently from the player's external sound scheme.</summary>
public enum GameSound
{
    /// <summary>Roll of the dice.</summary>
    Dice,
    /// <summary>Checker movement one step.</summary>
    Step,
    /// <summary>Capture of a checker.</summary>
    Capture,
    /// <summary>Change of turn.</summary>
    Turn,
    /// <summary>Start of the player's turn.</summary>
    OwnTurn,
    /// <summary>Long move into the home board.</summary>
    Home,
    /// <summary>Victory.</summary>
    Win,
    /// <summary>Loss.</summary>
    Lose,
    /// <summary>Double roll that allows a new roll.</summary>
    ExtraRoll,
    /// <summary>Third triple six.</summary>
    ThirdSix,
    /// <summary>A domino tile is placed.</summary>
    DominoPlay,
    /// <summary>A draw.</summary>
    DominoDraw,
    /// <summary>The dominoes are dealt.</summary>
    DominoDeal,
    /// <summary>The player passes.</summary>
    DominoPass,
    /// <summary>The other player wins the tile round.</summary>
    DominoLose,
    /// <summary>Round draw.</summary>
    DominoTie,
    /// <summary>A tile leaves the hand.</summary>
    DominoSelect,
    /// <summary>One tile remains.</summary>
    DominoLastTile,
    /// <summary>Chess move.</summary>
    ChessMove,
    /// <summary>Chess capture.</summary>
    ChessCapture,
    /// <summary>Castling.</summary>
    ChessCastle,
    /// <summary>Check.</summary>
    ChessCheck,
    /// <summary>Promotion.</summary>
    ChessPromote,
    /// <summary>Chess win.</summary>
    ChessWin,
    /// <summary>Defeat or loss by agreement.</summary>
    ChessDrawLose,
    /// <summary>Draw offer.</summary>
    ChessDrawOffer,
    /// <summary>Jackaroo shuffle.</summary>
    JackarooShuffle,
    /// <summary>Jackaroo deal.</summary>
    JackarooDeal,
    /// <summary>Jackaroo card selection.</summary>
    JackarooCard,
    /// <summary>Jackaroo discard.</summary>
    JackarooDiscard,
    /// <summary>Jackaroo step.</summary>
    JackarooStep,
    /// <summary>Jackaroo pawn swap.</summary>
    JackarooSwap,
    /// <summary>Marble entry or line bonus.</summary>
    JackarooBonus,
    /// <summary>Snakes and Ladders bonus.</summary>
    SnakesLadder,
    /// <summary>Snakes and Ladders penalty.</summary>
    SnakesSlide,
    /// <summary>Backgammon step.</summary>
    BackgammonStep,
    /// <summary>Backgammon hit.</summary>
    BackgammonHit,
    /// <summary>Treasure opening.</summary>
    RewardChest,
    /// <summary>Treasure claim.</summary>
    RewardClaim,
    /// <summary>Level up.</summary>
    RewardLevel,
    /// <summary>Magic dice.</summary>
    MagicDice,
    /// <summary>New chat message.</summary>
    ChatMessage,
    /// <summary>Applause.</summary>
    SocialApplause,
    /// <summary>Cheer.</summary>
    SocialCheer,
    /// <summary>Gift.</summary>
    SocialGift,
    /// <summary>Special gift.</summary>
    SocialGiftSpecial,
    /// <summary>Invitation to a council.</summary>
    SocialInvite,
    /// <summary>Invitation to a team.</summary>
    SocialSeat,
    /// <summary>Invitation to a table.</summary>
    SocialRoom,
    /// <summary>New request or friend.</summary>
    SocialFriend,
    /// <summary>Friend request.</summary>
    SocialFriendRequest,
    /// <summary>Council invitation.</summary>
    SocialCouncilInvite,
    /// <summary>Table invitation.</summary>
    SocialTableInvite,
    /// <summary>Request sent.</summary>
    SocialRequestSent,
    /// <summary>Acceptance.</summary>
    SocialAccepted,
    /// <summary>Decline.</summary>
    SocialDeclined,
    /// <summary>Expired request.</summary>
    SocialExpired,
    /// <summary>Member arrival.</summary>
    SocialMemberJoin,
    /// <summary>Member departure.</summary>
    SocialMemberLeave,
    /// <summary>Seat taken.</summary>
    SocialSeated,
    /// <summary>Seat vacated.</summary>
    SocialSeatLeft,
    /// <summary>Microphone on.</summary>
    SocialMicOn,
    /// <summary>Microphone off.</summary>
    SocialMicOff,
    /// <summary>Microphone error.</summary>
    SocialMicError,
    /// <summary>Disconnected.</summary>
    SocialDisconnected,
    /// <summary>Reconnecting.</summary>
    SocialReconnecting,
    /// <summary>Reconnected.</summary>
    SocialReconnected,
    /// <summary>Call ringing.</summary>
    SocialCallRing,
    /// <summary>Call connected.</summary>
    SocialCallConnected,
    /// <summary>Call ended.</summary>
    SocialCallEnded,
    /// <summary>Gift sent.</summary>
    SocialGiftSent,
    /// <summary>Gift of hearts.</summary>
    SocialGiftHeart,
    /// <summary>Castle gift.</summary>
    SocialGiftCastle,
    /// <summary>Laugh.</summary>
    SocialLaugh,
    /// <summary>Hello.</summary>
    SocialHello,
    /// <summary>Thanks.</summary>
    SocialThanks,
    /// <summary>Table ready.</summary>
    SocialTableReady,
    /// <summary>Table started.</summary>
    SocialTableStarted,
    /// <summary>Activity started.</summary>
    SocialActivityStarted,
    /// <summary>Timer ended.</summary>
    SocialTimerEnded,
    /// <summary>Move.</summary>
    CueMove,
    /// <summary>Score.</summary>
    CueScore,
    /// <summary>Penalty.</summary>
    CuePenalty,
    /// <summary>End of round.</summary>
    CueRound,
    /// <summary>Finished game.</summary>
    CueFinish,
    /// <summary>Placed in reserve.</summary>
    CueReserve,
    /// <summary>Banking.</summary>
    CueBank,
    /// <summary>Hot dice.</summary>
    CueHotDice,
    /// <summary>Recording starts.</summary>
    CueRecordStart,
    /// <summary>Recording stops.</summary>
    CueRecordStop,
    /// <summary>Action sent.</summary>
    CueSent,
    /// <summary>Action sent, awaiting confirmation.</summary>
    CueUnconfirmed,
    /// <summary>Purchase.</summary>
    CuePurchase,
    /// <summary>Safe square.</summary>
    CueSafe,
    /// <summary>Home lane.</summary>
    CueHomeLane,
    /// <summary>Removal from the board.</summary>
    CueBearOff,
    /// <summary>Return to the course from the starting point.</summary>
    CueReenter,
    /// <summary>Obstacle to the selected movement.</summary>
    CueBlocked,
    /// <summary>Card draw.</summary>
    CueDraw,
    /// <summary>1 square grid jump.</summary>
    SnakesHop1,
    /// <summary>2 square grid hop.</summary>
    SnakesHop2,
    /// <summary>3 square grid hop.</summary>
    SnakesHop3,
    /// <summary>4 square grid hop.</summary>
    SnakesHop4,
    /// <summary>5 square grid hop.</summary>
    SnakesHop5,
    /// <summary>Ascent up to 5 square.</summary>
    SnakesRung1,
    /// <summary>6 to 10 square ascent.</summary>
    SnakesRung2,
    /// <summary>Ascent of 11 squares or more.</summary>
    SnakesRung3,
    /// <summary>Sliding.</summary>
    SnakesBite,
    /// <summary>Bounce-back.</summary>
    SnakesBounce,
    /// <summary>Single 1.</summary>
    FarkleSingleOne,
    /// <summary>Single 5.</summary>
    FarkleSingleFive,
    /// <summary>Three of a kind.</summary>
    FarkleThreeKind,
    /// <summary>Four of a kind.</summary>
    FarkleFourKind,
    /// <summary>Five of a kind.</summary>
    FarkleFiveKind,
    /// <summary>Six of a kind.</summary>
    FarkleSixKind,
    /// <summary>Small straight.</summary>
    FarkleStraightFive,
    /// <summary>Large straight.</summary>
    FarkleStraightSix,
    /// <summary>Three pairs.</summary>
    FarkleThreePairs,
    /// <summary>Four of a kind and a pair.</summary>
    FarkleFourPair,
    /// <summary>Two triples.</summary>
    FarkleTwoTriples,
    /// <summary>Hot dice.</summary>
    FarkleHotDice,
    /// <summary>Bust.</summary>
    FarkleBust,
    /// <summary>Player bank.</summary>
    FarkleBank1,
    /// <summary>Opponent bank.</summary>
    FarkleBank2,
    /// <summary>Mutual bank.</summary>
    FarkleBank3,
    /// <summary>Player error.</summary>
    NinetyNineLoseYou,
    /// <summary>Opponent error.</summary>
    NinetyNineLoseOther,
    /// <summary>Second loss.</summary>
    NinetyNineLoseTwo,
    /// <summary>Splendor first gem.</summary>
    SplendorGem1,
    /// <summary>Splendor second gem.</summary>
    SplendorGem2,
    /// <summary>Splendor third gem.</summary>
    SplendorGem3,
    /// <summary>Backgammon plus.</summary>
    BackgammonLock,
    /// <summary>Arrival as spectator.</summary>
    SocialSpectatorJoin,
    /// <summary>Departure as spectator.</summary>
    SocialSpectatorLeave,
    /// <summary>Automatic search.</summary>
    SocialSearchStart,
    /// <summary>Automatic team found.</summary>
    SocialMatchFound,
    /// <summary>Automatic search pulse.</summary>
    SocialSearchTick,
    /// <summary>99 reversal.</summary>
    NinetyNineReverse,
    /// <summary>Optional timer alert.</summary>
    CueClockWarning,
    /// <summary>Optional timer pulse.</summary>
    CueClockTick,
    /// <summary>Time or tolerance exceeded.</summary>
    CueClockTimeout,
    /// <summary>Official council message.</summary>
    SocialOfficialMessage,
    /// <summary>Smile.</summary>
    SocialSmile,
    /// <summary>Heart.</summary>
    SocialHeart,
    /// <summary>Wow.</summary>
    SocialWow,
    /// <summary>Rocket launch.</summary>
    RocketLaunch,
    /// <summary>Rose gift.</summary>
    GiftRose,
    /// <summary>Heart gift.</summary>
    GiftHeart,
    /// <summary>Crown gift.</summary>
    GiftCrown,
    /// <summary>Castle gift.</summary>
    GiftCastle,
    /// <summary>Starfruit gift.</summary>
    GiftStar,
    /// <summary>Coffee cup gift.</summary>
    GiftCoffee,
    /// <summary>Cake gift.</summary>
    GiftCake,
    /// <summary>Bouquet gift.</summary>
    GiftBouquet,
    /// <summary>Balloon gift.</summary>
    GiftBalloon,
    /// <summary>Peace gift.</summary>
    GiftPeace,
    /// <summary>Tambourine gift.</summary>
    GiftTambourine,
    /// <summary>Bravo gift.</summary>
    GiftNice,
    /// <summary>Candle gift.</summary>
    GiftLight,
    /// <summary>Torch gift.</summary>
    GiftFlame,
    /// <summary>Basket gift.</summary>
    GiftFruit,
    /// <summary>Lantern gift.</summary>
    GiftLantern,
    /// <summary>Orchid gift.</summary>
    GiftOrchid,
    /// <summary>Perfume flacon gift.</summary>
    GiftPerfume,
    /// <summary>Silver oud gift.</summary>
    GiftOud,
    /// <summary>Falcon pendant gift.</summary>
    GiftFalconPendant,
    /// <summary>Rocket horse gift.</summary>
    GiftRocketHorse,
    /// <summary>Rocket telescope gift.</summary>
    GiftRocketTelescope,
    /// <summary>Lion gift.</summary>
    GiftLion,
    /// <summary>Fire tracks gift.</summary>
    GiftFireworks,
    /// <summary>Golden galaxy gift.</summary>
    GiftGalaxy,
    /// <summary>Golden warrior gift.</summary>
    GiftWarrior,
    /// <summary>Sunset gift.</summary>
    GiftSunset,
    /// <summary>Eagle gift.</summary>
    GiftEagle,
    /// <summary>Yacht gift.</summary>
    GiftYacht,
    /// <summary>Palace gift.</summary>
    GiftPalace,
    /// <summary>Phoenix gift.</summary>
    GiftPhoenix,
    /// <summary>Tea gift.</summary>
    GiftTea,
    /// <summary>Speedboat gift.</summary>
    GiftSpeedboat,
    /// <summary>Train gift.</summary>
    GiftTrain,
    /// <summary>Stars entry.</summary>
    EntryStars,
    /// <summary>Garden entry.</summary>
    EntryGarden,
    /// <summary>Carriage entry.</summary>
    EntryCarriage,
    /// <summary>Airship entry.</summary>
    EntryAirship,
    /// <summary>Supercar entry.</summary>
    EntrySportscar,
    /// <summary>Disco ball entry.</summary>
    EntryClub,
    /// <summary>VIP high gloss entry.</summary>
    EntryClubhigh,
    /// <summary>Royal entry.</summary>
    EntryRoyal,
    /// <summary>Burst of tracks for a rocket.</summary>
    RocketBurst,
    /// <summary>25 km account with priority.</summary>
    MilleBornesDrive25A,
    /// <summary>25 km account without priority.</summary>
    MilleBornesDrive25B,
    /// <summary>50 km account with priority.</summary>
    MilleBornesDrive50A,
    /// <summary>50 km account without priority.</summary>
    MilleBornesDrive50B,
    /// <summary>75 km account with priority.</summary>
    MilleBornesDrive75A,
    /// <summary>75 km account without priority.</summary>
    MilleBornesDrive75B,
    /// <summary>100 km account with priority.</summary>
    MilleBornesDrive100A,
    /// <summary>100 km account without priority.</summary>
    MilleBornesDrive100B,
    /// <summary>200 km account with priority.</summary>
    MilleBornesDrive200A,
    /// <summary>200 km account without priority.</summary>
    MilleBornesDrive200B,
    /// <summary>25 km mileage.</summary>
    MilleBornesRoll1,
    /// <summary>50 km mileage.</summary>
    MilleBornesRoll2,
    /// <summary>Stop.</summary>
    MilleBornesStop,
    /// <summary>Speed limit 50.</summary>
    MilleBornesLimit,
    /// <summary>Limit removed.</summary>
    MilleBornesLimitEnd,
    /// <summary>Coasting.</summary>
    MilleBornesStall,
    /// <summary>Petrol.</summary>
    MilleBornesFuel,
    /// <summary>Flat tyre.</summary>
    MilleBornesFlat,
    /// <summary>Spare wheel.</summary>
    MilleBornesSpare,
    /// <summary>Accident card 1.</summary>
    MilleBornesCrash1,
    /// <summary>Accident card 2.</summary>
    MilleBornesCrash2,
    /// <summary>Repairs.</summary>
    MilleBornesRepair,
    /// <summary>Right of way.</summary>
    MilleBornesRightOfWay,
    /// <summary>Extra tank.</summary>
    MilleBornesExtraTank,
    /// <summary>Puncture proof tyres.</summary>
    MilleBornesPunctureProof,
    /// <summary>Driving ace.</summary>
    MilleBornesDrivingAce,
    /// <summary>Arrival at destination.</summary>
    MilleBornesFinish,
    /// <summary>Draw 1.</summary>
    MilleBornesDraw1,
    /// <summary>Draw 2.</summary>
    MilleBornesDraw2,
    /// <summary>Play 1.</summary>
    MilleBornesPlay1,
    /// <summary>Play 2.</summary>
    MilleBornesPlay2,
    /// <summary>Discard 1.</summary>
    MilleBornesDiscard1,
    /// <summary>Discard 2.</summary>
    MilleBornesDiscard2,
    /// <summary>Crocodile tooth.</summary>
    SalonCrocodileTooth,
    /// <summary>Bite.</summary>
    SalonCrocodileBite,
    /// <summary>Fuse.</summary>
    SalonBombFuse,
    /// <summary>Explosion.</summary>
    SalonBombExplosion,
    /// <summary>Fruit cuts.</summary>
    SalonFruitCut,
    /// <summary>XO selection 1.</summary>
    SalonXoMark1,
    /// <summary>XO selection 2.</summary>
    SalonXoMark2,
    /// <summary>Espionage.</summary>
    SalonSpyOut,
    /// <summary>Correct prediction.</summary>
    SalonGuessRight,
    /// <summary>Incorrect prediction.</summary>
    SalonGuessWrong,
    /// <summary>Lion entry.</summary>
    EntryLion,
    /// <summary>Dragon entry.</summary>
    EntryDragon,
    /// <summary>Jet entry.</summary>
    EntryJet,
    /// <summary>Tournament news.</summary>
    TournamentNews,
    /// <summary>New tournament round.</summary>
    TournamentTurn,
    /// <summary>Candidate tournament board.</summary>
    TournamentMatch,
    /// <summary>Qualification.</summary>
    TournamentAdvance,
    /// <summary>Tournament elimination.</summary>
    TournamentOut,
    /// <summary>Champion.</summary>
    TournamentChampion,
    /// <summary>Tournament registration.</summary>
    TournamentJoined,
    /// <summary>Tournament reminder.</summary>
    TournamentReminder,
    /// <summary>Final or crown match.</summary>
    TournamentFinal,
    /// <summary>Crocodile fed without a tooth.</summary>
    CrocodileFeed,
    /// <summary>Spy game: the vote opens.</summary>
    SalonSpyInvite,
    /// <summary>Spy game: the spy is revealed.</summary>
    SalonSpyRevealed,
    /// <summary>Operation refused.</summary>
    Rejected,
    /// <summary>Investigation: the cards are dealt.</summary>
    InvestigationDistribute,
    /// <summary>Investigation: first card drawn.</summary>
    InvestigationDraw1,
    /// <summary>Investigation: second card drawn.</summary>
    InvestigationDraw2,
    /// <summary>Investigation: third card drawn.</summary>
    InvestigationDraw3,
    /// <summary>Investigation: search tool.</summary>
    InvestigationSearch,
    /// <summary>Investigation: interrogation tool.</summary>
    InvestigationInterrogation,
    /// <summary>Investigation: surveillance tool.</summary>
    InvestigationSurveillance,
    /// <summary>Investigation: a tool is blocked.</summary>
    InvestigationShield,
    /// <summary>Investigation: obstruction tool.</summary>
    InvestigationObstruction,
    /// <summary>Investigation: bait.</summary>
    InvestigationBait,
    /// <summary>Investigation: tip-off tool.</summary>
    InvestigationTipOff,
    /// <summary>Investigation: confrontation.</summary>
    InvestigationConfront,
    /// <summary>Investigation: point gained.</summary>
    InvestigationPointGained,
    /// <summary>Investigation: first liar exposed.</summary>
    InvestigationFirstExposed,
    /// <summary>Investigation: confrontation refused.</summary>
    InvestigationRefused,
    /// <summary>Investigation: point lost.</summary>
    InvestigationPointLost,
    /// <summary>Investigation result: a part guessed right.</summary>
    CalibrationCorrect,
    /// <summary>Investigation result: a part guessed wrong.</summary>
    CalibrationMiss,
    /// <summary>Investigation: accusation sealed.</summary>
    InvestigationSeal,
    /// <summary>Investigation: guardian accusation.</summary>
    InvestigationAccusing,
    /// <summary>Investigation: final accusation.</summary>
    InvestigationAccuse,
    /// <summary>Investigation: blackout.</summary>
    InvestigationBlackout,
    /// <summary>Harbour vault: alarm.</summary>
    InvestigationVaultAlarm,
    /// <summary>Harbour vault: vent.</summary>
    InvestigationVaultVent,
    /// <summary>Harbour vault: code.</summary>
    InvestigationVaultCode,
    /// <summary>Harbour vault: wall.</summary>
    InvestigationVaultWall,
    /// <summary>Harbour vault: drill.</summary>
    InvestigationVaultDrill,
    /// <summary>Observatory study: testimony.</summary>
    InvestigationStudyTestimony,
    /// <summary>Observatory study: balcony.</summary>
    InvestigationStudyBalcony,
    /// <summary>Observatory study: key.</summary>
    InvestigationStudyKey,
    /// <summary>Observatory study: passage.</summary>
    InvestigationStudyPassage,
    /// <summary>Observatory study: string.</summary>
    InvestigationStudyString,
    /// <summary>Embassy dossiers: witness.</summary>
    InvestigationDossierWitness,
    /// <summary>Embassy dossiers: supplies.</summary>
    InvestigationDossierSupplies,
    /// <summary>Embassy dossiers: hand.</summary>
    InvestigationDossierHand,
    /// <summary>Embassy dossiers: mail.</summary>
    InvestigationDossierMail,
    /// <summary>Embassy dossiers: photo.</summary>
    InvestigationDossierPhoto,
    /// <summary>Embassy dossiers: scanner.</summary>
    InvestigationDossierScanner,
    /// <summary>Museum gallery: testimony.</summary>
    InvestigationGalleryTestimony,
    /// <summary>Museum gallery: sculpture.</summary>
    InvestigationGallerySculpture,
    /// <summary>Museum gallery: hatch.</summary>
    InvestigationGalleryHatch,
    /// <summary>Museum gallery: workshop.</summary>
    InvestigationGalleryWorkshop,
    /// <summary>Museum gallery: crate.</summary>
    InvestigationGalleryCrate,
    /// <summary>Cruise ship: thunder.</summary>
    InvestigationShipThunder,
    /// <summary>Cruise ship: supplies.</summary>
    InvestigationShipSupplies,
    /// <summary>Cruise ship: suitcase.</summary>
    InvestigationShipSuitcase,
    /// <summary>Cruise ship: porthole.</summary>
    InvestigationShipPorthole,
    /// <summary>Cruise ship: dinner.</summary>
    InvestigationShipDinner,
    /// <summary>Cruise ship: outage key.</summary>
    InvestigationShipOutageKey,
    /// <summary>Police cable: testimony.</summary>
    InvestigationWitnessTestimony,
    /// <summary>Police cable: elevator.</summary>
    InvestigationWitnessElevator,
    /// <summary>Police cable: staff.</summary>
    InvestigationWitnessStaff,
    /// <summary>Police cable: room.</summary>
    InvestigationWitnessRoom,
    /// <summary>Police cable: car.</summary>
    InvestigationWitnessCar,
    /// <summary>Police cable: rental.</summary>
    InvestigationWitnessRental,
    /// <summary>Oud nursery: supplies.</summary>
    InvestigationOudSupplies,
    /// <summary>Oud nursery: testimony.</summary>
    InvestigationOudTestimony,
    /// <summary>Oud nursery: window box.</summary>
    InvestigationOudWindowBox,
    /// <summary>Oud nursery: key case.</summary>
    InvestigationOudKeyCase,
    /// <summary>Oud nursery: window oud.</summary>
    InvestigationOudWindowOud,
    /// <summary>Oud nursery: key oud.</summary>
    InvestigationOudKeyOud,
    /// <summary>Cup final: whistle.</summary>
    InvestigationCupWhistle,
    /// <summary>Cup final: tunnel cart.</summary>
    InvestigationCupTunnelCart,
    /// <summary>Cup final: card bag.</summary>
    InvestigationCupCardBag,
    /// <summary>Cup final: tunnel replica.</summary>
    InvestigationCupTunnelReplica,
    /// <summary>Cup final: card replica.</summary>
    InvestigationCupCardReplica,
    /// <summary>Investigation: the truth is revealed.</summary>
    InvestigationReveal
}
