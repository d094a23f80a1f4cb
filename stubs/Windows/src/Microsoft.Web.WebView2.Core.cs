// Inert stand-in for the Windows App SDK / WinRT types that Alsatix.AccessibilityLab calls; nothing here runs on this machine.
using Windows.Foundation;

namespace Microsoft.Web.WebView2.Core;

public class CoreWebView2
{
    public event TypedEventHandler<CoreWebView2, CoreWebView2PermissionRequestedEventArgs> PermissionRequested { add { } remove { } }

    public void PostWebMessageAsString(string webMessageAsString)
    {
    }
}

public class CoreWebView2PermissionRequestedEventArgs
{
    public CoreWebView2PermissionKind PermissionKind => CoreWebView2PermissionKind.UnknownPermission;
    public string Uri => "";
    public CoreWebView2PermissionState State { get; set; }
    public bool SavesInProfile { get; set; }
    public bool Handled { get; set; }
}

public enum CoreWebView2PermissionKind
{
    UnknownPermission,
    Microphone,
    Autoplay,
}

public enum CoreWebView2PermissionState
{
    Default,
    Allow,
    Deny,
}
