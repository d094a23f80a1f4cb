namespace Alsatix.AccessibilityLab;

/// <summary>Paint (hex) of the drawn table pieces: domino bone and ivory, pips by value, pins and card suits.</summary>
public static class MatchMaterials
{
    public const string Bone = "#F4EEDC";
    public const string BoneShade = "#C9BFA4";
    public const string Ivory = "#FFF8E8";
    public const string IvoryShade = "#E6DCC3";
    public const string Edge = "#8A7F66";
    public const string Shadow = "#000000";
    public const string DropShadow = "#1A1208";
    public const string Divider = "#5C5442";
    public const string Pin = "#B8913A";
    public const string PinHighlight = "#F3E3C3";
    public const string Pip0 = "#1F1F1F";
    public const string Pip1 = "#1F4FA3";
    public const string Pip2 = "#2E7D32";
    public const string Pip3 = "#B71C1C";
    public const string Pip4 = "#6A1B9A";
    public const string Pip5 = "#E65100";
    public const string Red = "#C62828";
    public const string Black = "#1F1F1F";
}
