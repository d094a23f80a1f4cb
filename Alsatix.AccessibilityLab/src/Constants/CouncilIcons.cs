namespace Alsatix.AccessibilityLab;

/// <summary>Automation ids of the council activity panels.</summary>
public static class CouncilIcons
{
    public const string EndPoll = "council-end-poll";
    public const string EndSinging = "council-end-singing";
    public const string JoinQueue = "council-join-queue";
    public const string LeaveQueue = "council-leave-queue";
    public const string NextSinger = "council-next-singer";
    public const string OpenSinging = "council-open-singing";
    public const string Pause = "council-pause";
    public const string PinTopic = "council-pin-topic";
    public const string Refresh = "council-refresh";
    public const string RemoveTopic = "council-remove-topic";
    public const string StartClock = "council-start-clock";
    public const string StartPoll = "council-start-poll";
    public const string StopClock = "council-stop-clock";
    public const string VotePrefix = "council-vote-";
}
