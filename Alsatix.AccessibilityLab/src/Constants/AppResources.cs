namespace Alsatix.AccessibilityLab.Services;

/// <summary>Fixed words of the device diagnostics journal: areas, actions, levels and field names. Not shown in the app.</summary>
internal static class AppResources
{
    public const string DiagnosticsDirectory = "Diagnostics";
    public const string DiagnosticInformation = "info";
    public const string DiagnosticWarning = "warning";
    public const string DiagnosticApplicationScope = "app";
    public const string DiagnosticNavigationScope = "navigation";
    public const string DiagnosticResourcesScope = "resources";
    public const string DiagnosticCriticalResourcesScope = "resources.critical";
    public const string DiagnosticUserInterface = "ui";
    public const string DiagnosticStarted = "started";
    public const string DiagnosticConnectivityChanged = "connectivity-changed";
    public const string DiagnosticUnhandledFailure = "unhandled";
    public const string DiagnosticUnobservedTaskFailure = "unobserved-task";
    public const string DiagnosticPageOpened = "page-opened";
    public const string DiagnosticNetworkUnknown = "unknown";
    public const string DiagnosticNetworkUnavailable = "network-unavailable";
    public const string DiagnosticResourceRecordFailed = "resources-failed";
    public const string DiagnosticResourceSample = "sample";
    public const string DiagnosticLowMemoryWarning = "low-memory";
    public const string DiagnosticExportRequested = "export-requested";
    public const string DiagnosticExportFailed = "export-failed";
    public const string DiagnosticExportFileName = "alsatix-diagnostics.txt";
    public const string DiagnosticSnapshotFailed = "snapshot failed: ";
    public const string DiagnosticSnapshotFailedSuffix = "";
    public const string DiagnosticVersionField = "diagnosticsVersion";
    public const string DiagnosticApplicationVersionField = "appVersion";
    public const string DiagnosticPlatformField = "platform";
    public const string DiagnosticSystemVersionField = "systemVersion";
    public const string DiagnosticModelField = "model";
    public const string DiagnosticManufacturerField = "manufacturer";
    public const string DiagnosticPageField = "page";
    public const string DiagnosticNetworkField = "network";
    public const string DiagnosticConnectionField = "connection";
    public const string DiagnosticManagedMemoryField = "managedMemory";
    public const string DiagnosticSessionActiveField = "sessionActive";
    public const string DiagnosticExceptionField = "exception";
    public const string DiagnosticManagedReservedField = "managedMb";
    public const string DiagnosticProcessPrivateField = "processPrivateMb";
    public const string DiagnosticProcessWorkingField = "processWorkingMb";
    public const string DiagnosticProcessHandlesField = "processHandles";
    public const string DiagnosticDeviceAvailableField = "deviceAvailableMb";
    public const string DiagnosticDeviceTotalField = "deviceTotalMb";
    public const string DiagnosticDeviceLoadField = "deviceLoad";
    public const string DiagnosticCommitAvailableField = "commitAvailableMb";
    public const string DiagnosticApplicationDataAvailableField = "appDataAvailableMb";
    public const string DiagnosticLabAppVersion = "app ";
    public const string DiagnosticBuildField = " build ";
    public const string DiagnosticLabVersionField = " diagnostics ";
    public const string DiagnosticLabPlatform = " | ";
    public const string DiagnosticLabSystem = " ";
    public const string DiagnosticLabAppServer = " | session ";
}
