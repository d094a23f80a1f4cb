/*
 * Holds the user's share level as a percent, cached in memory and saved to preferences. Combines
 * it with the Windows endpoint volume into one gain that is no higher than the device volume's
 * gain alone.
 */
using Alsatix.AccessibilityLab.Platforms.Windows;

namespace Alsatix.AccessibilityLab.Services;

/// <summary>The user's share level in percent, kept in preferences.
/// The device volume and mute remain authoritative; the level only scales below them.</summary>
internal static class AudioShareLevel
{
    const string Key = "salon.share.level";

    internal const int Default = 100, Step = 5;

    /// <summary>
    /// -1 means not yet loaded, and the first read fills it from preferences; volatile access lets
    /// the audio thread see a value set on another thread.
    /// </summary>
    static int _percent = -1;

    internal static int Percent
    {
        get
        {
            var value = Volatile.Read(ref _percent);
            if (value >= 0) return value;
            // A stored value outside 0 to 100 is clamped, and a failed read falls back to 100.
            try { value = Math.Clamp(Preferences.Default.Get(afa.dav.BD(), Default), 0, Default); }
            catch (Exception) { value = Default; }
            Volatile.Write(ref _percent, value);
            return value;
        }
        set
        {
            value = Math.Clamp(value, 0, Default);
            Volatile.Write(ref _percent, value);
            // The cached value takes effect even when saving fails; the failure only produces a
            // warning.
            try { Preferences.Default.Set(afa.dav.BD(), value); }
            catch (Exception ex) { AppFaultLog.Record(afa.dav.Bd(), ex); }
        }
    }

    /// <summary>The output only ever gets quieter, and never below silence.</summary>
    internal static double Gain(double device, int level)
        => AudioShareGain.Gain(device) * AudioShareGain.Gain(level / (double)Default);

    /// <summary>The device volume alone, read from the Windows endpoint.</summary>
    internal static double? DeviceVolume()
        => EndpointVolume.Read();
}
