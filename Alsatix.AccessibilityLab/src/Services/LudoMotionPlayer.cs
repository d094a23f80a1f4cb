/*
 * Plays back a race-game turn as animation and sound. PlayAsync walks a LudoPlayback plan step by
 * step, swapping token snapshots into _from/_to and blending them with _fraction, while renderers
 * call Positions each frame to read the blended pawn placements. BeginThrow starts a speculative
 * die toss before any plan exists, and PlayAsync adopts that toss when the same player rolls with
 * the dice sound. The _generation counter ties sounds and cleanup to the newest playback, so a
 * later PlayAsync or Reset silences older sounds and stops an older run's finally from clearing
 * the newer state.
 */
namespace Alsatix.AccessibilityLab.Services;

using Controls;
using Presentation.Services;
using Presentation.ViewModels;
using RaceGames;
using Contracts;
using Microsoft.Maui.Graphics;
using RaceTokenView = Alsatix.Presentation.ViewModels.RaceTokenView;

/// <summary>
/// redraw repaints the board. redrawDice, when given, repaints only die frames for the throw
/// animations.
/// </summary>
public sealed class LudoMotionPlayer(GameSoundEffects sounds, Action redraw, Action? redrawDice = null)
{
    private readonly System.Action _dice = redrawDice ?? redraw;
    /// <summary>
    /// Snapshots that Positions blends between. When either is null no playback is shown and
    /// Positions returns null.
    /// </summary>
    private IReadOnlyList<RaceTokenView>? _from, _to;
    /// <summary>
    /// Keys of tokens currently in flight. Only these get the arc, scale and glow, and they sort
    /// last in Positions.
    /// </summary>
    private readonly HashSet<(int Player, int Number)> _moving = [];
    /// <summary>
    /// _fraction is the 0..1 blend from _from to _to, _arc is the lift height as a share of the
    /// board side, and _scale multiplies the diameter of moving tokens.
    /// </summary>
    private double _fraction, _scale = 1, _arc, _glow;
    private int _generation;
    private RaceGameKind _kind;
    /// <summary>
    /// While _jumpKey is set, that token follows RaceBoardDrawable.JumpPoint between squares
    /// _jumpFrom and _jumpTo instead of the linear blend.
    /// </summary>
    private (int Player, int Number)? _jumpKey;
    private int _jumpFrom, _jumpTo;
    private double _jumpProgress;
    public int? DieValue { get; private set; }
    public int DieThrower { get; private set; } = -1;
    public int? LastThrowSeed { get; private set; }
    public double? ThrowProgress { get; private set; }
    /// <summary>
    /// The last settled roll per player, shown as the starting face of that player's next
    /// BeginThrow, or 1 when the player has none.
    /// </summary>
    private readonly Dictionary<int, int> _lastRolls = [];
    public IReadOnlyDictionary<int, int> LastRolls => _lastRolls;
    public int Turns { get; set; }

    private int _throws;

    /// <summary>
    /// A toss started by BeginThrow that no plan has claimed yet. Seed keeps the LastThrowSeed from
    /// before the toss so EndPendingThrow can restore it.
    /// </summary>
    private (int Player, System.Diagnostics.Stopwatch Clock, int Generation, int? Seed)? _pending;
    private int _pendingGeneration;
    /// <summary>
    /// Pending progress rises as 0.5 × (1 − e^(−ms/300)). At 300 ms it is about 0.316, it never
    /// passes 0.5, and after 2,500 ms the toss is dropped.
    /// </summary>
    private const double PendingCeiling = 0.5;
    private const double PendingPace = 300;
    private const int PendingLimitMilliseconds = 2_500;
    /// <summary>
    /// Generation of a pending throw that PlayAsync adopted, which keeps that throw's dice sound
    /// alive after _pending is cleared.
    /// </summary>
    private int _resumedGeneration;

