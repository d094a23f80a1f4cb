namespace Alsatix.Presentation;

/// <summary>The people lists of a council room (CouncilViewModel.ReadPeopleAsync kind).</summary>
public static class CouncilPeopleKinds
{
    public const string Present = "present";
    public const string Registered = "registered";
    public const string Banned = "banned";
}
