namespace Alsatix.AccessibilityLab.Services;

/// <summary>The system push channel of this device. This platform has none, so it hands out no token.</summary>
internal static class PushNotificationDevice
{
    internal static Task<string?> RegisterAsync() => Task.FromResult<string?>(null);
}