    private const int ClimbRungs = 6;
    private const int SlideMilliseconds = 1_500;
    private static readonly GameSound[] Hops =
    [
        GameSound.SnakesHop1, GameSound.SnakesHop2, GameSound.SnakesHop3,
        GameSound.SnakesHop4, GameSound.SnakesHop5,
    ];
    private static readonly GameSound[] Rungs =
        [GameSound.SnakesRung1, GameSound.SnakesRung2, GameSound.SnakesRung3];
    public static IReadOnlyList<GameSound> SnakesBank { get; } =
        [.. Hops, .. Rungs, GameSound.SnakesBite, GameSound.SnakesBounce];
    private int _hop, _rung;
    /// <summary>
    /// Round-robin through the bank, so five hops play SnakesHop1 to SnakesHop5 and the sixth
    /// starts over.
    /// </summary>
    private GameSound NextHop() => Hops[_hop++ % Hops.Length];
    private GameSound NextRung() => Rungs[_rung++ % Rungs.Length];
    private static bool Reduced => GameMotionPreferences.Reduced;

    /// <summary>
    /// Computes placements for both snapshots at this board side and pairs them by (player,
    /// number). A token missing from _to keeps its start placement. The OrderBy puts moving tokens
    /// last, so they draw over the others.
    /// </summary>
    public IReadOnlyList<RacePawnPlacement>? Positions(float side)
    {
        if (_from == null || _to == null)
        {
            return null;
        }
        var to = RaceBoardDrawable.PawnPositions(_kind, _to, side, Turns).ToDictionary(p => (p.Token.Player, p.Token.Number));
        // Reduced motion forces the blend to the target, so tokens snap instead of sliding.
        var fraction = Reduced ? 1 : _fraction;
        return [.. RaceBoardDrawable.PawnPositions(_kind, _from, side, Turns).Select(p =>
        {
            if (!to.TryGetValue((p.Token.Player, p.Token.Number), out var target))
            {
                return p;
            }

            if (_jumpKey is { } key && key.Player == p.Token.Player && key.Number == p.Token.Number && !Reduced)
            {
                var point = RaceBoardDrawable.JumpPoint(_jumpFrom, _jumpTo, side, _jumpProgress);
                // Only climbs bob. |sin(6πp)| makes six humps of 1.2% of the side, one per climb
                // rung.
                var rise = (_jumpTo > _jumpFrom) ? side * 0.012 * Math.Abs(Math.Sin(6 * Math.PI * _jumpProgress)) : 0;
                return p with { X = point.X, Y = (float)(point.Y - rise), Diameter = target.Diameter, Glow = 0 };
            }

            var moving = _moving.Contains((p.Token.Player, p.Token.Number));
            // Linear blend with a sine lift for moving tokens. With _arc 0.16 and side 400, a
            // token at fraction 0.5 rises 64 units, because Y is reduced.
            return p with
            {
                X = p.X + (float)((target.X - p.X) * fraction),
                Y = p.Y + (float)((target.Y - p.Y) * fraction - (moving && !Reduced ? _arc * side * Math.Sin(Math.PI * fraction) : 0)),
                Diameter = (float)((p.Diameter + ((target.Diameter - p.Diameter) * fraction)) * (moving && !Reduced ? _scale : 1)),
                Glow = moving && !Reduced ? (float)_glow : 0,
            };
        }).OrderBy(p => _moving.Contains((p.Token.Player, p.Token.Number)) ? 1 : 0)];
    }

    /// <summary>
    /// Ignored for a negative player or while another toss is animating or pending. The toss gets a
    /// fresh generation and seed, and AnimatePendingAsync runs without being awaited.
    /// </summary>
    public void BeginThrow(int player)
    {
        if (player < 0 || ThrowProgress != null || _pending is not null) // one toss at a time
        {
            return;
        }
        var generation = ++_pendingGeneration;
        _pending = (player, System.Diagnostics.Stopwatch.StartNew(), generation, LastThrowSeed);
        // The dice sound lasts while this toss is pending or after PlayAsync adopts it.
        sounds.Play(GameSound.Dice, () => (_pending is { } p && p.Generation == generation) || _resumedGeneration == generation);
        DieThrower = player;
        var seed = ++_throws;
        LastThrowSeed = seed;
        DieValue = _lastRolls.TryGetValue(player, out var last) ? last : 1;
        redraw();
        _ = AnimatePendingAsync(generation);
    }

