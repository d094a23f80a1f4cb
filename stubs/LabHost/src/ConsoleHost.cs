// Stand-in for the MAUI platform host (Windows/Android), which cannot run here. It does the host's part and no more:
// supplies what plain net10.0 MAUI leaves unimplemented (dispatcher, device services, dialogs), opens the app's own
// window from MauiProgram.CreateMauiApp(), and shows the current page as text. Input, one line at a time: a number
// taps that button (or toggles that switch or check box, checks that radio button, taps that view), "type N text" fills
// entry N, "pick N K" chooses item K of picker N, "set N value" moves slider N, "back" goes back, "quit" ends.
// It adds nothing to the app.
using System.Globalization;
using Alsatix.AccessibilityLab;

namespace Alsatix.LabHost;

public sealed class ConsoleHost
{
    private static readonly TimeSpan Quiet = TimeSpan.FromMilliseconds(300);
    private static readonly TimeSpan Patience = TimeSpan.FromSeconds(10);
    private static readonly object OneApp = new();

    private readonly TextReader _input;
    private readonly TextWriter _output;
    private readonly HostLoop _loop = new();
    private readonly HostDialogs _dialogs;
    private readonly List<string> _said = [];
    private IMauiContext _context = null!;
    private Window _window = null!;
    private Screen _shown = new();
    private string? _lastShown;

    private ConsoleHost(TextReader input, TextWriter output)
    {
        _input = input;
        _output = TextWriter.Synchronized(output);
        _dialogs = new HostDialogs();
        _loop.Faulted += Fault;
    }

    /// <summary>Runs the app until "quit" or the end of <paramref name="input"/>; settings live under <paramref name="data"/>.</summary>
    public static void Run(TextReader input, TextWriter output, string? data = null)
    {
        data ??= Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "Alsatix.LabHost");
        Directory.CreateDirectory(data);
        // MAUI keeps one application, dispatcher and set of device services per process: one run at a time.
        lock (OneApp)
        {
            var previous = SynchronizationContext.Current;
            var host = new ConsoleHost(input, output);
            SynchronizationContext.SetSynchronizationContext(host._loop);
            try { host.Run(data); }
            finally { SynchronizationContext.SetSynchronizationContext(previous); }
        }
    }

    private void Run(string data)
    {
        DispatcherProvider.SetCurrent(_loop);
        HostEssentials.Install(_loop, data, Print, text => { lock (_said) _said.Add(text); });
        using var app = MauiProgram.CreateMauiApp();
        _context = new MauiContext(new HostServices(app.Services, _dialogs));
        var application = app.Services.GetRequiredService<IApplication>();
        _window = (Window)application.CreateWindow(new ActivationState(_context));
        _window.Handler = new HostHandler(_context);
        IWindow window = _window;
        window.Created();
        window.Activated();
        Settle();
        Render(true);
        while (Read() is { } line && line.Trim() != "quit")
        {
            Handle(line.Trim());
            Settle();
            Render(true);
        }
        window.Deactivated();
        window.Stopped();
        window.Destroying();
    }

    private void Handle(string line)
    {
        try
        {
            if (_dialogs.Waiting) _dialogs.Answer(line);
            else if (line == "back") { if (!((IWindow)_window).BackButtonClicked()) Print("(back) nothing to go back to"); }
            else if (int.TryParse(line, out var button)) { if (!_shown.Tap(button)) Print($"(no button {button})"); }
            else if (line.Split(' ', 3) is ["type", var number, ..] parts && int.TryParse(number, out var entry))
            {
                if (!_shown.Type(entry, parts.Length > 2 ? parts[2] : "")) Print($"(no entry {entry})");
            }
            else if (line.Split(' ') is ["pick", var pickerText, var itemText] && int.TryParse(pickerText, out var picker) && int.TryParse(itemText, out var item))
            {
                if (!_shown.Pick(picker, item)) Print($"(no picker {picker} item {item})");
            }
            else if (line.Split(' ') is ["set", var sliderText, var valueText] && int.TryParse(sliderText, out var slider) && double.TryParse(valueText, CultureInfo.InvariantCulture, out var value))
            {
                if (!_shown.Set(slider, value)) Print($"(no slider {slider})");
            }
            else Print("(a button number, type N text, pick N K, set N value, back or quit)");
        }
        catch (Exception error) { Fault(error); }
    }

    /// <summary>Runs the app's posted work until it has been quiet for a moment.</summary>
    private void Settle()
    {
        var end = DateTime.UtcNow + Patience;
        do Attach();
        while (DateTime.UtcNow < end && _loop.RunOne(Quiet));
        Attach();
    }

    /// <summary>Waits for a line while the app's work goes on, showing the page again whenever it changes.</summary>
    private string? Read()
    {
        var read = Task.Run(_input.ReadLine);
        var busy = false;
        while (!read.IsCompleted)
        {
            if (_loop.RunOne(TimeSpan.FromMilliseconds(100))) { busy = true; Attach(); }
            else if (busy) { busy = false; Render(false); }
        }
        return read.Result;
    }

    /// <summary>Gives the window's page and the page on show a (blank) platform handler, as a platform does when it shows them;
    /// MAUI raises a page's dialogs only once it has one.</summary>
    private void Attach()
    {
        foreach (var page in new[] { _window.Page, _window.Page?.Navigation.ModalStack.LastOrDefault(), Screen.Shown(_window) })
            if (page is { Handler: null }) page.Handler = new HostHandler(_context);
    }

    private void Render(bool always)
    {
        var screen = Screen.Read(_window);
        string[] said;
        lock (_said) { said = [.. _said]; _said.Clear(); }
        var shown = screen.Text + _dialogs.Question;
        if (!always && shown == _lastShown && said.Length == 0) return;
        _shown = screen;
        _lastShown = shown;
        var text = new System.Text.StringBuilder().AppendLine().Append(screen.Text);
        foreach (var line in said) text.AppendLine($"(said) {line}");
        text.Append(_dialogs.Question);
        _output.Write(text.ToString());
        _output.Flush();
    }

    private void Fault(Exception error) => Print($"(fault) {error.GetType().Name}: {error.Message.Split('\n')[0]}");

    private void Print(string line)
    {
        _output.WriteLine(line);
        _output.Flush();
    }
}
