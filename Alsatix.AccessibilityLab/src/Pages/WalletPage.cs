/*
 * Builds a wallet screen whose constructor lays out the balance cards, top-up and store buttons,
 * purchase notice, first-recharge slot, currency tabs, ledger list and load-more button once,
 * while Render refreshes their text and visibility from Model on each call. The two tab buttons
 * only set _currency and call Render, which filters Model.Ledger to that currency and syncs the
 * result into a keyed GrowthList of LedgerCard views filled by Bind. The first-recharge card is
 * rebuilt only when the localized offer changes, and is cleared when no offer applies.
 */
using Alsatix.AccessibilityLab.Controls;
using Alsatix.AccessibilityLab.Services;
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.Presentation.Services;

namespace Alsatix.AccessibilityLab.Pages;

/// <summary>Shows owned balances and recent balance movements per currency.</summary>
public sealed class WalletPage : GrowthPage
{
    private readonly Label _gold = GameStyle.Label("—", 27, bold: true);
    private readonly Label _diamonds = GameStyle.Label("—", 27, bold: true);
    private readonly View _empty = GrowthVisual.EmptyState(L.Wallet_Empty);
    private readonly Label _purchaseInfo = GameStyle.Label("", 15,
        color: GameStyle.OnFelt);
    private readonly GrowthList<WalletActivityEntry> _ledger;
    private readonly ContentView _firstRecharge = new();
    private readonly Button _goldTab, _diamondsTab, _more;
    /// <summary>
    /// Offer currently shown in _firstRecharge, compared in Render to skip rebuilding an unchanged
    /// card.
    /// </summary>
    private FirstRechargeOffer? _lastRecharge;
    private string _currency = GrowthCatalog.Gold;

    public WalletPage() : base(L.Wallet_Title)
    {
        Body.Add(GameStyle.SectionTitle(L.Wallet_Heading));
        var grid = new Grid { ColumnSpacing = 10 };
        grid.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
        grid.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
        grid.Add(Flag("coins.png",
            L.Currency_Gold, _gold));
        grid.Add(Flag("diamonds.png",
            L.Currency_Diamonds, _diamonds), 1, 0);
        Body.Add(grid);

        // The website top-up button is added only if top-up is available when the page is built;
        // later changes to availability do not add or remove it.
        if (WebsiteTopUp.Available)
            Body.Add(GameStyle.Button(L.TopUp_Website,
                "coins.png",
                async () => await WebsiteTopUp.Open()));
        Body.Add(GameStyle.Button(L.Store_Title, "diamonds.png",
                () => Open(new StorePage()), WebsiteTopUp.Available));
        Body.Add(_purchaseInfo);
        Body.Add(_firstRecharge);
        var tabs = new Grid { ColumnSpacing = 8 };
        tabs.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
        tabs.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
        _goldTab = GameStyle.Button(L.Wallet_GoldHistory,
            "coins.png", () =>
            { _currency = GrowthCatalog.Gold; Render(); }, secondary: true);
        _diamondsTab = GameStyle.Button(L.Wallet_DiamondHistory,
            "diamonds.png", () =>
            { _currency = GrowthCatalog.Diamonds; Render(); }, secondary: true);
        tabs.Add(_goldTab);
        tabs.Add(_diamondsTab, 1, 0);
        Body.Add(tabs);
        // Entries are keyed by Sequence, and every view the factory creates is a LedgerCard, which
        // is why the bind lambda casts without checking.
        _ledger = new GrowthList<WalletActivityEntry>(static item => item.Sequence.ToString(),
            static _ => new LedgerCard(), static (view, item) => ((LedgerCard)view).Bind(item))
        { Spacing = 9 };
        Body.Add(_ledger);
        Body.Add(_empty);
        _more = GameStyle.Button(L.Wallet_Older,
            "history.png", async () => await Model.LoadMoreLedgerAsync(), secondary: true);
        Body.Add(_more);
    }

    /// <summary>
    /// Stacks an 80-size centered icon, the amount label and a muted currency name inside a card.
    /// </summary>
    private static View Flag(string image, string name, Label amount)
    {
        var stack = new VerticalStackLayout { Spacing = 2 };
        var icon = GrowthVisual.Art(image, 80);
        icon.HorizontalOptions = LayoutOptions.Center;
        stack.Add(icon);
        stack.Add(amount);
        stack.Add(GameStyle.Label(name, 16, color: GameStyle.Muted));
        return GrowthVisual.Card(stack, 12);
    }

