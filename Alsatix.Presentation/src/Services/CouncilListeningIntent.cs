namespace Alsatix.Presentation.Services;

/// <summary>Tracks whether the listener wants to join the broadcast, independently of single
/// connection attempts. The choice starts wanted; a mute clears it and a retry restores it.</summary>
public sealed class CouncilListeningIntent
{
    private bool _attempted;

    /// <summary>Records a user's quiet choice. The explicit intent also keeps an outstanding retry
    /// from reconnecting after muting.</summary>
    public void Mute()
    {
        Wanted = false;
        _attempted = true;
    }

    /// <summary>Records an explicit retry: the listener wants the transmission again, with a fresh
    /// attempt and a fresh budget of automatic retries.</summary>
    public void Retry()
    {
        Wanted = true;
        _attempted = false;
        _automaticRetries = 0;
    }

    /// <summary>Whether the listener still wants the transmission. It begins true; only a deliberate
    /// mute clears it.</summary>
    public bool Wanted { get; private set; } = true;

    /// <summary>How many extra failed attempts one choice additionally allows.</summary>
    public const int AutomaticRetryLimit = 2;

    private int _automaticRetries;

    /// <summary>Whether a failure may repeat its connection on its own within the retry bound.</summary>
    public bool RetryAfterFailure()
    {
        if (!Wanted || _automaticRetries >= AutomaticRetryLimit) return false;
        _automaticRetries++;
        _attempted = false;
        return true;
    }

    /// <summary>Returns true once for a fresh desire to join. Busy or satisfied renders spend nothing.</summary>
    public bool TryStart(bool available, bool present, bool visible, bool joined, bool connecting)
    {
        if (!Wanted || _attempted || !available || !present || !visible || joined || connecting) return false;
        _attempted = true;
        return true;
    }
}
