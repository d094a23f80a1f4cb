namespace Alsatix.Presentation;

/// <summary>The kinds of a private message attachment (PrivateAttachment.Kind).</summary>
public static class PrivateMedia
{
    public const string Image = "image";
    public const string Voice = "voice";
}
