/*
 * Draws a Mille Bornes road board through a MilleBornesRoadDrawable and runs timed card effects on
 * top of it. Update compares each new player snapshot with the one the drawable holds, and for 400
 * ms afterwards it keeps the earlier state of every changed seat. PresentAsync turns a sequenced
 * card play into an effect using those earlier states. It returns a task that completes when the
 * effect expires, is replaced, is cancelled or Stop runs. A 16 ms dispatcher timer calls Step to
 * drop expired effects and redraw, and it stops once no effects remain.
 */
using System.Diagnostics;
using System.Runtime.InteropServices;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Graphics;
using Alsatix.AccessibilityLab.Services;
using Alsatix.Contracts;

namespace Alsatix.AccessibilityLab.Controls;

/// <summary>
/// One seat's road state as drawn. Seat is the key Update matches on, and Same compares every other
/// field.
/// </summary>
public sealed record MilleBornesRoadPlayer(
    int Seat,
    string Name,
    int Distance,
    string? Hazard,
    bool SpeedLimited,
    IReadOnlyList<string> Safeties,
    bool IsCurrent,
    bool Withdrawn);

public sealed class MilleBornesRoadView : GraphicsView
{
    private readonly MilleBornesRoadDrawable _art = new();
    private readonly Stopwatch _clock = Stopwatch.StartNew();
    /// <summary>
    /// Each active effect is paired with the completion source of its caller's task. Remove keeps
    /// this list and _art.Effects in step.
    /// </summary>
    private readonly List<(MilleBornesRoadEffect Effect, TaskCompletionSource Completion)> _scenes = [];
    /// <summary>
    /// Holds the earlier snapshot of each seat. Before reads it only while the seat is in _changed
    /// and the change is still fresh.
    /// </summary>
    private readonly Dictionary<int, MilleBornesRoadPlayer> _before = [];
    private readonly HashSet<int> _changed = [];
    private readonly HashSet<int> _started = [];
    private (int Seat, string Card)? _answered;
    private IDispatcherTimer? _timer;
    private long _changedAt = long.MinValue;
    /// <summary>
    /// Starts at -1 so a first sequence of 0 is accepted.
    /// </summary>
    private long _sequence = -1;
    private long _answeredAt = long.MinValue;
    /// <summary>
    /// While true, the next Update sets state without starting any attack effects. This holds after
    /// construction and after Stop.
    /// </summary>
    private bool _quiet = true;

    public MilleBornesRoadView()
    {
        Drawable = _art;
        // The view is decorative only. It takes no touches and is hidden from the accessibility
        // tree.
        InputTransparent = true;
        FlowDirection = FlowDirection.LeftToRight;
        // Starts at the height for two players before any width is known.
        HeightRequest = MilleBornesRoadDrawable.Height(2, 0);
        MinimumHeightRequest = 150;
        AutomationProperties.SetIsInAccessibleTree(this, false);
        SizeChanged += OnSizeChanged;
        Unloaded += OnUnloaded;
    }

