/*
 * Turns three free-text birth-date fields into a checked date and an error text, and converts
 * dates to and from one fixed stored form. TryRead reports only the first failing check, while
 * TryRestore and Store share the format from om.apj.bn(), so a stored date reads back while it
 * stays in the accepted age range.
 */
using System.Globalization;
using Alsatix.Localization;

namespace Alsatix.Presentation.Services;

/// <summary>Optional exact birthday for the existing under-18 enforcement.</summary>
public static class BirthDateInput {
    public static bool TryRead(string day, string month, string year, System.DateOnly today, out System.DateOnly birth, out string error) {
        birth = default;
        error = om.apj.k();
        // Missing fields are reported before malformed ones, and the day before the month, and the
        // month before the year.
        if (string.IsNullOrWhiteSpace(day)) error = L.Onboarding_BirthDate_MissingDay;
        else if (string.IsNullOrWhiteSpace(month)) error = L.Onboarding_BirthDate_MissingMonth;
        else if (string.IsNullOrWhiteSpace(year)) error = L.Onboarding_BirthDate_MissingYear;
        else if (!TryNumber(day, 1, 2, out int d) || d is < 1 or > 31) error = L.Onboarding_BirthDate_InvalidDay;
        else if (!TryNumber(month, 1, 2, out int m) || m is < 1 or > 12) error = L.Onboarding_BirthDate_InvalidMonth;
        else if (!TryNumber(year, 4, 4, out int y) || y < 1) error = L.Onboarding_BirthDate_InvalidYear;
        else if (d > System.DateTime.DaysInMonth(y, m)) error = L.Onboarding_BirthDate_InvalidDate;
        else {
            // Reached only after the DaysInMonth check, so this constructor cannot throw; day 29
            // of month 2 in a non-leap year stops one branch earlier.
            System.DateOnly value = new(y, m, d);
            // An exact 18th birthday passes, since only dates later than today minus 18 years
            // count as underage.
            if (value > today) error = L.Onboarding_BirthDate_Future;
            else if (value < today.AddYears(-120)) error = L.Onboarding_BirthDate_TooOld;
            else if (value > today.AddYears(-18)) error = L.Onboarding_BirthDate_Underage;
            else { birth = value; return true; }
        }
        return false;
    }

    public static bool TryRestore(string? value, System.DateOnly today, out System.DateOnly birth)
        => System.DateOnly.TryParseExact(value, om.apj.bn(), CultureInfo.InvariantCulture, DateTimeStyles.None, out birth)
            && birth >= today.AddYears(-120) && birth <= today.AddYears(-18);

    public static string Store(System.DateOnly birth) => birth.ToString(om.apj.bn(), CultureInfo.InvariantCulture);

    private static bool TryNumber(string value, int min, int max, out int result) {
        result = 0;
        value = value.Trim();
        if (value.Length < min || value.Length > max) return false;
        foreach (char c in value) {
            // Western, Arabic-Indic and Extended Arabic-Indic digits all map to 0–9, so "1٩" reads
            // as 19; leading zeros are allowed.
            int digit = c switch { >= '0' and <= '9' => c - '0', >= '\u0660' and <= '\u0669' => c - '\u0660', >= '\u06F0' and <= '\u06F9' => c - '\u06F0', _ => -1 };
            if (digit < 0) return false;
            result = result * 10 + digit;
        }
        return true;
    }
}
