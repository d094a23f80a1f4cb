/*
 * Supplies two settlement strings, each produced by calling an L member with fixed numeric
 * arguments.
 */
using Alsatix.Localization;
using Alsatix.Contracts;
using Alsatix.Client;

namespace Alsatix.Presentation.Services;

public static class GiftText
{
    public static string Settlement => L.Gift_Settlement(55, 45);
    public static string CouncilSettlement => L.Gift_CouncilSettlement(
        45,
        15,
        40,
        55);
}
