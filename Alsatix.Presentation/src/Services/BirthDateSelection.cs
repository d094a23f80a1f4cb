using System.Globalization;

namespace Alsatix.Presentation.Services;

/// <summary>
/// A birth date picked as three parts.  A part may be absent only until every part is
/// present — choosing a month or year that makes the day too large clears the day rather
/// than silently rolling it into the next month, so a selection is always a real date
/// once complete, and never reports an error just for arriving a part at a time.
/// </summary>
public sealed class BirthDateSelection
{
    public int? Day { get; private set; }

    public int? Month { get; private set; }

    public int? Year { get; private set; }

    /// <summary>Days in the selected month, or 31 while the month is still missing; a missing year counts as a leap year.</summary>
    public int DayCount => Month is int month
        ? DateTime.DaysInMonth(Year ?? 2000, month)
        : 31;

    /// <summary>The years offered: 120 years ago through today, newest first.</summary>
    public static int[] Years(DateOnly today) => Enumerable.Range(Math.Max(1, today.Year - 120), Math.Min(121, today.Year)).Reverse().ToArray();

    /// <summary>The twelve month names, always in the Gregorian calendar the domain uses.</summary>
    public static string[] MonthNames(CultureInfo culture)
    {
        var gregorian = (CultureInfo) culture.Clone();
        gregorian.DateTimeFormat.Calendar = new GregorianCalendar();
        return Enumerable.Range(1, 12).Select(gregorian.DateTimeFormat.GetMonthName).ToArray();
    }

    public void SelectDay(int? day)
    {
        if (day is int number && (number < 1 || number > DayCount))
        {
            throw new ArgumentOutOfRangeException(nameof(day));
        }

        Day = day;
    }

    public bool SelectMonth(int? month)
    {
        if (month is < 1 or > 12)
        {
            throw new ArgumentOutOfRangeException(nameof(month));
        }

        Month = month;
        return ClampDay();
    }

    public bool SelectYear(int? year)
    {
        if (year is < 1 or > 9999)
        {
            throw new ArgumentOutOfRangeException(nameof(year));
        }

        Year = year;
        return ClampDay();
    }

    /// <summary>True when the chosen day no longer exists and was cleared.</summary>
    private bool ClampDay()
    {
        if (Day is not int day || day <= DayCount)
        {
            return false;
        }

        Day = null;
        return true;
    }

    /// <summary>The completed date, as read by <see cref="BirthDateInput"/>.</summary>
    public bool TryRead(DateOnly today, out DateOnly birth, out string error) =>
        BirthDateInput.TryRead(
            Day?.ToString(CultureInfo.InvariantCulture),
            Month?.ToString(CultureInfo.InvariantCulture),
            Year?.ToString("0000", CultureInfo.InvariantCulture),
            today, out birth, out error);
}