    public void Update(
        IReadOnlyList<MilleBornesRoadPlayer> players,
        int viewerSeat,
        int targetDistance = 1000,
        int? attackedSeat = null,
        string? attack = null)
    {
        (int Seat, string Card)? answer = attackedSeat is { } attacked && !string.IsNullOrEmpty(attack)
            ? (attacked, attack)
            : null;
        var pending = _art.Pending;
        // Catches changes in the board's shape or settings. Changes to a single player's fields
        // are collected in delta instead.
        var changed = players.Count != _art.Players.Count || viewerSeat != _art.ViewerSeat
            || targetDistance != _art.Target || answer != pending;
        var delta = new List<MilleBornesRoadPlayer>();
        foreach (var player in players)
        {
            var before = _art.Players.FirstOrDefault(p => p.Seat == player.Seat);
            if (before is null) changed = true;
            else if (!Same(before, player)) delta.Add(before);
        }
        // Returns early when nothing differs, so the change and answer timestamps keep their old
        // values.
        if (!changed && delta.Count == 0) return;
        if (delta.Count > 0)
        {
            // The latest differing update replaces the changed set, so only its seats count as
            // fresh.
            _changed.Clear();
            _changedAt = Environment.TickCount64;
            foreach (var before in delta)
            {
                _before[before.Seat] = before;
                _changed.Add(before.Seat);
            }
        }
        // A pending attack that cleared or changed is remembered with a timestamp. A safety played
        // within 400 ms can then be shown as turning it back.
        if (pending is not null && answer != pending)
        {
            _answered = pending;
            _answeredAt = Environment.TickCount64;
        }
        var local = new List<(int Seat, string Card)>();
        // For each changed seat, a new hazard or a newly set speed limit becomes a local attack
        // effect. This is skipped when the same attack on that seat is still revealing, when the
        // view is quiet or unattached, or when motion is reduced.
        if (!_quiet && Handler is not null && !GameMotionPreferences.Reduced)
            foreach (var old in delta)
            {
                var current = players.First(p => p.Seat == old.Seat);
                if (current.Hazard is { } hazard && hazard != old.Hazard && !Has(old.Seat, hazard))
                    local.Add((old.Seat, hazard));
                if (current.SpeedLimited && !old.SpeedLimited && !Has(old.Seat, nameof(MilleBornesCardKind.SpeedLimit)))
                    local.Add((old.Seat, nameof(MilleBornesCardKind.SpeedLimit)));
            }
        _quiet = false;
        var prior = _art.Players.Count;
        _art.Players = players;
        _art.ViewerSeat = viewerSeat;
        // The target is clamped to at least 1.
        _art.Target = Math.Max(1, targetDistance);
        _art.Pending = answer;
        // Height is recomputed here only when the player count changes; OnSizeChanged covers width
        // changes.
        if (players.Count != prior) LayoutHeight();
        _art.Time = _clock.Elapsed.TotalSeconds;
        Invalidate();
        foreach (var (seat, card) in local)
        {
            // The last argument marks whether this attack is the one still waiting for an answer.
            var attackEffect = new MilleBornesRoadEffect(
                MilleBornesRoadEffectKind.Attack,
                card,
                seat,
                seat,
                _art.Time,
                MilleBornesRoadEffect.Duration(MilleBornesRoadEffectKind.Land, 0, false),
                0,
                0,
                null,
                pending is { } a && a.Seat == seat && a.Card == card);
            _scenes.Add((attackEffect, new TaskCompletionSource()));
            _art.Effects.Add(attackEffect);
        }
        if (local.Count > 0) EnsureTimer();
    }

    public Task PresentAsync(
        long sequence,
        int actorSeat,
        int? targetSeat,
        string kind,
        int distanceBefore,
        int distanceAfter,
        bool reduceMotion,
        CancellationToken cancellationToken = default)
    {
        // Stale or repeated sequences complete at once. _sequence advances even when no effect
        // results.
        if (sequence <= _sequence) return Task.CompletedTask;
        _sequence = sequence;
        var effect = Effect(actorSeat, targetSeat, kind ?? "", distanceBefore, distanceAfter);
        // With no effect, reduced motion, no handler or a cancelled token, the view just redraws
        // and completes at once.
        if (effect is null || reduceMotion || Handler is null || cancellationToken.IsCancellationRequested)
        {
            Invalidate();
            return Task.CompletedTask;
        }
        // Keeps at most one effect per seat and kind. The older one is removed and its task
        // completed.
        foreach (var old in _scenes.Where(s => s.Effect.Seat == effect.Seat && s.Effect.Kind == effect.Kind).ToArray())
            Remove(old);
        var completion = new TaskCompletionSource();
        var entry = (effect, completion);
        _scenes.Add(entry);
        _art.Effects.Add(effect);
        // Removal on cancellation runs on the dispatcher. The Contains check skips entries that
        // Step or Stop already removed.
        if (cancellationToken.CanBeCanceled)
            cancellationToken.Register(() => Dispatcher.Dispatch(() =>
            {
                if (_scenes.Contains(entry))
                {
                    Remove(entry);
                    Step();
                }
            }));
        EnsureTimer();
        return completion.Task;
    }

    public void Stop()
    {
        // Completes every outstanding task. Quiet mode then keeps the next Update from starting
        // attack effects.
        foreach (var scene in _scenes.ToArray()) Remove(scene);
        _quiet = true;
        _timer?.Stop();
        _art.Time = _clock.Elapsed.TotalSeconds;
        Invalidate();
    }

