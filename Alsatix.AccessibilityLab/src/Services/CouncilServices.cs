namespace Alsatix.AccessibilityLab.Services;

using System.Text.Json;
using Alsatix.Client;
using Alsatix.Presentation;
using Alsatix.Presentation.Services;
using Alsatix.Presentation.ViewModels;
using Alsatix.Contracts;
using Alsatix.Localization;

/// <summary>Composition for a remembered native council session.</summary>
public static class CouncilServices
{
    private static readonly ICouncilCommandStore Store = new SecureStore();


    /// <summary>Creates a council session view model over the shared connection.</summary>
    public static CouncilViewModel CreateViewModel() => new(
        OnlineServices.Current,
        Store,
        invoke => MainThread.BeginInvokeOnMainThread(invoke));

    /// <summary>Suspends council microphones.</summary>
    public static void SuspendMicrophones() =>
        MainThread.BeginInvokeOnMainThread(CouncilBackgroundSession.SuspendMicrophones);

    /// <summary>Changes external music when another role owns the radios.</summary>
    public static void SetAudioInterrupted(bool interrupted) =>
        MainThread.BeginInvokeOnMainThread(() => CouncilBackgroundSession.InterruptAll(interrupted));

    /// <summary>Stops remembered council audio after the task is removed.</summary>
    public static void StopAfterTaskRemoval() =>
        MainThread.BeginInvokeOnMainThread(CouncilBackgroundSession.StopAll);

    /// <summary>Microphones are stopped instead of silently resuming from the operating system.</summary>
    public static void ResumeAudio()
    {
    }

    private sealed class SecureStore : ICouncilCommandStore
    {
        private static string Key(Uri server, Guid actor) => "council-command-" +
            Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(
                System.Text.Encoding.UTF8.GetBytes(server.AbsoluteUri + "|" + actor)));

        public async Task<CouncilCommand?> ReadAsync(Uri server, Guid actor)
        {
            string? json = await SecureStorage.Default.GetAsync(Key(server, actor));
            return json is null ? null : JsonSerializer.Deserialize<CouncilCommand>(json)
                ?? throw UserFacingError.Create(L.SavedRequest_Lounge);
        }

        public Task WriteAsync(Uri server, Guid actor, CouncilCommand? command)
        {
            if (command is null) SecureStorage.Default.Remove(Key(server, actor));
            else return SecureStorage.Default.SetAsync(Key(server, actor), JsonSerializer.Serialize(command));
            return Task.CompletedTask;
        }
    }
}
