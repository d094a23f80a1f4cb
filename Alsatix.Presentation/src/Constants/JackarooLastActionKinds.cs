namespace Alsatix.Presentation;

/// <summary>The kinds of a Jackaroo last action that carries no play (JackarooLastActionView.Kind).</summary>
public static class JackarooLastActionKinds
{
    public const string Discard = "discard";
    public const string Resigned = "resigned";
}
