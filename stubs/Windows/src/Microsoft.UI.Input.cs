// Inert stand-in for the Windows App SDK / WinRT types that Alsatix.AccessibilityLab calls; nothing here runs on this machine.
using Windows.System;
using Windows.UI.Core;

namespace Microsoft.UI.Input;

public static class InputKeyboardSource
{
    public static CoreVirtualKeyStates GetKeyStateForCurrentThread(VirtualKey virtualKey) => CoreVirtualKeyStates.None;
}
