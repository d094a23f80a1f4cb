namespace Alsatix.AccessibilityLab;

/// <summary>Country codes of the lounge directory's quick country buttons.</summary>
public static class CouncilCountry
{
    public const string Chinese = "CN";
    public const string Uk = "GB";
    public const string Us = "US";
    public const string PuertoRico = "PR";
    public const string Mexico = "MX";
    public const string Brazil = "BR";
}
