/*
 * Leaves the table voice call only after every owner has detached and the grace deadline set by
 * Prepare has passed.
 */
namespace Alsatix.Presentation.Services;

/// <summary>
/// Exits table VoIP by the last owner, after a short aggregated navigation
/// and return grace.
/// </summary>
public sealed class TableVoiceHandoff
{
    public static readonly TimeSpan Timeout = TimeSpan.FromSeconds(30);
    private ITableVoiceService voice;
    private TimeProvider clock;
    private readonly HashSet<object> _owners = new();
    /// <summary>
    /// The default value means no grace, so expiry happens at once when no owners remain.
    /// </summary>
    private DateTimeOffset _until;

    public TableVoiceHandoff(ITableVoiceService voice, TimeProvider clock)
    {
        this.voice = voice;
        this.clock = clock;
    }

    public void Attach(object owner)
    {
        // Only a newly added owner clears the deadline.
        if (_owners.Add(owner)) _until = default;
    }

    public void Prepare()
    {
        _until = clock.GetUtcNow() + Timeout;
    }

    public async Task DetachAsync(object owner)
    {
        _owners.Remove(owner);
        await ExpireAsync();
    }

    /// <summary>
    /// When an owner remains or the deadline is still ahead, this does nothing, so a later call is
    /// needed to leave.
    /// </summary>
    public Task ExpireAsync() =>
        _owners.Count == 0 && clock.GetUtcNow() >= _until
            ? voice.LeaveAsync()
            : Task.CompletedTask;

    public Task StopAsync()
    {
        // Clearing the deadline lets a later expiry with no owners leave without waiting.
        _until = default;
        return voice.LeaveAsync();
    }
}
