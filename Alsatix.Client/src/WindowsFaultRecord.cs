using System.Text.RegularExpressions;

namespace Alsatix.Client;

// Witness for a native crash. A native-code exception in the Windows Event Log
// is Application Error 1000, whose engine emits properties in a fixed order:
//     [0]FaultingApplication [1]ver [2]stamp [3]FaultingModule [4]modver
//     [5]modstamp [6]ExceptionCode [7]FaultingOffset [8]report
// Reading module name (idx 3) and exception code (idx 6) reads the OS fields
// themselves, equal for every capture of the same defect.
public sealed record WindowsFaultRecord(string Module, string ModuleVersion, string Code, string Offset, string At)
{
    // The Application 1000 row's property order.
    private const int Application = 0, ModuleName = 3, Version = 4, ExceptionCode = 6, FaultOffset = 7;

    // The first Application 1000 in the xml whose [0] is <application> and
    // whose properties reach the faulting offset. Rows with fewer properties
    // are skipped rather than misread; with no match the result is null.
    public static WindowsFaultRecord Latest(string xml, string application)
    {
        foreach (Match ev in Regex.Matches(xml, @"<Event[ >].*?</Event>", RegexOptions.Singleline))
        {
            string[] data = Regex.Matches(ev.Value, @"<Data[^>]*>(.*?)</Data>")
                .Select(m => m.Groups[1].Value).ToArray();
            if (data.Length <= FaultOffset) continue;
            if (!string.Equals(data[0], application, StringComparison.OrdinalIgnoreCase)) continue;
            string at = Regex.Match(ev.Value, @"SystemTime='([^']+)'").Groups[1].Value;
            return new WindowsFaultRecord(data[ModuleName], data[Version], data[ExceptionCode], data[FaultOffset], at);
        }
        return null;
    }
}
