/*
 * Builds the screen and speech text for the council media player. It holds fixed lists of repeat
 * modes and track actions, each pairing a server code with a localized label, and maps a picked
 * label back to its code. It also formats track and playback lines. Each read of a choice property
 * builds a new array, so the labels follow the localization in effect at that moment.
 */
using System;
using System.Linq;
using Alsatix.Contracts;
using Alsatix.Localization;

namespace Alsatix.Presentation.ViewModels;

/// Accessible labels for council media choices and compact position text.
public static class CouncilMediaText
{
    public static CouncilMediaChoice[] RepeatChoices =>
    [
        new(CouncilMediaRepeatModes.Off, L.LoungeMedia_RepeatOff),
        new(CouncilMediaRepeatModes.One, L.LoungeMedia_RepeatOne),
        new(CouncilMediaRepeatModes.All, L.LoungeMedia_RepeatAll),
    ];

    public static CouncilMediaChoice[] TrackChoices =>
    [
        new(CouncilMediaTrackActions.Select, L.LoungeMedia_PlayTrack),
        new(CouncilMediaTrackActions.MoveUp, L.LoungeMedia_MoveUp),
        new(CouncilMediaTrackActions.MoveDown, L.LoungeMedia_MoveDown),
        new(CouncilMediaTrackActions.Remove, L.LoungeMedia_DeleteTrack),
    ];

    /// <summary>
    /// Matches on the label rather than the code, so it relies on labels being distinct within the
    /// array, and returns null when no label matches.
    /// </summary>
    public static string SelectedCode(CouncilMediaChoice[] choices, string selected) =>
        choices.FirstOrDefault(a => a.Label == selected)?.Code;

    /// <summary>
    /// Any code other than One or All falls back to the Off label, including null and unknown
    /// codes.
    /// </summary>
    public static string Repeat(string code) => code == CouncilMediaRepeatModes.One
        ? L.LoungeMedia_RepeatOne : code == CouncilMediaRepeatModes.All
        ? L.LoungeMedia_RepeatAll : L.LoungeMedia_RepeatOff;

    /// <summary>
    /// The mm part holds only the minutes component, so an hour or more wraps: 3,725,000 ms (1h 2m
    /// 5s) gives "02:05".
    /// </summary>
    static string Time(double ms) =>
        TimeSpan.FromMilliseconds(ms).ToString(@"mm\:ss", UiText.Culture);

    public static string TrackLabel(CouncilMediaItem track) =>
        L.LoungeMedia_TrackLabel(track.Name, Time(track.DurationMs));

    /// <summary>
    /// The speech forms get total seconds as a number, not the mm:ss text used on screen.
    /// </summary>
    public static string TrackSpeech(CouncilMediaItem track, bool current) => current
        ? L.LoungeMedia_CurrentTrackSpeech(track.Name, TimeSpan.FromMilliseconds(track.DurationMs).TotalSeconds)
        : L.LoungeMedia_TrackSpeech(track.Name, TimeSpan.FromMilliseconds(track.DurationMs).TotalSeconds);

    public static string Playback(bool playing, double positionMs, long durationMs, string repeat) =>
        L.LoungeMedia_Playback(playing ? L.LoungeMedia_Playing : L.LoungeMedia_Paused,
            Time(positionMs), Time(durationMs), Repeat(repeat));
}
