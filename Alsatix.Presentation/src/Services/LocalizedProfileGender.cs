namespace Alsatix.Presentation.Services;

/// <summary>
/// Translates the stable profile gender codes, which travel on ordinary player
/// and profile contracts together with rank and league, into display text.
/// </summary>
public static class LocalizedProfileGender
{
	/// <summary>
	/// Returns a localized value. A player who has not chosen a value is a
	/// normal case and reads as unspecified; the code is never shown, also when
	/// it is unrecognized.
	/// </summary>
	public static string Label(string? value) => value switch
	{
		Alsatix.Contracts.ProfileGender.Male => Alsatix.Localization.L.Profile_Gender_Male,
		Alsatix.Contracts.ProfileGender.Female => Alsatix.Localization.L.Profile_Gender_Female,
		_ => Alsatix.Localization.L.Profile_Gender_Unspecified
	};

	/// <summary>The longer accessibility text associated with <see cref="Label" />.</summary>
	public static string? Description(string? value) => Alsatix.Contracts.ProfileGender.IsSelected(value)
		? Alsatix.Localization.L.Profile_Gender_Description(Label(value))
		: null;
}
