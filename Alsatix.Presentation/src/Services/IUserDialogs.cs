namespace Alsatix.Presentation.Services;

/// <summary>Dialogs allowing a view model to remain independent of the user interface.</summary>
public interface IUserDialogs
{
    /// <summary>Confirms an action.</summary>
    Task<bool> ConfirmAsync(string title, string message, string accept, string cancel);
    /// <summary>Presents a choice of alternatives.</summary>
    Task<string?> ChooseAsync(string title, string cancel, params string[] choices);
    /// <summary>Displays information.</summary>
    Task AlertAsync(string title, string message, string close);
}
