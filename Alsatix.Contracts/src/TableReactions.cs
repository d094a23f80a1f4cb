/*
 * Holds the table quick-message vocabulary: eight plain reaction codes and four joy codes.
 * Supports accepts a code found in either list and delegates the joy check to RequiresJoy.
 */
namespace Alsatix.Contracts;

/// <summary>Shared quick-message vocabulary and versioning.</summary>
public static class TableReactions
{
    public const int ProtocolVersion = 1;
    /// <summary>
    /// The lists below repeat these values as literals, so a changed constant must also be changed
    /// there.
    /// </summary>
    public const string Hello = "hello", Smile = "smile", Laugh = "laugh", Clap = "clap", Heart = "heart", Wow = "wow",
        Thanks = "thanks", GoodLuck = "goodluck", Cheer = "cheer", Trophy = "trophy", Coffee = "coffee", Flower = "flower";
    /// <summary>Plain reaction codes.</summary>
    public static IReadOnlyList<string> Codes { get; } = Array.AsReadOnly(new[]
    {
        "hello",
        "smile",
        "laugh",
        "clap",
        "heart",
        "wow",
        "thanks",
        "goodluck"
    });

    /// <summary>Reaction codes that require joy.</summary>
    public static IReadOnlyList<string> JoyCodes { get; } = Array.AsReadOnly(new[]
    {
        "cheer",
        "trophy",
        "coffee",
        "flower"
    });

    /// <summary>
    /// Null gives false, and matching is ordinal, so "Cheer" is not a joy code.
    /// </summary>
    public static bool RequiresJoy(string? code)
        => code is not null && JoyCodes.Contains(code, StringComparer.Ordinal);

    public static bool Supports(string? code)
        => code is not null && (Codes.Contains(code, StringComparer.Ordinal)
            || RequiresJoy(code));
}
