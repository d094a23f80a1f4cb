// Inert stand-in for the Windows App SDK / WinRT types that Alsatix.AccessibilityLab calls; nothing here runs on this machine.
namespace Windows.Devices.Enumeration;

public sealed class DeviceAccessInformation
{
    public DeviceAccessStatus CurrentStatus => DeviceAccessStatus.Unspecified;

    public static DeviceAccessInformation CreateFromDeviceClass(DeviceClass deviceClass) => new();
}

public enum DeviceClass
{
    All,
    AudioCapture,
}

public enum DeviceAccessStatus
{
    Unspecified,
    Allowed,
    DeniedByUser,
    DeniedBySystem,
}
