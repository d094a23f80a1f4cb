/*
 * Produces localized text for Mille Bornes cards and a player's road state. Card gives each card
 * kind its localized name and falls back to an unknown label. PlayerState reuses Card for hazards
 * and safeties and joins its distance, start, hazard, limit and safety labels with the localized
 * list separator.
 */
namespace Alsatix.Presentation.Services;

using Alsatix.Contracts;
using Alsatix.Localization;

public static class MilleBornesText
{
    public static string Card(MilleBornesCardKind kind) => kind switch
    {
        MilleBornesCardKind.Distance25 => L.Mille_Card_Distance25,
        MilleBornesCardKind.Distance50 => L.Mille_Card_Distance50,
        MilleBornesCardKind.Distance75 => L.Mille_Card_Distance75,
        MilleBornesCardKind.Distance100 => L.Mille_Card_Distance100,
        MilleBornesCardKind.Distance200 => L.Mille_Card_Distance200,
        MilleBornesCardKind.Stop => L.Mille_Card_Stop,
        MilleBornesCardKind.SpeedLimit => L.Mille_Card_SpeedLimit,
        MilleBornesCardKind.OutOfFuel => L.Mille_Card_OutOfFuel,
        MilleBornesCardKind.FlatTire => L.Mille_Card_FlatTire,
        MilleBornesCardKind.Accident => L.Mille_Card_Accident,
        MilleBornesCardKind.Roll => L.Mille_Card_Roll,
        MilleBornesCardKind.EndOfLimit => L.Mille_Card_EndOfLimit,
        MilleBornesCardKind.Fuel => L.Mille_Card_Fuel,
        MilleBornesCardKind.SpareTire => L.Mille_Card_SpareTire,
        MilleBornesCardKind.Repairs => L.Mille_Card_Repairs,
        MilleBornesCardKind.RightOfWay => L.Mille_Card_RightOfWay,
        MilleBornesCardKind.ExtraTank => L.Mille_Card_ExtraTank,
        MilleBornesCardKind.PunctureProof => L.Mille_Card_PunctureProof,
        MilleBornesCardKind.DrivingAce => L.Mille_Card_DrivingAce,
        _ => L.Mille_Card_Unknown
    };

    public static string PlayerState(MilleBornesPlayerView player, bool includeDistance = true)
    {
        // A withdrawn player shows only the withdrawn label, so distance and other state are
        // hidden.
        if (player.Withdrawn)
            return L.Mille_State_Withdrawn;
        var parts = new List<string>();
        if (includeDistance)
            parts.Add(L.Mille_Distance(player.Distance));
        if (!player.Started)
            parts.Add(L.Mille_State_NotStarted);
        if (player.Hazard is { } hazard)
            parts.Add(Card(hazard));
        if (player.SpeedLimited)
            parts.Add(L.Mille_State_SpeedLimited);
        // Safeties are joined with the same separator as the outer parts, so they read as further
        // list items, and a null or empty list adds nothing.
        if (player.Safeties is { Count: > 0 } safeties)
            parts.Add(string.Join(
                L.Mille_ListSeparator,
                safeties.Select(Card)));
        // With includeDistance false and no state flags set, this returns an empty string.
        return string.Join(L.Mille_ListSeparator, parts);
    }
}
