/*
 * Follows one drag from Begin through AddPointer and Move to Finish and reports whether it became
 * a horizontal swipe: rightward claims Turn, leftward claims Summary. Any step that breaks the
 * pattern calls Reset, and later calls are then ignored until the next Begin.
 */
namespace Alsatix.Presentation.Services;

/// <summary>Recognises a deliberate, mostly horizontal drag with two fingers.</summary>
public sealed class GameReadingGesture
{
    public const double Threshold = 56;
    private double _x, _y;
    private long _started;
    private bool _tracking, _qualified, _allowLeft;

    public GameReadingDirection? Claimed { get; private set; }

    public void Begin(double x, double y, long milliseconds, bool accessibilityDrag, bool allowLeft)
    {
        Reset();
        _x = x;
        _y = y;
        _started = milliseconds;
        _tracking = true;
        _qualified = accessibilityDrag;
        _allowLeft = allowLeft;
    }

    public void AddPointer(int count, double x, double y)
    {
        if (!_tracking)
        {
            return;
        }
        // Any pointer count other than two aborts. The first time two pointers are seen, the
        // origin moves to that point.
        if (count != 2)
        {
            Reset();
        }
        else if (!_qualified)
        {
            _x = x;
            _y = y;
            _qualified = true;
        }
    }

    public void Move(double x, double y, long milliseconds)
    {
        if (!_tracking)
        {
            return;
        }
        var dx = x - _x;
        var dy = y - _y;
        // A drag over 3000 ms aborts, as does vertical travel of 56 or more unless dx is more than
        // 1.6 times dy. A claim needs |dx| ≥ 56 and |dx| ≥ 1.6·|dy|, so dx 60, dy 30 claims (60 ≥
        // 48), while dx 60, dy 40 needs 64 and keeps waiting.
        if (milliseconds - _started > 3000 || (Math.Abs(dy) >= Threshold && Math.Abs(dy) * 1.6 >= Math.Abs(dx)))
        {
            Reset();
        }
        else if (Math.Abs(dx) >= Threshold && Math.Abs(dx) >= Math.Abs(dy) * 1.6)
        {
            // Rejects a drag that never became two-finger or accessibility-started, and a leftward
            // drag when left is not allowed.
            if (!_qualified || (dx < 0 && !_allowLeft))
            {
                Reset();
            }
            else
            {
                var direction = dx > 0 ? GameReadingDirection.Turn : GameReadingDirection.Summary;
                if (Claimed.HasValue && Claimed.Value != direction)
                {
                    Reset();
                }
                else
                {
                    Claimed = direction;
                }
            }
        }
    }

    public GameReadingDirection? Finish(double x, double y, long milliseconds)
    {
        Move(x, y, milliseconds);
        // The release point must still be 56 or more from the origin horizontally, so a swipe that
        // drifted back returns null.
        var result = Math.Abs(x - _x) >= Threshold ? Claimed : null;
        Reset();
        return result;
    }

    public void Reset()
    {
        _tracking = false;
        _qualified = false;
        Claimed = null;
    }
}
