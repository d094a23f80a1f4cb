using System.Linq;
using Alsatix.Localization;

namespace Alsatix.AccessibilityLab.Services;

/// <summary>
/// One light claim on the phone for a council room that is carried in the background
/// while another page stays on screen. This object remembers what each relay is doing,
/// lets one interruption switch reach them all at once, and stops keeping the app alive
/// when the relays are finished.
/// </summary>
internal sealed class CouncilBackgroundSession : IDisposable
{
    private static readonly HashSet<CouncilBackgroundSession> Active = [];

    private readonly Func<Task> suspendMicrophone;
    private readonly Func<bool, Task> interruptAudio;
    private readonly Action _stopKeepingAlive;

    private string _name;
    private bool _listening;
    private bool _microphone;

    public CouncilBackgroundSession(Func<Task> suspendMicrophone, Func<bool, Task> interruptAudio,
        Action stopKeepingAlive)
    {
        this.suspendMicrophone = suspendMicrophone;
        this.interruptAudio = interruptAudio;
        _stopKeepingAlive = stopKeepingAlive;
    }

    /// <summary>The name of the first relay being carried, or the generic title when
    /// nothing is being relayed.</summary>
    internal static string RoomName => Active.FirstOrDefault()?._name ?? L.LoungeDisplay_Title;

    /// <summary>True while any relay is listening.</summary>
    internal static bool Listening => Active.Any(session => session._listening);

    /// <summary>True while any relay has its microphone on.</summary>
    internal static bool Microphone => Active.Any(session => session._microphone);

    /// <summary>True while at least one room is being carried in the background.</summary>
    internal static bool IsActive => Active.Count > 0;

    /// <summary>Records what this relay is doing. A null name means it is over.</summary>
    internal void Report(string name, bool listening, bool microphone)
    {
        if (_name == name && _listening == listening && _microphone == microphone)
            return;

        _name = name;
        _listening = listening;
        _microphone = microphone;

        if (name is null)
            Active.Remove(this);
        else
            Active.Add(this);
    }

    /// <summary>Suspends the microphone of every carried room without waiting for it.</summary>
    internal static void SuspendMicrophones()
    {
        foreach (CouncilBackgroundSession session in Active.ToArray())
            session.SuspendMicrophoneAsync();
    }

    /// <summary>Passes an audio interruption, or its end, on to every carried room.</summary>
    internal static void InterruptAll(bool interrupted)
    {
        foreach (CouncilBackgroundSession session in Active.ToArray())
            session.InterruptAsync(interrupted);
    }

    private async Task InterruptAsync(bool interrupted)
    {
        try { await interruptAudio(interrupted); }
        catch (Exception ex) { AppFaultLog.Record(AppFaultSource.CouncilBackground, ex); }
    }

    /// <summary>Stops keeping every carried room alive and disposes it.</summary>
    internal static void StopAll()
    {
        foreach (CouncilBackgroundSession session in Active.ToArray())
        {
            session._stopKeepingAlive();
            session.Dispose();
        }
    }

    private async Task SuspendMicrophoneAsync()
    {
        try { await suspendMicrophone(); }
        catch (Exception ex) { AppFaultLog.Record(AppFaultSource.CouncilBackground, ex); }
    }

    /// <summary>Takes it off the list of carried rooms. Idempotent, so disposing a session
    /// that never got going is harmless.</summary>
    public void Dispose() => Report(null, false, false);
}