    /// <summary>
    /// Needs at least one step, because Steps[0] seeds the snapshots. Each step may roll, walk a
    /// path, jump a snake or ladder, capture and arrive, and ends settled on step.After.
    /// </summary>
    public async Task PlayAsync(LudoPlayback plan, CancellationToken cancellation)
    {
        var generation = ++_generation;
        // Sounds from this run stop once a newer run or Reset bumps _generation, or once the token
        // is cancelled.
        void Play(GameSound sound) => sounds.Play(sound, () => generation == _generation && !cancellation.IsCancellationRequested);
        _kind = plan.Kind;
        _from = _to = plan.Steps[0].Before;
        var landed = false;
        try
        {
            foreach (var step in plan.Steps)
            {
                cancellation.ThrowIfCancellationRequested();
                var action = step.Action;
                _from = _to = step.Before;
                _fraction = 1;
                // Ludo token moves show the die value before moving, except on rocket steps.
                if (plan.Kind == RaceGameKind.Ludo && action.Token is not null && !step.IsRocket)
                {
                    DieValue = action.Die;
                    redraw();
                }
                if (step.Rolls)
                {
                    // The roll continues a matching pending toss from its current progress. From
                    // 0.3 the remaining toss takes (1 − 0.3) × 500 = 350 ms and maps progress
                    // 0.3→1.
                    var resumed = _pending is { } held && held.Player == action.Player && step.RollSound == GameSound.Dice
                        ? _pending
                        : null;
                    var start = resumed is not null ? ThrowProgress ?? 0 : 0;
                    if (resumed is { } seeded)
                    {
                        _resumedGeneration = seeded.Generation;
                        _pending = null;
                    }
                    else
                    {
                        EndPendingThrow();
                        Play(step.RollSound);
                    }
                    // An adopted toss keeps its seed so the die does not jump to a new throw.
                    // Otherwise a fresh seed is taken.
                    var seedValue = resumed is not null ? LastThrowSeed ?? ++_throws : ++_throws;
                    DieValue = action.Die;
                    DieThrower = action.Player;
                    LastThrowSeed = seedValue;
                    redraw();
                    await AnimateAsync(Math.Max(1, (int)((1 - start) * 500)), p => ThrowProgress = start + ((1 - start) * p), cancellation, _dice);
                    ThrowProgress = null;
                    _lastRolls[action.Player] = action.Die;
                    redraw();
                    // Landed fires once per playback, after the first roll settles.
                    if (!landed)
                    {
                        landed = true;
                        plan.Landed?.Invoke();
                    }
                    // RollMilliseconds includes the 500 ms toss, so only the rest is waited. Below
                    // 500 there is no wait.
                    await Task.Delay(Math.Max(0, step.RollMilliseconds - 500), cancellation);
                }
                if (step.Path.Count > 0)
                {
                    // A step with a path must carry a Token. TokenPlayer, when set, names the
                    // owner of the moved token in place of the acting player.
                    var owner = action.TokenPlayer ?? action.Player;
                    var key = (owner, action.Token!.Value);
                    _moving.Clear();
                    _moving.Add(key);
                    // Builds Path.Count + 1 snapshots. Each one after Before changes only the
                    // moving token's progress.
                    var states = new List<IReadOnlyList<RaceTokenView>> { step.Before };
                    foreach (var progress in step.Path)
                    {
                        states.Add([.. step.Before.Select(token => token with { Progress = (token.Player, token.Number) == key ? progress : token.Progress })]);
                    }
                    var lastSound = -1;
                    _arc = plan.Kind == RaceGameKind.Snakes ? 0.028 : 0;
                    if (step.IsRocket)
                    {
                        Play(GameSound.RocketLaunch);
                    }
                    await AnimateAsync(step.MovementMilliseconds, p =>
                    {
                        // With 4 path entries and p = 0.6, index is 2 and the fraction is 0.4,
                        // blending states[2] to states[3]. At p = 1 the index clamps to 3 and the
                        // fraction is 1.
                        var index = Math.Min(step.Path.Count - 1, (int)(p * step.Path.Count));
                        _from = states[index];
                        _to = states[index + 1];
                        if (Reduced)
                        {
                            _from = _to = states[^1];
                        }
                        _fraction = p >= 1 ? 1 : (p * step.Path.Count) - index;
                        // Scale ramps to 1.18 within the first seventh of the move, holds, and
                        // shrinks back over the last seventh. At p = 0.05 it is 1.063.
                        _scale = 1 + (0.18 * Math.Min(1, Math.Min(p * 7, (1 - p) * 7)));
                        // One step or hop sound per path segment, none for rockets.
                        if (!step.IsRocket && index != lastSound)
                        {
                            lastSound = index;
                            Play(plan.Kind == RaceGameKind.Snakes ? NextHop() : GameSound.Step);
                        }
                    }, cancellation);
                    _from = _to = states[^1];
                    _scale = 1;
                    _arc = 0;
                    // Landing is the square the die reached and To is where the snake or ladder
                    // ends. A higher To means a climb.
                    if (plan.Kind == RaceGameKind.Snakes && action.Landing != action.To)
                    {
                        var climb = action.To > action.Landing;
                        _to = step.After;
                        _fraction = 0;
                        if (!climb)
                        {
                            Play(GameSound.SnakesBite);
                        }
                        // Reduced motion snaps to After but keeps the pacing, with six rung sounds
                        // 110 ms apart or a 1.5 s pause for a slide.
                        if (Reduced)
                        {
                            _from = _to = step.After;
                            _fraction = 1;
                            redraw();
                            if (climb)
                            {
                                for (var rung = 0; rung < ClimbRungs; rung++)
                                {
                                    Play(NextRung());
                                    await Task.Delay(110, cancellation);
                                }
                            }
                            else
                            {
                                await Task.Delay(SlideMilliseconds, cancellation);
                            }
                        }
                        else
                        {
                            _jumpKey = key;
                            _jumpFrom = action.Landing;
                            _jumpTo = action.To;
                            var rungs = 0;
                            try
                            {
                                await AnimateAsync(climb ? 850 : SlideMilliseconds, progress =>
                                {
                                    // Climbs move linearly. Slides ease with smoothstep 3p² − 2p³,
                                    // so p = 0.25 gives 0.156 and p = 0.5 gives 0.5.
                                    _jumpProgress = climb ? progress : progress * progress * (3 - (2 * progress));
                                    // Rung sounds fall due at progress 0, 1/6 … 5/6, at most one
                                    // per frame, so a slow frame delays sounds rather than
                                    // stacking them.
                                    if (climb && rungs < ClimbRungs && progress >= (double)rungs / ClimbRungs)
                                    {
                                        Play(NextRung());
                                        rungs++;
                                    }
                                }, cancellation);
                            }
                            finally
                            {
                                // Clears the jump override even on cancellation, so Positions goes
                                // back to the plain blend.
                                _jumpKey = null;
                            }
                            _fraction = 1;
                        }
                    }
                    // Captured tokens become the moving set and fly from the current snapshot to
                    // After with a high arc.
                    if (step.Captured.Count > 0)
                    {
                        _moving.Clear();
                        foreach (var victim in step.Captured)
                        {
                            _moving.Add((victim.Player, victim.Number));
                        }
                        _to = step.After;
                        _arc = 0.16;
                        Play(GameSound.Capture);
                        await AnimateAsync(480, p => _fraction = p, cancellation);
                        _arc = 0;
                        await Task.Delay(170, cancellation);
                    }
                    _from = _to = step.After;
                    _fraction = 1;
                    // The home square is LudoGame.Home for Ludo and 100 otherwise. A completed
                    // game plays Lose only when ViewerWon is false and Win otherwise, and an
                    // unfinished one plays Home. The glow then pulses 0→1→0 over 650 ms.
                    if (action.To == (plan.Kind == RaceGameKind.Ludo ? LudoGame.Home : 100))
                    {
                        _moving.Clear();
                        _moving.Add(key);
                        Play(plan.Completed ? plan.ViewerWon is null ? GameSound.Win : plan.ViewerWon == false ? GameSound.Lose : GameSound.Win : GameSound.Home);
                        await AnimateAsync(650, p => _glow = Math.Sin(Math.PI * p), cancellation);
                        _glow = 0;
                    }
                    else if (BoardEventSoundPlan.LudoArrival(action, step.After.Count / 4, plan.Kind, plan.Colours) is { } arrival)
                    {
                        // Other arrivals wait as long as the catalogue's step for that sound.
                        redraw();
                        Play(arrival);
                        await Task.Delay(BoardSoundCatalog.Step(arrival).Milliseconds, cancellation);
                    }
                }
                else if (action.ThirdSix)
                {
                    Play(GameSound.ThirdSix);
                    await Task.Delay(350, cancellation);
                }
                else if (plan.Kind == RaceGameKind.Snakes && action.NoMove)
                {
                    Play(GameSound.SnakesBounce);
                    await Task.Delay(550, cancellation);
                }
                _moving.Clear();
                _from = _to = step.After;
                redraw();
                // A Ludo token entering the board from -1 to 0 gets an extra 450 ms pause.
                if (plan.Kind == RaceGameKind.Ludo && action.Token is not null && action.From == -1 && action.To == 0)
                {
                    await Task.Delay(450, cancellation);
                }
            }
            // The turn cue is skipped after a finished game, and when the last action has no token
            // and is neither a bounce nor a third six.
            if (!plan.Completed && !(plan.Steps[^1].Action.Token is null && !plan.Steps[^1].Action.NoMove && !plan.Steps[^1].Action.ThirdSix))
            {
                // An extra roll means a Ludo six that is not a third six and not a move out of the
                // base, followed by the same player again.
                var devil = plan.Kind == RaceGameKind.Ludo && !(plan.Steps[^1].Action.Kind == nameof(RaceActionKind.Move) && plan.Steps[^1].Action.From < 0) && plan.Steps[^1].Action.Die == 6
                    && !plan.Steps[^1].Action.ThirdSix && plan.NextPlayer == plan.Steps[^1].Action.Player;
                Play(devil ? GameSound.ExtraRoll : plan.OwnNextTurn ? GameSound.OwnTurn : GameSound.Turn);
                await Task.Delay(180, cancellation);
            }
        }
        finally
        {
            // Only the newest run resets, so an older run ending late cannot clear a newer one's
            // state.
            if (generation == _generation)
            {
                Reset();
            }
        }
    }

