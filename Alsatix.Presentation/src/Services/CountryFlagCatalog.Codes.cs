namespace Alsatix.Presentation.Services;

public static partial class CountryFlagCatalog
{
    private const string CodeList = "IQ SA KW EG DZ LY AE JO LB MA TN SY YE OM BH QA SD PS";
    private const string PathPrefix = "flag_";
    private const string PathSuffix = ".svg";
}
