using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Alsatix.Localization;

namespace Alsatix.Tests.App.GamesA;

public class GamesAPracticeTests
{
    // Practice needs no server: point the app at a closed loopback port, never at the production address.
    [ModuleInitializer]
    internal static void Offline()
    {
        if (Environment.GetEnvironmentVariable("ALSATIX_SERVER") is null)
            Environment.SetEnvironmentVariable("ALSATIX_SERVER", "http://127.0.0.1:9/");
    }

    // Chess practice from the chess card: White moves e2-e4 and the bot answers with a Black piece on rank 5 or 6.
    // A square's label joins its file and rank with a hidden separator and ends a piece's with three hidden suffixes.
    [Fact]
    public void ChessPracticeBotAnswers()
    {
        var (s, k) = (om.apj.s(), om.apj.k() + om.apj.k() + om.apj.k());
        var screen = Play(L.Terms_Agree, L.Welcome_Guest, L.Games_Chess, L.GameEntry_ChessPractice, $"@e{s}2{k}", $"@e{s}4", "=", "=");
        Assert.Matches(new Regex($@"^\[\d+\] .*{Regex.Escape(L.Chess_BlackPiece + s)}[a-h]{Regex.Escape(s)}[56]{Regex.Escape(k)}$", RegexOptions.Multiline), Last(screen));
    }

    // Domino practice from the domino card opens the domino practice table, not chess.
    [Fact]
    public void DominoPracticeOpensTheDominoTable()
    {
        var screen = Play(L.Terms_Agree, L.Welcome_Guest, L.Games_Domino, L.GameEntry_DominoPractice);
        Assert.StartsWith($"\n# {L.DominoTable_PracticeTitle}", Last(screen));
    }

    // A new practice table opens; after leaving it, the entry page offers Resume, which reopens the saved table.
    [Theory]
    [InlineData("splendor")]
    [InlineData("scopa")]
    [InlineData("ninetynine")]
    [InlineData("farkle")]
    public void PracticeResumes(string game)
    {
        var (card, practice, resume, table) = game switch
        {
            "splendor" => (L.Games_Splendor, L.SplendorEntry_NewPractice, L.SplendorEntry_Resume, L.SplendorTable_Practice),
            "scopa" => (L.Games_Scopa, L.NinetyNineEntry_NewPractice, L.NinetyNineEntry_Resume, L.ScopaTable_Practice),
            "ninetynine" => (L.Games_NinetyNine, L.NinetyNineEntry_NewPractice, L.NinetyNineEntry_Resume, L.NinetyNineTable_Practice),
            _ => (L.Games_Farkle, L.FarkleEntry_NewPractice, L.FarkleEntry_Resume, L.FarkleTable_Practice),
        };
        var screen = Play(L.Terms_Agree, L.Welcome_Guest, card, practice, "=back", "=1", resume);
        Assert.Contains(table, Last(screen).Split('\n').Select(line => line.TrimEnd()));
    }

    private static string Last(string screen) => screen[screen.LastIndexOf("\n# ", StringComparison.Ordinal)..];

    private static string Play(params string[] steps)
    {
        var screen = new StringWriter();
        var output = TextWriter.Synchronized(screen);
        var data = Directory.CreateTempSubdirectory("labhost").FullName;
        try { Alsatix.LabHost.ConsoleHost.Run(new Steps(output, screen, steps), output, data); }
        finally { try { Directory.Delete(data, true); } catch (IOException) { } } // the app may still be writing diagnostics
        return screen.ToString();
    }

    /// <summary>Taps the last shown button with the next name ("@x": whose label ends with x); "=x" sends x as it is.</summary>
    private sealed class Steps(TextWriter output, StringWriter screen, string[] steps) : TextReader
    {
        private int _next;

        public override string? ReadLine()
        {
            if (_next == steps.Length) return "quit";
            var step = steps[_next++];
            if (step.StartsWith('=')) return step[1..];
            var pattern = step.StartsWith('@') ? $@"^\[(\d+)\] .*{Regex.Escape(step[1..])}\r?$" : $@"^\[(\d+)\] {Regex.Escape(step)}";
            for (var until = DateTime.UtcNow.AddSeconds(20); ; Thread.Sleep(100)) // the app may still be drawing the page
            {
                string shown;
                lock (output) shown = screen.ToString();
                if (Regex.Matches(shown, pattern, RegexOptions.Multiline).LastOrDefault() is { } tap) return tap.Groups[1].Value;
                if (DateTime.UtcNow > until) return "quit";
            }
        }
    }
}
