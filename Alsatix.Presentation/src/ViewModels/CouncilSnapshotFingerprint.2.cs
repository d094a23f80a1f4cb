/*
 * Turns a snapshot into a JSON string so that two snapshots can be compared for equality. Before
 * serialization, Stable clears the server timestamps and the values that move on their own, so
 * only meaningful changes alter the string.
 */
using System.Text.Json;
using Alsatix.Contracts;
namespace Alsatix.Presentation.ViewModels;
// Fingerprint canónico: huellas equivalentes ignoran desfases de reloj, muestreos y relojes locales.
public static class CouncilSnapshotFingerprint
{
	/// <summary>
	/// Any other object is serialized as given, with no normalization.
	/// </summary>
	public static string Of(object view) => view is CouncilSnapshot room ? JsonSerializer.Serialize(Stable(room)) : JsonSerializer.Serialize(view);
	/// <summary>
	/// ServerAt, ServerNow and SampledAt are reset to their defaults. PositionMs is cleared while
	/// media is playing, and ElapsedMilliseconds is cleared during the "countdown" phase, because
	/// both keep advancing between samples.
	/// </summary>
	public static CouncilSnapshot Stable(CouncilSnapshot room) => room with
	{
		Media=room.Media is null?null:room.Media with{ServerAt=default,PositionMs=room.Media.Playing?0:room.Media.PositionMs},
		Activities=room.Activities is null?null:room.Activities with{ServerNow=default,Clock=room.Activities.Clock is null?null:room.Activities.Clock with{SampledAt=default,ElapsedMilliseconds=room.Activities.Clock.Phase=="countdown"?0:room.Activities.Clock.ElapsedMilliseconds}}
	};
}
