/*
 * Assembles a plain-text support export: a cleaned device header, a status line with the
 * snapshot's dropped and write-failure counts, the tail of each file named in Legacy, and then the
 * snapshot's journal lines. Each file is read on its own, so a file that fails leaves a one-line
 * note naming the exception type, and the export carries on with the next file.
 */
using System.IO;
using System.Text;
using Localization;

namespace Alsatix.Client;

/// <summary>Rebuilds the diagnostic export from the journal on disk so linked logs remain after the process ends.</summary>
public static class DiagnosticExport
{
    /// <summary>
    /// File names read in this order from the directory passed to Build. Each name gets its own
    /// section even when the file is absent.
    /// </summary>
    static readonly string[] Legacy =
    [
      B.A053(),
      B.A054(),
      B.A055(),
      B.A056(),
      B.A057(),
      B.A058(),
      B.A059()
    ];

    /// <summary>Builds the text export from the recent linked journal records.</summary>
    public static string Build(string directory, string deviceHeader, DiagnosticSnapshot snapshot)
    {
        var text = new StringBuilder(DiagnosticText.Clean(deviceHeader, 2048));
        text.AppendLine().AppendLine(B.A060());
        text.AppendLine($"{B.A061()}{DateTimeOffset.UtcNow.ToString(B.A086())}{B.A062()}{snapshot.Dropped}{B.A063()}{snapshot.WriteFailures}");
        text.AppendLine(B.A064());
        foreach (var name in Legacy)
        {
            text.AppendLine($"{B.A065()}{name}{B.A066()}");
            try
            {
                var path = Path.Combine(directory, name);
                if (!File.Exists(path))
                    text.AppendLine(B.A067());
                else
                {
                    // Sharing read, write and delete lets a writer keep appending to or rotating
                    // the file while it is read here.
                    using var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
                    var truncated = stream.Length > 262144;
                    // Only the last 262144 bytes (256 KiB) are read. The seek usually lands
                    // mid-line, so the partial first line is thrown away below.
                    if (truncated) { stream.Seek(-262144, SeekOrigin.End); text.AppendLine(B.A068()); }
                    using var reader = new StreamReader(stream); if (truncated) reader.ReadLine();
                    string? current;
                    while ((current = reader.ReadLine()) is not null)
                    {
                        // Files whose name starts with B.A069() keep only three kinds of line. The
                        // first starts with B.A070(). The second is over 25 characters and its
                        // first space-separated token parses as a date. The third has text before
                        // its first colon that ends with B.A071() and holds no whitespace, and
                        // only that prefix is kept.
                        if (name.StartsWith(B.A069(), StringComparison.Ordinal))
                        {
                            if (current.StartsWith(B.A070(), StringComparison.Ordinal)) text.AppendLine(DiagnosticText.Clean(current, 2048));
                            else if (current.Length > 25 && DateTimeOffset.TryParse(current.Split(' ')[0], out _)) text.AppendLine(DiagnosticText.Clean(current, 2048));
                            else
                            {
                                var colon = current.IndexOf(':');
                                var maybe = colon < 0 ? current : current[..colon];
                                if (maybe.EndsWith(B.A071(), StringComparison.Ordinal) &&
                                    !maybe.Any(char.IsWhiteSpace))
                                    text.AppendLine(DiagnosticText.Clean(maybe, 2048));
                            }
                        }
                        else text.AppendLine(DiagnosticText.Clean(current, 4096));
                    }
                }
            }
            catch (Exception e) { text.AppendLine(B.A072() + e.GetType().Name + B.A073()); }
        }
        text.AppendLine(B.A074());
        // Snapshot lines are appended as they are, without cleaning or a length cap.
        foreach (var line in snapshot.Lines) text.AppendLine(line);
        return text.ToString();
    }
}
