/*
 * Thin wrappers that forward member mic-state and mute-suffix text to `CouncilDisplayText`.
 */
using Alsatix.Contracts;
using Alsatix.Presentation.ViewModels;

namespace Alsatix.AccessibilityLab.Controls;

internal static class CouncilMuteText
{
    public static string MicState(CouncilMember member) => CouncilDisplayText.MicState(member);
    public static string MuteSuffix(CouncilMember member) => CouncilDisplayText.MuteSuffix(member);
}
