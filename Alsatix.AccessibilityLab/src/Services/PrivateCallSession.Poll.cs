namespace Alsatix.AccessibilityLab.Services;

public sealed partial class PrivateCallSession
{
    /// <summary>Reads the account's call and applies it; a forced read waits for a running one.</summary>
    async Task PollAsync(bool force = false)
    {
        if (force) await _gate.WaitAsync();
        else if (!await _gate.WaitAsync(0)) return;
        try
        {
            Reset();
            if (_client is null || _ending) return;
            var state = await _client.CallStateAsync();
            if (!SameAccount) return;
            _lastSuccess = DateTime.UtcNow;
            await ApplyAsync(state?.Call);
        }
        catch (Exception error) { AppFaultLog.Report("call.poll", error); }
        finally { _gate.Release(); }
    }
}
