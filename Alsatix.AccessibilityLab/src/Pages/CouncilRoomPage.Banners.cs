/*
 * Plays the council room's entry and gift banner animations, sends a crocodile tooth press, and
 * opens a member's profile. Each banner method takes an epoch and compares it with _entryEpoch or
 * _giftEpoch after each wait, so a run stops once that field no longer matches the value it was
 * started with. A run starts the banner's rise, adds art motion, a light sweep and sparkle bursts
 * unless CelebrationMotion.Reduced is set, then holds the banner and exits it. Exceptions in the
 * banner methods are recorded with AppFaultLog instead of being thrown. PressCrocodileToothAsync
 * announces the game state to the screen reader instead of sending an edit when a press is not
 * allowed.
 */
using Microsoft.Maui;
using Microsoft.Maui.Accessibility;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Alsatix.AccessibilityLab.Controls;
using Alsatix.AccessibilityLab.Services;
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.Presentation.Services;
using Alsatix.Presentation.ViewModels;

namespace Alsatix.AccessibilityLab.Pages;

public sealed partial class CouncilRoomPage
{
    /// <summary>
    /// With reduced motion the banner still enters and exits with zero offsets, but the art motion,
    /// light sweep and sparkles are skipped.
    /// </summary>
    async Task PlayEntryBannerAsync(
        int epoch,
        CosmeticStyle? style,
        Color[] palette,
        int seed,
        GameSound? sound = null
    )
    {
        try
        {
            Border? banner = _entryBanner;
            if (banner is null)
                return;
            // The callback reports whether this run is still current and the art is shown;
            // SocialSoundSession is what reads it.
            if (sound is { } presentationSound)
                SocialSoundSession.Play(
                    presentationSound,
                    () => epoch == _entryEpoch && _entryArt.IsVisible
                );
            bool reduced = CelebrationMotion.Reduced;
            bool ceremony = style?.Category == ada.ctq.hV();
            // Stops every animation still running on the art and light, including an earlier run's
            // endless ceremony bob, before new ones are committed.
            _entryArt.CancelAnimations();
            _entryLight?.CancelAnimations();
            // The rise is started but not awaited here, so the art, sweep and sparkles run
            // alongside it; it is awaited before the hold.
            Task rise = CelebrationMotion.Enter(banner, reduced ? 0 : 70, 0, 460);
            if (!reduced)
            {
                var id = style?.Id;
                bool hideArt = id == ada.ctq.tp() || id == ada.ctq.tP();
                // Starting offset and slide time are chosen together: the two ids that set hideArt
                // start at 240 and slide in over 560 ms, a ceremony style starts at 160 over 900
                // ms, and any other starts at 60 over 620 ms.
                _entryArt.TranslationX = hideArt ? 240 : ceremony ? 160 : 60;
                _entryArt.Scale = .86;
                new Animation(
                    x => _entryArt.TranslationX = x,
                    _entryArt.TranslationX,
                    0,
                    Easing.CubicOut
                ).Commit(
                    _entryArt,
                    ada.ctq.UX(),
                    16,
                    (uint)(hideArt ? 560 : ceremony ? 900 : 620)
                );
                new Animation(x => _entryArt.Scale = x, .86, 1, Easing.CubicOut).Commit(
                    _entryArt,
                    ada.ctq.Ux(),
                    16,
                    620
                );
                // Ceremony art bobs vertically in a 3000 ms loop whose repeat callback always
                // returns true, so it keeps going until cancelled.
                if (ceremony)
                    new Animation(
                        x => _entryArt.TranslationY = ada.ctq.tG(x, 5),
                        0,
                        1
                    ).Commit(
                        _entryArt,
                        ada.ctq.UY(),
                        16,
                        3000,
                        repeat: () => true
                    );
                if (_entryLight is not null && _entrySweep is not null)
                {
                    // The sweep begins 320 ms into the entry, and the epoch is checked again
                    // because a newer run may have started during the wait.
                    await Task.Delay(320);
                    if (epoch != _entryEpoch)
                        return;
                    // A floor of 200 keeps the sweep travelling when _entrySweep has not been
                    // measured yet or is narrower.
                    double width = Math.Max(200, _entrySweep.Width);
                    _entryLight.Opacity = 1;
                    // A zero-length move parks the light at -90 before it sweeps across to the
                    // measured width in 820 ms.
                    await _entryLight.TranslateToAsync(-90, 0, 0);
                    _ = await _entryLight.TranslateToAsync(width, 0, 820, Easing.CubicInOut);
                    _entryLight.Opacity = 0;
                    if (epoch != _entryEpoch)
                        return;
                }
                SparkleLayer sparkles = Sparkles();
                // Sparkles burst from the art's centre when the art is visible, otherwise from the
                // text, in _root's coordinates; a run without a style passes 16 instead of 26.
                VisualElement sourceElement = _entryArt.IsVisible ? _entryArt : _entryText;
                PointF at = CelebrationMotion.Centre(sourceElement, _root);
                sparkles.Burst(
                    at,
                    palette,
                    style is null ? 16 : 26,
                    seed,
                    190,
                    160,
                    1.15
                );
            }
            // The banner stays up 2600 ms after its rise finishes.
            await rise;
            await Task.Delay(2600);
            if (epoch != _entryEpoch)
                return;
            // Ceremony art slides out left as the banner exits: -280 over 380 ms for the two hide
            // ids, otherwise -180 over 520 ms. It is not awaited.
            if ((!reduced) && ceremony)
            {
                var id = style!.Id;
                bool hide = id == ada.ctq.tp() || id == ada.ctq.tP();
                new Animation(
                    x => _entryArt.TranslationX = x,
                    0,
                    hide ? -280 : -180,
                    Easing.CubicIn
                ).Commit(
                    _entryArt,
                    ada.ctq.Uy(),
                    16,
                    (uint)(hide ? 380 : 520)
                );
            }
            await CelebrationMotion.Exit(
                banner,
                reduced ? 0 : -40,
                0,
                320
            );
            // Translations are reset after the exit so the next run sets its own starting offsets
            // from zero.
            _entryArt.TranslationX = _entryArt.TranslationY = 0;
        }
        catch (Exception error)
        {
            AppFaultLog.Record(ada.ctq.UZ(), error);
        }
    }

