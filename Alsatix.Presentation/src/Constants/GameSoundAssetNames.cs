namespace Alsatix.Presentation;

/// <summary>How bundled sound assets are named: an ambient bed is the prefix, its name and the extension.</summary>
public static class GameSoundAssetNames
{
    public const string AmbienceAssetPrefix = "ambience_";
    public const string AudioExtension = ".wav";
}
