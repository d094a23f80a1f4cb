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

internal sealed class NativeCallMicrophone
{
    internal bool Wanted { get; private set; } = true;
    internal bool Deferred { get; private set; }
    internal bool UserMuted { get; private set; }
    internal bool ShowMuted => !Wanted;
    internal void Park(bool deferred) { Deferred = deferred; Wanted = !deferred && !UserMuted; }
    internal void Resume() => Wanted = !Deferred && !UserMuted;
    internal void User(bool wanted)
    {
        Wanted = wanted; UserMuted = !wanted; Deferred = false;
    }
    internal void Abort(bool deferred) { Wanted = false; Deferred = deferred; }
    internal void Stop() => Wanted = false;
    internal bool Defer() { var deferred = Deferred; Deferred = false; return deferred; }
    internal bool FinishEngine(bool autoMute)
    {
        if (autoMute && !UserMuted) Wanted = true;
        return autoMute && !UserMuted;
    }
    internal bool Requested(bool joined, bool deafened)
    {
        if (deafened && !joined) return false;
        if (deafened) { Wanted = false; return true; }
        User(!joined); return true;
    }
    internal void Enable() { Wanted = true; Deferred = false; UserMuted = false; }
}
