/*
 * Immutable records carry invite, card-play and action data between client and server through
 * System.Text.Json, and a static check matches rule-version strings against the supported set.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Alsatix.Contracts
{
    public sealed record InviteSummary(long Code, string Link, GrowthReward Reward, int MatchesRequired, int MonthlyLimit, int RewardedThisMonth, bool CanEnterCode, IReadOnlyList<InviteFriendView> Friends);

    /// <summary>
    /// Deserialization throws if the JSON has any property besides Code, so extra fields are
    /// rejected, not dropped.
    /// </summary>
    [JsonUnmappedMemberHandling(JsonUnmappedMemberHandling.Disallow)]
    public sealed record AcceptInvite(string Code);

    public sealed record InviteAcceptResult(string Code)
    {
        /// <summary>
        /// Kept out of the JSON and derived from Code alone: any value other than exactly
        /// "Accepted" reads as false.
        /// </summary>
        [JsonIgnore]
        public bool IsAccepted => Code == "Accepted";
    }

    public static class OnlineJackarooRules
    {
        public const string BasicVersion = "jackaroo-basic-teams-v1";
        public const string BasicQuickVersion = "jackaroo-basic-quick-teams-v1";
        public const string ComplexVersion = "jackaroo-complex-teams-v1";
        public const string ComplexQuickVersion = "jackaroo-complex-quick-teams-v1";
        public const string DuelVersion = "jackaroo-duel-v1";

        /// <summary>
        /// Exact, case-sensitive match against the five constants; null or unknown strings return
        /// false.
        /// </summary>
        public static bool Supports(string version)
        {
            return version == BasicVersion
                || version == BasicQuickVersion
                || version == ComplexVersion
                || version == ComplexQuickVersion
                || version == DuelVersion;
        }
    }

    public sealed record JackarooPlay(int CardId, JackarooPlayKind Kind, int Token = -1, int Steps = 0, int OtherToken = -1, int OtherSteps = 0, bool UseShortcut = false, bool OtherUseShortcut = false);

    /// <summary>
    /// When no Play is passed, it defaults to null.
    /// </summary>
    public sealed record JackarooAction(JackarooActionKind Kind, JackarooPlay Play = null!);

}
