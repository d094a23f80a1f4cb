/*
 * Shows the player's inventory as one card per item, filtered by a category picker and an
 * equipped-only picker. Render rebuilds the category list only when the set of distinct categories
 * changes, and it keeps the chosen category by id. It then filters Model.Inventory and syncs the
 * result into a list keyed by item id. That list builds each card once through Card and refreshes
 * it through Configure. Each card's button equips or unequips the item, depending on the model's
 * current state at the moment of the tap.
 */
using Microsoft.Maui.Controls;
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.Presentation;
using Alsatix.Presentation.Services;
using Alsatix.AccessibilityLab.Controls;

namespace Alsatix.AccessibilityLab.Pages;

public sealed class InventoryPage : GrowthPage
{
    /// <summary>
    /// This is true only while Render replaces the category picker's items and index. The
    /// SelectedIndexChanged handlers skip Render during that time, so they do not start a nested
    /// Render from those assignments.
    /// </summary>
    private bool _settingFilters;
    private readonly Button _appearance;
    private readonly Picker _category = new() { Title = L.Inventory_Category, AutomationId = UiAutomationIds.InventoryCategory };
    /// <summary>
    /// Index 0 shows all items and index 1 shows only equipped ones. Render tests SelectedIndex !=
    /// 1, so any other index, including -1, shows everything.
    /// </summary>
    private readonly Picker _state = new()
    {
        Title = L.Inventory_State,
        AutomationId = UiAutomationIds.InventoryState,
        ItemsSource = new[] { L.Inventory_All, L.Inventory_EquippedOnly },
        SelectedIndex = 0
    };
    /// <summary>
    /// Holds the category ids in the same order as the picker's display names. The empty string at
    /// index 0 means all categories.
    /// </summary>
    private string[] _categoryIds = [];
    private readonly GrowthList<InventoryItemView> _items;
    private readonly View _empty = GrowthVisual.Text(L.Inventory_Empty);
    public InventoryPage() : base(L.Inventory_Title)
    {
        Body.Add(GrowthVisual.Header(L.Inventory_Title, null, UiAutomationIds.Inventory));
        _appearance = GameStyle.Button(L.Inventory_Appearance, UiAutomationIds.AppearanceButton, () => Open(new ProfileAppearancePage()), true, false, false);
        Body.Add(_appearance);
        SemanticProperties.SetDescription(_category, L.Inventory_CategorySpeech);
        SemanticProperties.SetDescription(_state, L.Inventory_StateSpeech);
        Body.Add(_category);
        Body.Add(_state);
        _category.SelectedIndexChanged += (_, _) => { if (!_settingFilters) { Render(); } };
        _state.SelectedIndexChanged += (_, _) => { if (!_settingFilters) { Render(); } };
        // Cards are keyed by ItemId, so a card is created once per id and then reconfigured on
        // later syncs.
        _items = new GrowthList<InventoryItemView>(item => item.ItemId, Card, Configure) { Spacing = 12 };
        Body.Add(_items);
        Body.Add(_empty);
        Body.Add(GameStyle.Button(L.Inventory_VisitStore, UiAutomationIds.InventoryStore, () => Open(new StorePage()), false, true, false));
    }

    protected override void Render()
    {
        // Items in categories "hat", "badge", "hat" give ["", "badge", "hat"]: the all-categories
        // entry comes first, then the distinct ids sorted.
        string[] categoryIds = [string.Empty, .. Model.Inventory.Select(item => item.Category).Distinct().Order()];
        if (!_categoryIds.SequenceEqual(categoryIds))
        {
            // The old selection is read from the old array before it is replaced, so the selection
            // follows the id rather than the index position.
            string selectedCategory = _category.SelectedIndex >= 0 && _category.SelectedIndex < _categoryIds.Length
                ? _categoryIds[_category.SelectedIndex]
                : string.Empty;
            _settingFilters = true;
            _categoryIds = categoryIds;
            _category.ItemsSource = categoryIds.Select(id => id == string.Empty ? L.Inventory_AllCategories : GrowthVisual.CategoryName(id)).ToArray();
            // If the chosen id is gone from the new set, IndexOf returns -1 and Math.Max falls
            // back to 0, which is all categories.
            _category.SelectedIndex = Math.Max(0, Array.IndexOf(categoryIds, selectedCategory));
            _settingFilters = false;
        }
        // The bounds check covers a picker with no selection (-1), which is treated as all
        // categories.
        string category = _category.SelectedIndex >= 0 && _category.SelectedIndex < categoryIds.Length
            ? categoryIds[_category.SelectedIndex]
            : string.Empty;
        InventoryItemView[] items = Model.Inventory
            .Where(item => (category == string.Empty || item.Category == category)
                && (_state.SelectedIndex != 1 || item.Equipped))
            .ToArray();
        _items.Sync(items);
        // The empty message shows only when the model has data and the filters leave no items.
        _empty.IsVisible = Model.HasData && items.Length == 0;
        _appearance.IsVisible = Model.Snapshot?.Capabilities.ProfileAppearanceEnabled == true;
        _appearance.IsEnabled = Model.CanAct;
    }

