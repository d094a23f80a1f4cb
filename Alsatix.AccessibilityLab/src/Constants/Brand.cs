namespace Alsatix.AccessibilityLab;

/// <summary>Images, automation ids, colours and diagnostics words of the lounge directory.</summary>
public static class Brand
{
    public const string PngSuffix = ".png";
    public const string GuidFormat = "D";
    public const string TitleSeparator = " · ";
    public const string NumberSeparator = "_";
    public const string DiagnosticsCouncils = "councils";
    public const string DiagnosticsJoin = "join";
    public const string DiagnosticsJoined = "joined";
    public const string DiagnosticsVoice = "voice";
    public const string CouncilHeader = "council_header.png";
    public const string CouncilOnline = "council_online.png";
    public const string CouncilSearch = "council_search.png";
    public const string CouncilMore = "council_more.png";
    public const string CouncilEmpty = "council_empty.png";
    public const string OnlineSocialMenu = "people.png";
    public const string CouncilOnlineCapsule = "#99000000";
    public const string CouncilFeaturedChip = "#99000000";
    public const string CouncilTabPrefix = "CouncilTab_";
    public const string CouncilFilterPrefix = "CouncilFilter_";
    public const string CouncilCountryPrefix = "CouncilCountry_";
    public const string CouncilLifecyclePrefix = "CouncilLifecycle_";
    public const string CouncilOpenPrefix = "CouncilOpen_";
    public const string CouncilSearchToggle = "CouncilSearchToggle";
    public const string CouncilRetry = "CouncilRetry";
    public const string CouncilSignIn = "CouncilSignIn";
    public const string CouncilCreateTop = "CouncilCreateTop";
    public const string CouncilCreateEmpty = "CouncilCreateEmpty";
    public const string CouncilFoldersShortcut = "CouncilFoldersShortcut";
    public const string CouncilFriendsShortcut = "CouncilFriendsShortcut";
    public const string CouncilCountriesMore = "CouncilCountriesMore";
    public const string CouncilMoreLounges = "CouncilMoreLounges";
}
