/*
 * Turns a country code into a display name and builds a profile label from a name and that
 * country. Listed Arab countries use a fixed Arabic table, and other codes fall back to the
 * runtime's region data.
 */
using System;
using System.Globalization;

namespace Alsatix.Contracts;

public static class PlayerIdentity
{
    /// <summary>
    /// Null or empty codes yield an empty string rather than reaching RegionInfo.
    /// </summary>
    public static string Country(string code) => code switch
    {
        null or "" => "",
        "IQ" => "العراق",
        "SA" => "السعودية",
        "KW" => "الكويت",
        "EG" => "مصر",
        "DZ" => "الجزائر",
        "LY" => "ليبيا",
        "AE" => "الإمارات",
        "JO" => "الأردن",
        "LB" => "لبنان",
        "MA" => "المغرب",
        "TN" => "تونس",
        "SY" => "سوريا",
        "YE" => "اليمن",
        "OM" => "عُمان",
        "BH" => "البحرين",
        "QA" => "قطر",
        "SD" => "السودان",
        "PS" => "فلسطين",
        _ => RegionName(code)
    };

    private static string RegionName(string code)
    {
        // RegionInfo throws ArgumentException for unknown codes, so an unrecognized code looks the
        // same as a missing one. DisplayName follows the current UI culture, not Arabic.
        try { return new RegionInfo(code).DisplayName; } catch (ArgumentException) { return ""; }
    }

    // One readable label for profiles without exposing account identifiers.
    public static string Label(string name, string country)
    {
        // A blank name returns null, not an empty label.
        if (string.IsNullOrWhiteSpace(name)) return null;
        var country2 = Country(country);
        // For example, "Ali" with "IQ" gives "Ali · العراق", while an unknown country gives just
        // "Ali".
        return string.IsNullOrEmpty(country2) ? name : name + " · " + country2;
    }
}
