namespace Alsatix.Client;

// A signed native update artifact. The feed, not the client, decides whether a
// package may repair a trusted-build-N installation in place; the package
// itself names the only build it is allowed to repair.
public sealed record WindowsUpdatePackage(string Url, long Bytes, string Sha256, int FromBuild = 0);
