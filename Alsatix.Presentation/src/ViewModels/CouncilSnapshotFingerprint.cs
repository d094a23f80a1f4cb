namespace Alsatix.Presentation.ViewModels;

using System.Text.Json;
using Alsatix.Contracts;

/// <summary>Serializes the semantic fields of a salon snapshot, excluding pure clock advance.</summary>
public static class CouncilSnapshotFingerprint
{
    /// <summary>Compares a view while treating a running activity as one semantic state.</summary>
    /// <returns>The stable serialized form.</returns>
    public static string Of(object view) =>
        view is CouncilSnapshot room ? JsonSerializer.Serialize(Stable(room)) : JsonSerializer.Serialize(view);

    /// <summary>Creates a comparison copy whose running elapsed-time origins collapse.</summary>
    /// <returns>A semantic copy.</returns>
    public static CouncilSnapshot Stable(CouncilSnapshot room) => room with
    {
        Media = room.Media is null ? null : room.Media with { ServerAt = default, PositionMs = room.Media.Playing ? 0 : room.Media.PositionMs },
        Activities = room.Activities is null ? null : room.Activities with
        {
            ServerNow = default,
            Clock = room.Activities.Clock is null ? null : room.Activities.Clock with
            {
                SampledAt = default,
                ElapsedMilliseconds = room.Activities.Clock.Phase == CouncilActivityPhases.Running
                    ? 0
                    : room.Activities.Clock.ElapsedMilliseconds,
            },
        },
    };
}
