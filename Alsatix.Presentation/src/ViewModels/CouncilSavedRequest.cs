/*
 * Maps a saved action whose request reply was lost to the step offered when its form is reopened
 * from the device. The step depends only on the action kind. Alongside it, a note record carries
 * the saved and attempted actions, whether they named the same salon, their age and the retry's
 * result. The note counts the retry as refused when that result is either the refused or the
 * rejected constant.
 */
namespace Alsatix.Presentation.ViewModels;

using Alsatix.Contracts;

/// <summary>The safe action to offer when reopening a form restored from the device.</summary>
public static class CouncilSavedRequest
{
    /// <summary>Chooses how to reopen a saved form whose request reply was lost.</summary>
    /// <returns>The action state to open.</returns>
    public static CouncilSavedRequestStep BeforeEntry(CouncilAction saved)
    {
        // Enter, RequestSeat, ActivityStart and ImposterDescribe map to Replace, and the nine other
        // listed actions map to Resend. Any action not listed, including a new enum member, falls
        // to Check. For example, MediaPause yields Resend.
        var step = saved switch
        {
            CouncilAction.Enter or CouncilAction.RequestSeat or CouncilAction.ActivityStart or
            CouncilAction.ImposterDescribe => CouncilSavedRequestStep.Replace,
            CouncilAction.Leave or CouncilAction.AnswerSeatInvite or CouncilAction.RemoveMember or CouncilAction.MediaPlay or
            CouncilAction.MediaPause or CouncilAction.MediaReplace or CouncilAction.ActivityCommit or
            CouncilAction.ImposterStart or CouncilAction.ImposterSelect => CouncilSavedRequestStep.Resend,
            _ => CouncilSavedRequestStep.Check,
        };
        return step;
    }
}

/// <summary>A sanitized retry confidence note for a visit-factory action.</summary>
/// <param name="Saved">Action persistably owned by this device.</param>
/// <param name="Attempted">Action whose result was lost.</param>
/// <param name="SameSalon">Whether both actions named the same salon id.</param>
/// <param name="Age">Elapsed time between the local sends, when both retained a start time.</param>
/// <param name="Result">Result recorded by the actual retry.</param>
/// <param name="Outcome">Error category recorded by the actual retry.</param>
public sealed record CouncilSavedRequestNote(
    CouncilAction Saved,
    CouncilAction Attempted,
    bool SameSalon,
    TimeSpan? Age,
    string Result,
    string? Outcome = null)
{
    /// <summary>Whether the retry observed a definite server rejection.</summary>
    public bool Refused => Result is CouncilAttemptResults.Refused or CouncilAttemptResults.Rejected;
}
