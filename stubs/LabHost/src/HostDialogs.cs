// Stand-in for the MAUI platform host (Windows/Android), which cannot run here: the platform's alert, action sheet and
// prompt, printed and answered from the next input line.
using System.Text;
using Microsoft.Maui.Controls.Internals;

namespace Alsatix.LabHost;

internal sealed class HostDialogs
{
    private readonly Queue<(string Question, Action<string> Answer)> _waiting = new();

    public bool Waiting
    {
        get { lock (_waiting) return _waiting.Count > 0; }
    }

    public string Question
    {
        get { lock (_waiting) return _waiting.TryPeek(out var dialog) ? dialog.Question : ""; }
    }

    public void Answer(string line)
    {
        (string, Action<string> Answer) dialog;
        lock (_waiting) dialog = _waiting.Dequeue();
        dialog.Answer(line);
    }

    public Task<bool> Alert(Page page, AlertArguments alert)
    {
        var answer = new TaskCompletionSource<bool>();
        string?[] choices = alert.Accept is null ? [alert.Cancel] : [alert.Accept, alert.Cancel];
        Ask(alert.Title, alert.Message, choices, line => answer.TrySetResult(alert.Accept is not null && line == "1"));
        return answer.Task;
    }

    public Task<string?> ActionSheet(Page page, ActionSheetArguments sheet)
    {
        var answer = new TaskCompletionSource<string?>();
        var choices = new[] { sheet.Destruction }.Concat(sheet.Buttons ?? []).Append(sheet.Cancel).Where(choice => !string.IsNullOrEmpty(choice)).ToArray();
        Ask(sheet.Title, null, choices, line => answer.TrySetResult(
            int.TryParse(line, out var number) && number >= 1 && number <= choices.Length ? choices[number - 1] : sheet.Cancel));
        return answer.Task;
    }

    public Task<string?> Prompt(Page page, PromptArguments prompt)
    {
        var answer = new TaskCompletionSource<string?>();
        Ask(prompt.Title, $"{prompt.Message} (type the answer, or back to cancel)", [], line => answer.TrySetResult(line == "back" ? null : line));
        return answer.Task;
    }

    private void Ask(string? title, string? message, string?[] choices, Action<string> answer)
    {
        var question = new StringBuilder();
        foreach (var line in new[] { title, message }.Where(line => !string.IsNullOrEmpty(line))) question.AppendLine($"! {line}");
        for (var i = 0; i < choices.Length; i++) question.AppendLine($"! [{i + 1}] {choices[i]}");
        lock (_waiting) _waiting.Enqueue((question.ToString(), answer));
    }
}