    /// <summary>
    /// Bumping _generation silences the sounds of any running playback and stops its finally from
    /// resetting again.
    /// </summary>
    public void Reset()
    {
        _generation++;
        _pending = null;
        _from = _to = null;
        _moving.Clear();
        _scale = 1;
        _arc = _glow = 0;
        _jumpKey = null;
        DieValue = null;
        ThrowProgress = null;
        redraw();
    }

    /// <summary>
    /// Stops once _pending is cleared or replaced, or drops the toss after the time limit. It takes
    /// no cancellation token.
    /// </summary>
    private async Task AnimatePendingAsync(int generation)
    {
        while (_pending is { } pending && pending.Generation == generation)
        {
            var ms = pending.Clock.Elapsed.TotalMilliseconds;
            if (ms > PendingLimitMilliseconds)
            {
                EndPendingThrow();
                return;
            }
            ThrowProgress = PendingCeiling * (1 - Math.Exp(-ms / PendingPace));
            _dice();
            await FramePacer.Delay(CancellationToken.None);
        }
    }

    /// <summary>
    /// Drops an unclaimed toss, restores the seed from before it and hides the die. Does nothing
    /// when no toss is pending.
    /// </summary>
    public void EndPendingThrow()
    {
        if (_pending is not { } pending)
        {
            return;
        }
        _pending = null;
        LastThrowSeed = pending.Seed;
        ThrowProgress = null;
        DieValue = null;
        redraw();
    }

    /// <summary>
    /// Progress comes from the wall clock and is clamped to 1, so a late frame still ends with a
    /// call at p = 1. At 240 ms of a 480 ms animation, p is 0.5.
    /// </summary>
    private async Task AnimateAsync(int milliseconds, Action<double> frame, CancellationToken cancellation, Action? paint = null)
    {
        paint ??= redraw;
        var clock = System.Diagnostics.Stopwatch.StartNew();
        while (true)
        {
            cancellation.ThrowIfCancellationRequested();
            var p = Math.Min(1, clock.Elapsed.TotalMilliseconds / milliseconds);
            frame(p);
            paint();
            if (p >= 1)
            {
                return;
            }

            await FramePacer.Delay(cancellation);
        }
    }
}
