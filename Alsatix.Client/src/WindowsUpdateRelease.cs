using System.Linq;

namespace Alsatix.Client;

// One authenticated public release. A registered installation uses its exact
// delta when the release carries one and the full installer otherwise; any
// other installation gets the full installer.
public sealed record WindowsUpdateRelease(
    int Build,
    string Version,
    WindowsUpdatePackage Installer,
    IReadOnlyList<WindowsUpdatePackage> Patches)
{
    public WindowsUpdatePackage Select(int installedBuild, bool registeredInstallation) =>
        registeredInstallation
            ? Patches.FirstOrDefault(package => package.FromBuild == installedBuild) ?? Installer
            : Installer;
}