    private MilleBornesRoadEffect? Effect(int actor, int? to, string card, int from, int after)
    {
        // Fresh is true when the last Update that recorded changes was under 400 ms ago.
        var scene = new Scene
        {
            View = this,
            Card = card,
            Actor = actor,
            To = after,
            From = from,
            Now = _clock.Elapsed.TotalSeconds,
            Fresh = Environment.TickCount64 - _changedAt < 400,
        };
        var current = After(actor);
        if (current is null) return null;
        switch (MilleBornesRoadDrawable.Palette(card))
        {
            case 'd':
                // A drive needs a gain in distance. Example: 900 to 1000 with target 1000 gives a
                // winner drive whose duration gets 100.
                if (after <= from) return null;
                _started.Add(actor);
                return Effect(MilleBornesRoadEffectKind.Drive, actor, null, ref scene, after >= _art.Target);
            case 'h':
                // The attack needs a target seat that is on the board. Without a fresh snapshot,
                // the earlier state is rebuilt from the victim. A SpeedLimit card keeps the hazard
                // and clears the limit, and any other card clears the hazard and keeps the limit.
                if (to is not int substantiveSeat || After(substantiveSeat) is not { } victim) return null;
                var before = Before(substantiveSeat, ref scene) ?? victim with
                {
                    Hazard = card == nameof(MilleBornesCardKind.SpeedLimit) ? victim.Hazard : null,
                    SpeedLimited = card != nameof(MilleBornesCardKind.SpeedLimit) && victim.SpeedLimited,
                };
                return Effect(MilleBornesRoadEffectKind.Attack, substantiveSeat, before, ref scene);
            case 'r':
            {
                var removed = Before(actor, ref scene);
                var substantive = removed is not null;
                // Roll shows Go in two cases. One is a fresh snapshot whose Stop hazard is now
                // gone. The other is a first start: no hazard before or now, zero distance, and
                // the seat not yet in _started. Adding the seat to _started keeps that start from
                // repeating.
                if (card == nameof(MilleBornesCardKind.Roll))
                {
                    var end = removed is not null
                        && removed.Hazard == nameof(MilleBornesCardKind.Stop) && current.Hazard is null;
                    var start = removed?.Hazard is null
                        && current.Hazard is null && current.Distance == 0 && !_started.Contains(actor);
                    if (!end && !start) return null;
                    _started.Add(actor);
                    return Effect(MilleBornesRoadEffectKind.Go, actor, removed, ref scene);
                }
                // Other remedies need a fresh snapshot showing that the matching hazard or limit
                // has now gone. Without one, substantive stays false and no effect is made.
                if (removed is not null)
                {
                    substantive = card switch
                    {
                        nameof(MilleBornesCardKind.Repairs) => removed.Hazard == nameof(MilleBornesCardKind.Accident) && current.Hazard != nameof(MilleBornesCardKind.Accident),
                        nameof(MilleBornesCardKind.Fuel) => removed.Hazard == nameof(MilleBornesCardKind.OutOfFuel) && current.Hazard != nameof(MilleBornesCardKind.OutOfFuel),
                        nameof(MilleBornesCardKind.SpareTire) => removed.Hazard == nameof(MilleBornesCardKind.FlatTire) && current.Hazard != nameof(MilleBornesCardKind.FlatTire),
                        nameof(MilleBornesCardKind.EndOfLimit) => removed.SpeedLimited && !current.SpeedLimited,
                        _ => false,
                    };
                }
                return substantive ? Effect(MilleBornesRoadEffectKind.Remedy, actor, removed, ref scene) : null;
            }
            case 's':
                // A safety needs a fresh snapshot that lacks the card while the current player has
                // it.
                if (Before(actor, ref scene) is not { } safeActor
                    || !current.Safeties.Contains(card)
                    || safeActor.Safeties.Contains(card))
                    return null;
                // The answered attack counts as turned only when all of these hold: it was on this
                // seat, no attack is pending now, it cleared under 400 ms ago, and its hazard or
                // limit is not present now.
                string? turned = _answered is { Seat: var answeredSeat, Card: var attack }
                    && answeredSeat == actor && _art.Pending is null
                    && Environment.TickCount64 - _answeredAt < 400
                    && current.Hazard != attack && (attack != nameof(MilleBornesCardKind.SpeedLimit) || !current.SpeedLimited)
                    ? attack : null;
                return Effect(MilleBornesRoadEffectKind.Safety, actor, safeActor, ref scene) with { Turned = turned };
            default:
                return null;
        }
    }

