using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Alsatix.Localization;

namespace Alsatix.Tests.App.Host;

public class LabHostTests
{
    // The app reads its server once per process: point it at a closed loopback port (the guest path needs no server).
    [ModuleInitializer]
    internal static void Offline()
    {
        if (Environment.GetEnvironmentVariable("ALSATIX_SERVER") is null)
            Environment.SetEnvironmentVariable("ALSATIX_SERVER", "http://127.0.0.1:9/");
    }

    [Fact]
    public void GuestPathReachesTheShell()
    {
        var screen = new StringWriter();
        var output = TextWriter.Synchronized(screen);
        var data = Directory.CreateTempSubdirectory("labhost").FullName;

        try { Alsatix.LabHost.ConsoleHost.Run(new Taps(output, screen, L.Terms_Agree, L.Welcome_Guest, $"tab: {L.Navigation_Profile}"), output, data); }
        finally { try { Directory.Delete(data, true); } catch (IOException) { } } // the app may still be writing diagnostics

        Assert.Contains($"tab: {L.Navigation_Profile} (open)", screen.ToString());
    }

    // Profile's "Sign in" opens the account page, which holds the credentials form (sign in or register) for a guest.
    [Fact]
    public void GuestSignInOpensTheCredentialsForm()
    {
        var screen = new StringWriter();
        var output = TextWriter.Synchronized(screen);
        var data = Directory.CreateTempSubdirectory("labhost").FullName;

        try { Alsatix.LabHost.ConsoleHost.Run(new Taps(output, screen, L.Terms_Agree, L.Welcome_Guest, $"tab: {L.Navigation_Profile}", L.Account_SignIn), output, data); }
        finally { try { Directory.Delete(data, true); } catch (IOException) { } }

        var shown = screen.ToString();
        Assert.Matches($@"(?m)^\[\d+\] {Regex.Escape(L.Account_Register)}$", shown[shown.LastIndexOf("\n# ", StringComparison.Ordinal)..]);
    }

    // The lobby's store tile shows its glyph, not the digit one.
    [Fact]
    public void LobbyStoreTileShowsItsGlyph()
    {
        var shown = Shown(L.Terms_Agree, L.Welcome_Guest);
        Assert.Matches(@"(?m)^\[\d+\] 𐇴$", shown[shown.LastIndexOf("\n# ", StringComparison.Ordinal)..]);
    }

    // Choosing four players on the race entry page names four players on its Play button.
    [Fact]
    public void RaceEntryPlayNamesThePlayerCount()
    {
        var shown = Shown(L.Terms_Agree, L.Welcome_Guest, L.Games_Ludo, L.RaceTable_Four);
        Assert.Matches($@"(?m)^\[\d+\] {Regex.Escape(L.MatchStart_Play + "\u00A0" + L.RaceTable_Four + "\u00A0")}", shown[shown.LastIndexOf("\n# ", StringComparison.Ordinal)..]);
    }

    private static string Shown(params string[] names)
    {
        var screen = new StringWriter();
        var output = TextWriter.Synchronized(screen);
        var data = Directory.CreateTempSubdirectory("labhost").FullName;
        try { Alsatix.LabHost.ConsoleHost.Run(new Taps(output, screen, names), output, data); }
        finally { try { Directory.Delete(data, true); } catch (IOException) { } }
        return screen.ToString();
    }

    /// <summary>Answers each prompt by tapping the button with the next name on the last screen shown, then quits.</summary>
    private sealed class Taps(TextWriter output, StringWriter screen, params string[] names) : TextReader
    {
        private int _next;

        public override string? ReadLine()
        {
            if (_next == names.Length) return "quit";
            var name = names[_next++];
            for (var until = DateTime.UtcNow.AddSeconds(20); ; Thread.Sleep(100)) // the app may still be drawing the page
            {
                string shown;
                lock (output) shown = screen.ToString();
                if (Regex.Matches(shown, $@"^\[(\d+)\] {Regex.Escape(name)}", RegexOptions.Multiline).LastOrDefault() is { } tap) return tap.Groups[1].Value;
                if (DateTime.UtcNow > until) return "quit";
            }
        }
    }
}
