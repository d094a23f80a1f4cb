/*
 * Serializes microphone enable requests through a one-slot semaphore and tracks a single current
 * owner with its silence callback. EnableAsync asks a different current owner to confirm it has
 * stopped before handing over, and rechecks stillWanted after each await so a withdrawn request
 * does not keep the microphone. Release clears ownership only for the matching owner and does not
 * wait on the gate.
 */
namespace Alsatix.Presentation.Services;

using Alsatix.Localization;

public sealed class MicrophoneHandoff
{
    private readonly SemaphoreSlim _gate = new(1, 1);
    private object? _owner;
    private Func<Task<bool>>? _silence;

    public async Task EnableAsync(
        object owner,
        Func<Task<bool>> silence,
        Func<Task> enable,
        Func<bool> stillWanted)
    {
        await _gate.WaitAsync();
        try
        {
            if (!stillWanted())
                return;
            if (_owner is not null && _owner != owner && _silence is not null)
            {
                if (!await _silence())
                    throw UserFacingError.Create(L.MicrophoneHandoff_StopUnconfirmed);
                _owner = null;
                _silence = null;
            }
            if (!stillWanted())
                return;

            _owner = owner;
            _silence = silence;
            // If enable throws, the new owner's silence runs before the exception propagates, and
            // _owner stays set to this owner.
            try { await enable(); }
            catch { await silence(); throw; }
            if (!stillWanted())
                await silence();
        }
        finally { _gate.Release(); }
    }

    public void Release(object owner)
    {
        if (_owner != owner)
            return;
        _owner = null;
        _silence = null;
    }
}
