// Inert stand-in for the Windows App SDK / WinRT types that Alsatix.AccessibilityLab calls; nothing here runs on this machine.
namespace Windows.UI.Core;

public struct CorePhysicalKeyStatus
{
    public bool WasKeyDown { get; set; }
}

[Flags]
public enum CoreVirtualKeyStates
{
    None = 0,
    Down = 1,
}
