/*
 * Reports Windows microphone consent as a MAUI PermissionStatus and asks for it when no decision
 * exists yet. GetStatusAsync reads the audio-capture access status without prompting.
 * CheckOrRequestAsync returns that status when it is already Granted or Denied. Otherwise it
 * initializes a short-lived audio-only capture, so success becomes Granted and an access refusal
 * becomes Denied.
 */
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using System;
using System.Threading;
using System.Threading.Tasks;
using Alsatix.Client;
using Alsatix.Presentation;

namespace Alsatix.AccessibilityLab.Services;

internal static class MicrophoneAccess
{
    /// <summary>
    /// Single-slot gate that makes concurrent CheckOrRequestAsync calls run one at a time, so their
    /// capture attempts never overlap.
    /// </summary>
    private static readonly SemaphoreSlim Gate = new(1, 1);

    internal static Task<PermissionStatus> GetStatusAsync()
    {
        try
        {
            var access = Windows.Devices.Enumeration.DeviceAccessInformation
                .CreateFromDeviceClass(Windows.Devices.Enumeration.DeviceClass.AudioCapture);
            // Allowed maps to Granted and both denial kinds map to Denied; any other status stays
            // Unknown, which lets CheckOrRequestAsync go on to attempt capture.
            return Task.FromResult(access.CurrentStatus switch
            {
                Windows.Devices.Enumeration.DeviceAccessStatus.Allowed => PermissionStatus.Granted,
                Windows.Devices.Enumeration.DeviceAccessStatus.DeniedBySystem
                    or Windows.Devices.Enumeration.DeviceAccessStatus.DeniedByUser => PermissionStatus.Denied,
                _ => PermissionStatus.Unknown
            });
        }
        catch (Exception ex)
        {
            DeviceDiagnostics.Fault("Microphone.DeviceAccessStatus", ex);
            return Task.FromResult(PermissionStatus.Unknown);
        }
    }

    internal static async Task<PermissionStatus> CheckOrRequestAsync()
    {
        await Gate.WaitAsync();
        try
        {
            var status = await GetStatusAsync();
            if (status is PermissionStatus.Denied or PermissionStatus.Granted)
                return status;

            // The capture only serves to obtain and observe the consent decision; the using
            // declaration disposes it when the method returns.
            using var capture = new Windows.Media.Capture.MediaCapture();
            await capture.InitializeAsync(new Windows.Media.Capture.MediaCaptureInitializationSettings
            {
                StreamingCaptureMode = Windows.Media.Capture.StreamingCaptureMode.Audio
            });
            return PermissionStatus.Granted;
        }
        catch (UnauthorizedAccessException)
        {
            return PermissionStatus.Denied;
        }
        catch (Exception ex)
        {
            DeviceDiagnostics.Fault("Microphone.Request", ex);
            return PermissionStatus.Unknown;
        }
        finally
        {
            // Released in finally so a failed request does not leave the gate held and block later
            // callers.
            Gate.Release();
        }
    }
}
