namespace Alsatix;

/// <summary>The client identity the account API receives with each social request.</summary>
public static class AccountApi
{
    public const string ClientHeader = "X-Lanromex-Client";
    public const string ClientName = "Alsatix";
    public const string ClientVersionHeader = "X-Lanromex-Version";
    public const string ClientProtocolHeader = "X-Lanromex-Protocol";
    public const string ClientFeaturesHeader = "X-Lanromex-Features";
    public const string ClientFeatures = "";
    public static string ClientVersion => Alsatix.Client.ClientBuild.Number.ToString(System.Globalization.CultureInfo.InvariantCulture);
}