    private View Card(InventoryItemView item)
    {
        // The equip action looks up the item's current Equipped flag in Model.Inventory instead of
        // using the captured item, because the card is reused across syncs and the captured item
        // can be stale.
        return new InventoryCard(item.ItemId, () => Open(new ProductPreviewPage(item.ItemId)), async () =>
        {
            if (Model.Inventory.FirstOrDefault(candidate => candidate.ItemId == item.ItemId)?.Equipped == true)
            {
                await Model.UnequipAsync(item.ItemId);
            }
            else
            {
                await Model.EquipAsync(item.ItemId);
            }
        });
    }

    private void Configure(View view, InventoryItemView item)
    {
        var card = (InventoryCard)view;
        // Preview appears only when the catalog has a product with this item id; a null catalog
        // gives false.
        card.Apply(item, Model.CanAct, Model.Catalog?.Products.Any(product => product.Id == item.ItemId) == true);
    }

    private sealed class InventoryCard : ContentView
    {
        private readonly Button _equip;
        private readonly Button _preview;
        private readonly Image _art = GrowthVisual.Art(GrowthVisual.PlaceholderAsset, 78);
        private readonly Label _title = GameStyle.Label(string.Empty, 18, null, true);
        private readonly Label _detail = GameStyle.Label(string.Empty, 14, GameStyle.Muted);
        public InventoryCard(string itemId, Action preview, Func<Task> equip)
        {
            var grid = new Grid { ColumnSpacing = 10, ColumnDefinitions = { new ColumnDefinition(new GridLength(80)), new ColumnDefinition(GridLength.Star) } };
            grid.Add(_art);
            var body = new VerticalStackLayout { Spacing = 6 };
            body.Add(_title);
            body.Add(_detail);
            // The item id is appended to the automation ids, so each card's buttons get distinct
            // ids.
            _equip = GameStyle.Button(L.Inventory_Equip, UiAutomationIds.InventoryEquip + itemId, async () => await equip(), true, false, false);
            _equip.Padding = new Thickness(10, 8);
            body.Add(_equip);
            _preview = GameStyle.Button(L.Inventory_Preview, UiAutomationIds.InventoryPreview + itemId, preview, true, false, false);
            body.Add(_preview);
            grid.Add(body, 1);
            Content = GrowthVisual.Card(grid, 12);
        }
        public void Apply(InventoryItemView item, bool actionsEnabled, bool previewable)
        {
            _art.Source = GrowthVisual.PurchaseArt(item.AssetId, item.Category);
            _title.Text = GrowthCatalogText.Title(item.ItemId, item.Title);
            _preview.IsVisible = previewable;
            var details = new List<string>();
            if (item.Equipped)
            {
                details.Add(L.Inventory_Equipped);
            }
            details.Add(L.Store_Quantity(item.Quantity));
            if (item.ExpiresAt is { } expiry)
            {
                details.Add(item.TemporaryQuantity > 0
                    ? L.Inventory_Temporary(item.TemporaryQuantity, expiry.ToLocalTime())
                    : L.Inventory_Expiry(expiry.ToLocalTime()));
            }
            if (item.Category == GrowthCategories.Consumable)
            {
                details.Add(item.Usable ? L.Inventory_ConsumableHelp : L.Inventory_ConsumableUnavailable);
            }
            // For example, an equipped item with quantity 2 shows the equipped text and the
            // quantity text joined by " • ".
            _detail.Text = string.Join(" • ", details);
            // Items without an equip slot get no equip or remove button at all.
            _equip.IsVisible = item.EquipSlot is not null;
            _equip.Text = item.Equipped ? L.Inventory_Remove : L.Inventory_Equip;
            // Requires actions to be allowed, a positive quantity and a usable item. An equipped
            // title keeps its Remove button disabled.
            _equip.IsEnabled = actionsEnabled && item.Quantity > 0 && item.Usable && (!item.Equipped || item.Category != GrowthCategories.Title);
            SemanticProperties.SetDescription(_equip, L.Store_ActionItem(_equip.Text, _title.Text));
        }
    }
}