    async Task PlayGiftBannerAsync(
        int epoch,
        int tier,
        long seed
    )
    {
        try
        {
            Border? banner = _giftBanner;
            if (banner is null)
                return;
            bool reduced = CelebrationMotion.Reduced;
            // Start values are set before the rise. With reduced motion they are already the final
            // scale 1 and rotation 0, so no animation is needed.
            _giftArt.Scale = reduced ? 1 : .55;
            _giftArt.Rotation = reduced ? 0 : -12;
            _giftGlow.Opacity = 0;
            _giftGlow.Scale = .7;
            Task rise = CelebrationMotion.Enter(banner, 0, 26, 420);
            if (!reduced)
            {
                new Animation(x => _giftArt.Scale = x, .55, 1, Easing.SpringOut).Commit(
                    _giftArt,
                    ada.ctq.Uz(),
                    16,
                    760
                );
                new Animation(x => _giftArt.Rotation = x, -12, 0, Easing.CubicOut).Commit(
                    _giftArt,
                    ada.ctq.uA(),
                    16,
                    700
                );
                // In this 1100 ms composite, glow opacity fades in over the first 45% (about 495
                // ms), then glow scale goes from 0 to 1 over the remaining 605 ms.
                new Animation
                {
                    { 0, .45, new Animation(x => _giftGlow.Opacity = x, 0, 1, Easing.CubicOut) },
                    { .45, 1, new Animation(x => _giftGlow.Scale = x, 0, 1, Easing.CubicInOut) },
                }.Commit(_giftGlow, ada.ctq.ua(), 16, 1100);
                await Task.Delay(260);
                if (epoch != _giftEpoch)
                    return;
                Color[] colors =
                {
                    Color.FromArgb(ada.ctq.eO()),
                    Color.FromArgb(ada.ctq.eZ()),
                    Color.FromArgb(ada.ctq.Gr()),
                    Color.FromArgb(ada.ctq.uB()),
                };
                PointF at = CelebrationMotion.Centre(
                    _giftArt,
                    _root
                );
                // Tier picks the burst: tier 0 passes 14, tier 1 passes 28 and any other tier
                // passes 42; tier 2 also widens 230 to 300. The long seed is cast to int.
                Sparkles().Burst(
                    at,
                    colors,
                    tier == 0 ? 14 : tier == 1 ? 28 : 42,
                    (int)seed,
                    tier == 2 ? 300 : 230,
                    240,
                    1.15
                );
                // Tier 2 adds a second burst 420 ms later from the same point, using seed + 7 so
                // it differs from the first.
                if (tier == 2)
                {
                    await Task.Delay(420);
                    if (epoch != _giftEpoch)
                        return;
                    Sparkles().Burst(
                        at,
                        colors,
                        30,
                        (int)seed + 7,
                        360,
                        200,
                        1.35
                    );
                }
            }
            else
                _giftGlow.Opacity = .45;
            await rise;
            // Tier 2 banners stay up 3200 ms instead of 2600 ms.
            await Task.Delay(tier == 2 ? 3200 : 2600);
            if (epoch != _giftEpoch)
                return;
            await CelebrationMotion.Exit(banner, 0, 18, 280);
        }
        catch (Exception error)
        {
            AppFaultLog.Record(ada.ctq.ub(), error);
        }
    }

