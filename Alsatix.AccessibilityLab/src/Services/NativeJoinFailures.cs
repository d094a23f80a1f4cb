using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Net.WebSockets;
using System.Text.Json;
using Alsatix.Client;
using Alsatix.Contracts;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Maui.Controls;
using Microsoft.Maui.ApplicationModel.Communication;
using Microsoft.Maui.Media;
using Microsoft.Maui.Storage;
using Alsatix.AccessibilityLab.Pages;
using Alsatix.Localization;
using System.Collections.Concurrent;
#if ANDROID
using Microsoft.Maui.ApplicationModel;
#endif

namespace Alsatix.AccessibilityLab.Services;

internal static class PrivateCallVoicePolicy
{
    internal const string PreferenceKey = "call.audio.engine.v1", Native = "native", Web = "web";
    internal const int FailureLimit = 2;
    internal static bool ShouldUseNative(bool nativeVoice, string? preference, string build)
    {
        if (!nativeVoice) return false;
        var engine = preference?.Trim() ?? string.Empty;
        return !string.Equals(engine, Web, StringComparison.OrdinalIgnoreCase)
            && !string.Equals(engine, BuildTag(build), StringComparison.OrdinalIgnoreCase);
    }
    internal static string BuildTag(string build) => Native + ":" + (string.IsNullOrWhiteSpace(build) ? "0" : build.Trim());
    internal static bool ShouldLocalMute(bool native, bool speaker) => speaker && !native;
    internal static bool NativeSupported(bool record, bool aec) => !record && !aec;
    internal static bool ShouldHoldMuteUntilMicrophoneStopped(bool deafened, bool native) => deafened && native;
    internal static bool UsesCompatibleOpus(Uri host, Uri serverHost) => serverHost.IsLoopback || host.Port == serverHost.Port;
}

internal sealed class NativeJoinFailures
{
    internal int Count { get; private set; }
    internal bool Fail(bool native, bool shouldCount = true)
    {
        if (!PrivateCallVoicePolicy.ShouldHoldMuteUntilMicrophoneStopped(shouldCount, native)) return false;
        return ++Count >= PrivateCallVoicePolicy.FailureLimit;
    }
    internal void Success() => Count = 0;
    internal void Reset() => Count = 0;
}
