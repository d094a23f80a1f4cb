using System.Text.Json.Serialization;

namespace Alsatix.Contracts;

/// <summary>One stored media file, shared with everyone present.</summary>
public sealed record CouncilMediaItem(
    Guid Id,
    /// <summary>"audio" or "picture" for now. A string rather than an enum so a new kind (slides)
    /// is additive and never changes the shape of wires already in the field.</summary>
    string Kind,
    string Name,
    string ContentType,
    long Bytes,
    long DurationMs,
    bool PendingReview = false);

/// <summary>
/// The room's media, leaner than the once-a-second status poll: <see cref="Revision"/> lets a
/// caller skip fetching a playlist that has not changed, and playback fields are plain values so
/// anyone may render progress locally between polls.
/// </summary>
public sealed record CouncilMediaSnapshot(
    long Revision,
    CouncilMediaItem[] Playlist,
    CouncilMediaItem? Picture,
    Guid? CurrentId,
    bool Playing,
    long PositionMs,
    string Repeat,
    DateTimeOffset ServerAt);

/// <summary>Limits shared by server and wire so the browser knows them without asking.</summary>
public static class CouncilMediaLimits
{
    public const int AudioBytes = 20 * 1024 * 1024;
    public const int PictureBytes = 5 * 1024 * 1024;
    public const int RoomBytes = 100 * 1024 * 1024;
    public const int Tracks = 20;
    public const long DurationMs = 15 * 60 * 1000;

    public static int BytesFor(string kind) => kind switch
    {
        "audio" => AudioBytes,
        "picture" => PictureBytes,
        _ => 0,
    };
}
