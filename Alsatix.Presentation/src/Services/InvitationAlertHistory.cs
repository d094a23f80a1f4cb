/*
 * Keeps up to 1000 invitation IDs in arrival order. Claim admits each new non-empty ID once and
 * evicts the oldest when full, and Export returns the list for saving.
 */
namespace Alsatix.Presentation.Services;

/// <summary>Bounded seen-ID set for device-local invitation alerts.</summary>
public sealed class InvitationAlertHistory
{
    private const int Capacity = 1000;
    private readonly List<Guid> _ids;
    public InvitationAlertHistory(IEnumerable<Guid> restored)
    {
        // Distinct keeps each first occurrence, then TakeLast keeps the newest 1000 of what
        // remains.
        _ids = restored.Distinct().TakeLast(Capacity).ToList();
    }
    public bool Claim(Guid id)
    {
        if (id == Guid.Empty || _ids.Contains(id))
            return false;
        _ids.Add(id);
        if (_ids.Count > Capacity)
            _ids.RemoveAt(0);
        return true;
    }
    public Guid[] Export() => _ids.ToArray();
}