    protected override void Render()
    {
        // Shows a dash while Model.Wallet is null, for either balance.
        _gold.Text = Model.Wallet is { } gold
            ? GrowthVisual.FormatWhole(gold.Gold) : "—";
        _diamonds.Text = Model.Wallet is { } diamonds
            ? GrowthVisual.FormatWhole(diamonds.Diamonds) : "—";
        // The notice text is empty when real purchases are enabled or website top-up is available;
        // otherwise it carries the payments-unavailable message.
        _purchaseInfo.Text = Model.Snapshot?.Capabilities.RealPurchasesEnabled == true ||
            WebsiteTopUp.Available
            ? "" : L.Wallet_PaymentsUnavailable;
        // The null-forgiving operator means Render expects Model.Profile to be set by this point.
        WebsiteTopUp.Observe(Model.Profile!);
        // The notice stays hidden until Model.HasData and while its text is empty.
        _purchaseInfo.IsVisible = Model.HasData && !string.IsNullOrEmpty(_purchaseInfo.Text);
        // An offer is shown only when the catalog has one and website top-up is unavailable.
        var recharge = Model.Catalog?.FirstRecharge is { } offer && !WebsiteTopUp.Available
            ? GrowthCatalogText.Localize(offer) : null;
        _firstRecharge.IsVisible = Model.HasData && recharge is not null;
        // Rebuilding only when Equals reports a different offer keeps the existing views across
        // repeated Render calls.
        if (recharge is not null && !Equals(recharge, _lastRecharge))
        {
            _lastRecharge = recharge;
            var stack = new VerticalStackLayout { Spacing = 10 };
            stack.Add(GameStyle.Label(recharge.Title, 21, GameStyle.Gold,
                true));
            stack.Add(GameStyle.Label(recharge.Description, 15));
            stack.Add(GrowthVisual.RewardGrid(recharge.Reward, Model.Catalog));
            // The action button is labelled as unavailable, disabled, and given an empty handler.
            var action = GameStyle.Button(L.Wallet_RechargeUnavailable,
                "reward-chest.png", static () => { }, secondary: true);
            action.IsEnabled = false;
            stack.Add(action);
            _firstRecharge.Content = GrowthVisual.Card(stack, 16);
        }
        // Clearing _lastRecharge makes the card rebuild if the same offer appears again later.
        if (recharge is null)
        {
            _lastRecharge = null;
            _firstRecharge.Content = null;
        }
        // The active tab's text is wrapped by Wallet_SelectedTab so it differs from the inactive
        // one.
        _goldTab.Text = _currency == GrowthCatalog.Gold
            ? L.Wallet_SelectedTab(L.Wallet_GoldHistory) : L.Wallet_GoldHistory;
        _diamondsTab.Text = _currency == GrowthCatalog.Diamonds
            ? L.Wallet_SelectedTab(L.Wallet_DiamondHistory) : L.Wallet_DiamondHistory;
        // Currency matching ignores letter case, so an entry whose currency differs from _currency
        // only in case is still listed.
        var entries = Model.Ledger
            .Where(item => item.Currency.Equals(_currency, StringComparison.OrdinalIgnoreCase))
            .ToArray();
        _ledger.Sync(entries);
        // The empty state appears only after data has loaded and the filtered list has no entries.
        _empty.IsVisible = Model.HasData && entries.Length == 0;
        _more.IsVisible = Model.HasMoreLedger;
        // Disabled while Model.IsBusy so a second load cannot be started from this button.
        _more.IsEnabled = !Model.IsBusy;
    }

    private sealed class LedgerCard : ContentView
    {
        private readonly Label _title = GameStyle.Label("", 17, bold: true);
        private readonly Label _date = GameStyle.Label("", 13, GameStyle.Muted);
        private readonly Label _amount = GameStyle.Label("", 20, bold: true);

        public LedgerCard()
        {
            var grid = new Grid { ColumnSpacing = 10 };
            grid.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
            grid.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Auto));
            grid.Add(new VerticalStackLayout { Spacing = 4, Children = { _title, _date } });
            grid.Add(_amount, 1, 0);
            Content = GrowthVisual.Card(grid, 13);
        }

        public void Bind(WalletActivityEntry entry)
        {
            _title.Text = GrowthCatalogText.Ledger(entry);
            // Converted to local time, then formatted with UiText.Culture as day, abbreviated
            // month, year and 24-hour time.
            _date.Text = entry.OccurredAt.ToLocalTime()
                .ToString("d MMM yyyy, HH:mm", UiText.Culture);
            // A Delta of 50 shows "+50"; zero gets no plus sign.
            _amount.Text = (entry.Delta > 0 ? "+" : "") + GrowthVisual.FormatWhole(entry.Delta);
            // Zero counts as an addition, so it is coloured teal like positive amounts.
            GameStyle.BindColor(_amount, Label.TextColorProperty,
                entry.Delta >= 0 ? GameStyle.Teal : GameStyle.Danger);
            // The spoken description uses the absolute Delta, so a Delta of -30 reads as a
            // deduction of 30 together with BalanceAfter.
            SemanticProperties.SetDescription(_amount, entry.Delta >= 0
                ? L.Wallet_Added(GrowthAmountText.Amount(entry.Currency, Math.Abs((decimal)entry.Delta)),
                    GrowthVisual.Amount(entry.Currency, entry.BalanceAfter))
                : L.Wallet_Deducted(GrowthAmountText.Amount(entry.Currency, Math.Abs((decimal)entry.Delta)),
                    GrowthVisual.Amount(entry.Currency, entry.BalanceAfter)));
        }
    }
}
