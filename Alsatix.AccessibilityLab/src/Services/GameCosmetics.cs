/*
 * Stores, per page, the equipped cosmetic item id for each slot. An element's choice is found by
 * walking up its parents to the nearest page. Apply rebuilds the map from inventory, and only when
 * it differs does it replace the map and invalidate every graphics view under the page. The weak
 * table lets a page be collected even if Clear is never called.
 */
using System.Runtime.CompilerServices;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Alsatix.AccessibilityLab.Controls;
using Alsatix.Contracts;

namespace Alsatix.AccessibilityLab.Services;

/// <summary>Remembers the cosmetics equipped for each page and redraws its graphics when they change.</summary>
public static class GameCosmetics
{
    private static readonly ConditionalWeakTable<Page, Dictionary<string, string>> Equipped = new();

    /// <summary>The equip slot of dice cosmetics.</summary>
    public const string DiceSet = "dice";

    /// <summary>The equip slot of board piece cosmetics.</summary>
    public const string TokenSet = "token";

    public static string? Selected(Element element, string slot)
    {
        // The nearest page ancestor decides. If that page has no stored map, the result is null
        // without checking outer pages.
        for (var current = element; current != null; current = current.Parent)
        {
            if (current is Page page)
                return Equipped.TryGetValue(page, out var slots) ? slots.GetValueOrDefault(slot) : null;
        }
        return null;
    }

    public static void Apply(Page page, IEnumerable<InventoryItemView> inventory)
    {
        // Only equipped, owned, usable items known to the catalog count. Two such items in one
        // slot make ToDictionary throw.
        var next = inventory
            .Where(item => item.Equipped && item.Quantity > 0 && item.Usable && CosmeticCatalog.Find(item.ItemId) != null)
            .ToDictionary(item => item.EquipSlot, item => item.ItemId);
        // Equal counts with every stored pair matching mean identical maps, so nothing is redrawn.
        if (Equipped.TryGetValue(page, out var current) && current.Count == next.Count
            && current.All(pair => next.GetValueOrDefault(pair.Key) == pair.Value))
            return;
        Equipped.Remove(page);
        Equipped.Add(page, next);
        Invalidate(page);
    }

    public static void Clear(Page page)
    {
        if (Equipped.Remove(page)) Invalidate(page);
    }

    private static void Invalidate(IVisualTreeElement element)
    {
        if (element is GraphicsView view) view.Invalidate();
        foreach (var child in element.GetVisualChildren()) Invalidate(child);
    }

    public static DiceStyle Dice(string id, DiceStyle fallback)
    {
        // An id missing from the catalog, or outside the dice category, returns the caller's
        // fallback.
        var style = CosmeticCatalog.Find(id);
        if (style == null || style.Category != "dice") return fallback;
        return new DiceStyle(
            Color.FromArgb(style.Primary), Color.FromArgb(style.Secondary),
            Color.FromArgb(style.Secondary), Color.FromArgb(style.Ink), null, 0.38f, false);
    }
}