    /// <summary>
    /// Duration depends on the kind, on To minus From and on the winner flag. Every kind carries
    /// the scene's From and To values.
    /// </summary>
    private MilleBornesRoadEffect Effect(
        MilleBornesRoadEffectKind kind, int seat, MilleBornesRoadPlayer? before, ref Scene scene, bool winner = false) =>
        new(kind, scene.Card, scene.Actor, seat, scene.Now,
            MilleBornesRoadEffect.Duration(kind, scene.To - scene.From, winner), scene.From, scene.To, before);

    /// <summary>
    /// True while an attack with this card on this seat is still within its Reveal time.
    /// </summary>
    private bool Has(int seat, string card)
    {
        var now = _clock.Elapsed.TotalSeconds;
        return _scenes.Any(s =>
            s.Effect.Kind == MilleBornesRoadEffectKind.Attack &&
            s.Effect.Seat == seat && s.Effect.Card == card &&
            now - s.Effect.Start < s.Effect.Reveal);
    }

    private void LayoutHeight()
    {
        var height = MilleBornesRoadDrawable.Height(_art.Players.Count, Width);
        // The 0.5 tolerance avoids resetting HeightRequest for rounding differences.
        if (Math.Abs(HeightRequest - height) > 0.5) HeightRequest = height;
    }

    private void Remove((MilleBornesRoadEffect Effect, TaskCompletionSource Completion) scene)
    {
        _scenes.Remove(scene);
        _art.Effects.Remove(scene.Effect);
        // TrySetResult keeps a repeated Remove of the same scene harmless.
        scene.Completion.TrySetResult();
    }

    private void EnsureTimer()
    {
        // The timer is created on first use and reused. Step runs first so expired effects are
        // purged before deciding to start it.
        if (_timer is null)
        {
            _timer = Dispatcher.CreateTimer();
            _timer.Interval = TimeSpan.FromMilliseconds(16);
            _timer.Tick += OnTimerTick;
        }
        Step();
        if (!_timer.IsRunning && _scenes.Count > 0) _timer.Start();
    }

    private void Step()
    {
        var now = _clock.Elapsed.TotalSeconds;
        // An effect expires once its elapsed time reaches its Length.
        foreach (var scene in _scenes.Where(s => now - s.Effect.Start >= s.Effect.Length).ToArray())
            Remove(scene);
        _art.Time = now;
        Invalidate();
        if (_scenes.Count == 0) _timer?.Stop();
    }

    private MilleBornesRoadPlayer? After(int seat) =>
        _art.Players.FirstOrDefault(p => p.Seat == seat);

    /// <summary>
    /// Returns the earlier snapshot only when the scene is fresh and the seat was in the latest
    /// change set.
    /// </summary>
    private MilleBornesRoadPlayer? Before(int seat, ref Scene scene) =>
        scene.Fresh && _changed.Contains(seat) && _before.TryGetValue(seat, out var old) ? old : null;

    private void OnSizeChanged(object? sender, EventArgs e) => LayoutHeight();
    private void OnUnloaded(object? sender, EventArgs e) => Stop();
    private void OnTimerTick(object? sender, EventArgs e) => Step();

    /// <summary>
    /// Safeties are compared in order, so a reordered list counts as a change.
    /// </summary>
    private static bool Same(MilleBornesRoadPlayer a, MilleBornesRoadPlayer b) =>
        a.Distance == b.Distance && a.Hazard == b.Hazard &&
        a.SpeedLimited == b.SpeedLimited && a.IsCurrent == b.IsCurrent &&
        a.Withdrawn == b.Withdrawn && a.Name == b.Name &&
        a.Safeties.SequenceEqual(b.Safeties);

    /// <summary>
    /// Bundles one call's shared inputs so the Effect overloads can pass them by ref.
    /// </summary>
    [StructLayout(LayoutKind.Auto)]
    private struct Scene
    {
        public MilleBornesRoadView View;
        public bool Fresh;
        public string Card;
        public int Actor;
        public double Now;
        public int To;
        public int From;
    }
}
