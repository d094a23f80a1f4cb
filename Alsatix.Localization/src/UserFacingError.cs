/*
 * Tags exceptions as user-facing by storing a private marker key in Exception.Data, then later
 * detects that tag.
 */
namespace Alsatix.Localization;

public static class UserFacingError
{
    private static readonly object Marker = new();
    public static InvalidOperationException Create(string message) =>
        Mark(new InvalidOperationException(message));
    public static T Mark<T>(T error) where T : Exception
    {
        error.Data[Marker] = true;
        return error;
    }
    /// <summary>
    /// A missing entry reads as null, so unmarked exceptions return false.
    /// </summary>
    public static bool IsKnown(Exception error) => error.Data[Marker] is true;
}

public static class CatalogVersion
{
    public const string Schema = "78a8697ffa52539bae90e20da2f5829746ed9ed1005d1da4ac24ab0ab3581b65";
}
