/*
 * Joins names into one localized spoken list.
 */
namespace Alsatix.Presentation.Services;

public static class SpokenList
{
	/// <summary>
	/// Blank names are dropped first. With two or more names, all but the last are joined with the
	/// separator and then paired with the last through And.
	/// </summary>
	public static string Join(IEnumerable<string> names) => names.Where(name => !string.IsNullOrWhiteSpace(name)).ToArray() switch
	{
		[] => string.Empty,
		[var name] => name,
		var many => Alsatix.Localization.L.Jackaroo_And(
			string.Join(Alsatix.Localization.L.Common_ListSeparator, many[..^1]),
			many[^1])
	};
}
