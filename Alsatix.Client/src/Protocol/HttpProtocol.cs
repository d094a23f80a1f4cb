namespace Alsatix.Client;

public static class AlsatixHeaders
{
    public const string Contract = "X-Lanromex-Contract";
    public const string Platform = "X-Lanromex-Platform";
    public const string Language = "X-Lanromex-Language";
    public const string App = "X-Lanromex-App";
}

public static class PublicApi
{
    public const string Route = "/api";
}

public static class GrowthDeviceAttestation
{
    public const string SchemeHeader = "X-Lanromex-Attestation";
}
