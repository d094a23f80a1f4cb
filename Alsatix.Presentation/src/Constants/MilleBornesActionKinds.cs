namespace Alsatix.Presentation;

/// <summary>A Mille Bornes last-action kind that no MilleBornesActionKind names (MilleBornesLastActionView.Kind).</summary>
public static class MilleBornesActionKinds
{
    public const string BlindDiscard = "BlindDiscard";
}
