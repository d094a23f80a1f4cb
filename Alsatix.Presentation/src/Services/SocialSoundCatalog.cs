namespace Alsatix.Presentation.Services;

/// <summary>The client-owned catalog of every direct social sound; UI may announce or tint, never choose delivery.</summary>
public static class SocialSoundCatalog
{
    /// <summary>Returns the catalog entry for a sound, or <see langword="null"/> for a game sound.</summary>
    public static SocialSoundInfo? Find(GameSound sound)
        => All.FirstOrDefault(item => item.Sound == sound);

    /// <summary>Definitive social leases: reactions, every create-consequence, seats, connection, call, and gifts.</summary>
    public static IReadOnlyList<SocialSoundInfo> All { get; } = Array.AsReadOnly<SocialSoundInfo>(
    [
        new(GameSound.SocialApplause, () => Alsatix.Localization.L.SoundCue_SocialApplause, 1, 5150),
        new(GameSound.SocialCheer, () => Alsatix.Localization.L.SoundCue_SocialCheer, 1, 4200),
        new(GameSound.SocialGift, () => Alsatix.Localization.L.SoundCue_SocialGift, 1, 1350),
        new(GameSound.SocialGiftSpecial, () => Alsatix.Localization.L.SoundCue_SocialGiftSpecial, 1, 2550),
        new(GameSound.SocialInvite, () => Alsatix.Localization.L.SoundCue_SocialInvite, 0, 3100),
        new(GameSound.SocialSeat, () => Alsatix.Localization.L.SoundCue_SocialSeat, 0, 3400),
        new(GameSound.SocialRoom, () => Alsatix.Localization.L.SoundCue_SocialRoom, 1, 6400),
        new(GameSound.SocialFriend, () => Alsatix.Localization.L.SoundCue_SocialFriend, 0, 3100),
        new(GameSound.SocialFriendRequest, () => Alsatix.Localization.L.SoundCue_SocialFriendRequest, 0, 1710),
        new(GameSound.SocialCouncilInvite, () => Alsatix.Localization.L.SoundCue_SocialCouncilInvite, 0, 3100),
        new(GameSound.SocialTableInvite, () => Alsatix.Localization.L.SoundCue_SocialTableInvite, 0, 2600),
        new(GameSound.SocialRequestSent, () => Alsatix.Localization.L.SoundCue_SocialRequestSent, 0, 1100),
        new(GameSound.SocialAccepted, () => Alsatix.Localization.L.SoundCue_SocialAccepted, 0, 2100),
        new(GameSound.SocialDeclined, () => Alsatix.Localization.L.SoundCue_SocialDeclined, 0, 1430),
        new(GameSound.SocialExpired, () => Alsatix.Localization.L.SoundCue_SocialExpired, 0, 2600),
        new(GameSound.SocialMemberJoin, () => Alsatix.Localization.L.SoundCue_SocialMemberJoin, 0, 2100),
        new(GameSound.SocialMemberLeave, () => Alsatix.Localization.L.SoundCue_SocialMemberLeave, 0, 1600),
        new(GameSound.SocialSeated, () => Alsatix.Localization.L.SoundCue_SocialSeated, 0, 1300),
        new(GameSound.SocialSeatLeft, () => Alsatix.Localization.L.SoundCue_SocialSeatLeft, 0, 1600),
        new(GameSound.SocialMicOn, () => Alsatix.Localization.L.SoundCue_SocialMicOn, 4, 1100),
        new(GameSound.SocialMicOff, () => Alsatix.Localization.L.SoundCue_SocialMicOff, 4, 1600),
        new(GameSound.SocialMicError, () => Alsatix.Localization.L.SoundCue_SocialMicError, 4, 1820),
        new(GameSound.SocialDisconnected, () => Alsatix.Localization.L.SoundCue_SocialDisconnected, 2, 2100),
        new(GameSound.SocialReconnecting, () => Alsatix.Localization.L.SoundCue_SocialReconnecting, 2, 2100),
        new(GameSound.SocialReconnected, () => Alsatix.Localization.L.SoundCue_SocialReconnected, 2, 2600),
        new(GameSound.SocialCallRing, () => Alsatix.Localization.L.SoundCue_SocialCallRing, 3, 5600),
        new(GameSound.SocialCallConnected, () => Alsatix.Localization.L.SoundCue_SocialCallConnected, 3, 1580),
        new(GameSound.SocialCallEnded, () => Alsatix.Localization.L.SoundCue_SocialCallEnded, 3, 1650),
        new(GameSound.SocialGiftSent, () => Alsatix.Localization.L.SoundCue_SocialGiftSent, 1, 2100),
        new(GameSound.SocialGiftHeart, () => Alsatix.Localization.L.SoundCue_SocialGiftHeart, 1, 3100),
        new(GameSound.SocialGiftCastle, () => Alsatix.Localization.L.SoundCue_SocialGiftCastle, 1, 4100),
        new(GameSound.SocialLaugh, () => Alsatix.Localization.L.SoundCue_SocialLaugh, 1, 1630),
        new(GameSound.SocialHello, () => Alsatix.Localization.L.SoundCue_SocialHello, 1, 3100),
        new(GameSound.SocialThanks, () => Alsatix.Localization.L.SoundCue_SocialThanks, 1, 2100),
        new(GameSound.SocialSmile, () => Alsatix.Localization.L.SoundCue_SocialSmile, 1, 1650),
        new(GameSound.SocialHeart, () => Alsatix.Localization.L.SoundCue_SocialHeart, 1, 1100),
        new(GameSound.SocialWow, () => Alsatix.Localization.L.SoundCue_SocialWow, 1, 650),
        new(GameSound.SocialTableReady, () => Alsatix.Localization.L.SoundCue_SocialTableReady, 0, 3100),
        new(GameSound.SocialTableStarted, () => Alsatix.Localization.L.SoundCue_SocialTableStarted, 0, 2600),
        new(GameSound.SocialActivityStarted, () => Alsatix.Localization.L.SoundCue_SocialActivityStarted, 0, 3100),
        new(GameSound.SocialTimerEnded, () => Alsatix.Localization.L.SoundCue_SocialTimerEnded, 0, 2600),
    ]);
}
