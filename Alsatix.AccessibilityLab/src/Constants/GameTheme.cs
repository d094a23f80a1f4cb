namespace Alsatix.AccessibilityLab;

/// <summary>Colours of the growth screens (tabs, tiles, progress bars) as hex, and the separator their notes use.</summary>
public static class GameTheme
{
    public const string AccentHex = "#FF6B6B";
    public const string GoldHex = "#F7C948";
    public const string GoldInkHex = "#7A5A00";
    public const string GoldSoftHex = "#FBE3A1";
    public const string GoldTintHex = "#FFF4D6";
    public const string MintHex = "#DDECE6";
    public const string TealHex = "#27272A";
    public const string Separator = " · ";
}