    async Task PressCrocodileToothAsync(int tooth)
    {
        CouncilCrocodile? game = _model.Snapshot?.Activities?.Crocodile;
        if (game is null)
            return;
        // Because && binds tighter than ||, the deadline term blocks the press only when EndsAt is
        // set and has passed by the estimated server time.
        if (
            !_model.CanAct
            || game.Phase != ada.ctq.DS()
            || game.Current != _model.Snapshot!.ViewerId
            || game.EndsAt
                is { } deadline
                && deadline <= EstimatedServerNow(_model.Snapshot.Activities)
            || game.Pressed.Contains(tooth)
        )
        {
            // The rejected press is spoken as the tooth's text, a separator, and the game's status
            // for the viewer.
            SemanticScreenReader.Default.Announce($"{CouncilCrocodileText.Tooth(game, tooth)}{ada.ctq.IJ()}{CouncilCrocodileText.Status(game, _model.Snapshot!.ViewerId, false)}");
            return;
        }
        // The edit carries the game id, the chosen tooth and the game's current Step.
        await ApplyActivityEditAsync(
            new CouncilActivityEdit(
                ada.ctq.dP(),
                ada.ctq.MQ(),
                game.Id,
                Choice:
                tooth,
                Step:
                game.Step
            ),
            null
        );
    }

    async Task OpenMemberAsync(
        CouncilMember member,
        CouncilSnapshot s
    )
    {
        // Pressing another player's row opens their public page. The voice flag is set before the
        // push and stays set even if the push throws.
        if (member.PlayerId != s.ViewerId)
        {
            _keepVoiceOnNavigation = true;
            try
            {
                await Navigation.PushAsync(new PublicPlayerPage(member.PlayerId, member.Name));
            }
            catch (Exception error)
            {
                AppFaultLog.Record(ada.ctq.uC(), error);
            }
            return;
        }
        PlayerProfileView? profile = await _model.ReadProfileAsync(
            member.PlayerId
        );
        // The page may have been hidden while the profile loaded, so nothing is shown then.
        if (profile is null || !_visible)
            return;
        Microsoft.Maui.Controls.VerticalStackLayout content = new()
        {
            Spacing = 12,
        };
        PlayerProfileHeader header = new(true);
        header.Update(profile);
        content.Add(header);
        // While stats are still loading, a muted notice is shown above whatever stat rows have
        // already arrived.
        if (!profile.StatsComplete)
            content.Add(
                GameStyle.Label(
                    L.LoungeAction_HistoryLoading,
                    15,
                    GameStyle.Muted,
                    false
                )
            );
        // Rows for which ada.ctq.nP returns true, given played, wins, losses and withdrawals, are
        // left out of the list.
        foreach (
            PlayerGameStats row in profile.Stats.Where(row =>
                !ada.ctq.nP(row.Played, row.Wins, row.Losses, row.Withdrawals)
            )
        )
            content.Add(
                GameStyle.Label(
                    L.LoungeAction_GameStats(
                        GrowthVisual.GameName(row.GameCode),
                        row.Played,
                        row.Wins,
                        row.Losses,
                        row.Withdrawals
                    ),
                    17
                )
            );
        Sheet(L.LoungeAction_Profile, content);
    }
}
