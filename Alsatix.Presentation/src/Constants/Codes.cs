namespace Alsatix.Presentation;

/// <summary>Server error and outcome codes the growth screen tells apart (command, rewarded-ad ticket and moment results).</summary>
public static class Codes
{
    public const string DeviceClaimed = "device-claimed";
    public const string Integrity = "device-integrity-failed";
    public const string GiftFirstRechargeRequired = "gift-credit-locked";
    public const string GiftCatalogUnavailable = "gift-credits-frozen";
    public const string NotAuthorized = "not_authorized";
    public const string AdLimit = "ad-limit";
    public const string NotFound = "NotFound";
    public const string DestinationSafety = "DestinationSafety";
    public const string StoryLimit = "StoryLimit";
    public const string StoryMedia = "StoryMedia";
}
