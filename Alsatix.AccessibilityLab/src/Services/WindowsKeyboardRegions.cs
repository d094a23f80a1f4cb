/*
 * Keeps weak side tables that tag MAUI views with Narrator navigation roles: command regions, game
 * button groups, tab groups, writing areas, message logs and search targets. Lookups answer by
 * walking the visual tree. Each Register method replaces any earlier entry for the same element,
 * and an entry is dropped when its element is collected. Lookups such as GetWriting or
 * GetSearchEntry scan a page's descendants in FindRecursively order and return the first visible
 * match. AddFocusAnchor and RegisterCommands(View) reach into the WinUI platform views to hide
 * wrapped content from Narrator and the tab order, leaving one overlaid button as the focus stop.
 */
using System.Runtime.CompilerServices;
using Alsatix.AccessibilityLab.Controls;

namespace Alsatix.AccessibilityLab.Services;
// Keyboard segmentation for Windows Narrator.
internal static class WindowsKeyboardRegions
{
    // Controls inside a pane share identity even when object references are refreshed.
    private static readonly ConditionalWeakTable<VisualElement, Region> Regions = [];
    // Remember each game pane without changing the original button object references.
    private static readonly ConditionalWeakTable<Button, GameNavigationGroup> Groups = [];
    /// <summary>
    /// Every button of one tab group maps to the same TabGroup instance, and a later group
    /// containing the button replaces its entry.
    /// </summary>
    private static readonly ConditionalWeakTable<Button, TabGroup> Tabs = [];
    /// <summary>
    /// Only presence as a key matters here, because GetWriting never reads the stored value.
    /// </summary>
    private static readonly ConditionalWeakTable<View, object> Writings = [];
    // Remember game logs so Narrator navigation can reach every message without reading the entire log on startup.
    private static readonly ConditionalWeakTable<View, MessageLog> MessageLogs = [];
    /// <summary>
    /// A page with an entry here searches through its Reveal delegate instead of a visible
    /// SearchBar.
    /// </summary>
    private static readonly ConditionalWeakTable<Page, SearchTarget> Searches = [];

    /// <summary>
    /// FindCommand returns this Key for the nearest registered element.
    /// </summary>
    private sealed record Region(object Key);

    internal static void RegisterTabGroup(IEnumerable<Button> Buttons)
    {
        // ToArray enumerates the input once, so the group keeps a fixed snapshot of its buttons.
        TabGroup Tab = new(Buttons.ToArray());
        foreach (Button Item in Tab.Buttons)
        {
            // ConditionalWeakTable.Add throws on an existing key, so the old entry is removed
            // first; every Register method uses this same pattern.
            Tabs.Remove(Item);
            Tabs.Add(Item, Tab);
        }
    }

    internal static TabGroup? GetTabGroup(View View)
    {
        return View is Button Item && Tabs.TryGetValue(Item, out TabGroup? Tab) ? Tab : null;
    }

    internal static void RegisterWriting(View View)
    {
        Writings.Remove(View);
        Writings.Add(View, View);
    }

    internal static View? GetWriting(Page Owner)
    {
        return FindRecursively(Owner).FirstOrDefault(IsRecordedWriting);
    }

    internal static void RegisterMessageLog(View View, Func<IReadOnlyList<LoggedMessage>> Latest)
    {
        MessageLogs.Remove(View);
        MessageLogs.Add(View, new(Latest));
    }

    internal static Func<IReadOnlyList<LoggedMessage>>? GetLatestMessageLog(Page Owner)
    {
        // The first visible registered log in tree order wins, and hidden logs give null and are
        // skipped.
        return FindRecursively(Owner)
            .Select(LatestSource)
            .FirstOrDefault(Latest => Latest != null);
    }

    internal static View? GetSearchCommand(View? View)
    {
        // Prefers the first visible Button in the subtree. Only when there is none does it scan
        // again for the last visible Label that was not removed from the accessibility tree. The
        // cast lets ?? combine the Button and Label results.
        return View == null
            ? null
            : (View?)FindRecursively(View).OfType<Button>().FirstOrDefault(IsFocusable) ??
                 FindRecursively(View).OfType<Label>().LastOrDefault(IsLabeled);
    }

    internal static void RegisterSearch(Page Owner, Func<View> Reveal)
    {
        Searches.Remove(Owner);
        Searches.Add(Owner, new(Reveal));
    }

    internal static View? GetSearchEntry(Page Owner)
    {
        // A registered Reveal delegate wins even when a SearchBar is on the page, and its result
        // is returned as is.
        return Searches.TryGetValue(Owner, out SearchTarget? Search)
            ? Search.Reveal()
            : FindRecursively(Owner).FirstOrDefault(IsNativeSearch);
    }

    internal static bool CanSearch(Page Owner)
    {
        // Matches GetSearchEntry: a registered page counts without any visibility check, while a
        // SearchBar must be effectively visible.
        return Searches.TryGetValue(Owner, out _) ||
               FindRecursively(Owner).Any(IsNativeSearch);
    }

    internal sealed record LoggedMessage(string Speech, Func<View> Target);
    private sealed record MessageLog(Func<IReadOnlyList<LoggedMessage>> Latest);
    private sealed record SearchTarget(Func<View> Reveal);

    internal static void RegisterCommands(VisualElement View, object Key)
    {
        Regions.Remove(View);
        Regions.Add(View, new(Key));
    }

    internal static void RegisterButton(Button Button, GameNavigationGroup Navigation)
    {
        Groups.Remove(Button);
        Groups.Add(Button, Navigation);
    }

    internal static void RemoveButton(Button Button)
    {
        Groups.Remove(Button);
    }

    // Activation and announcements flow through this one anchor for keyboard and accessibility commands alike.
    internal static void AddFocusAnchor(Border Wrapper, Label Identity, Action? Activate = null)
    {
        View? Content = Wrapper.Content;
        // With nothing to wrap, the Border is left unchanged.
        if (Content == null)
            return;
        // Gestures attach explicitly; an activated anchor must not double them.
        if (Activate != null)
            Wrapper.GestureRecognizers.Clear();
        // Detaching first lets Content be re-parented into the Grid below.
        Wrapper.Content = null;
        AutomationProperties.SetIsInAccessibleTree(Content, false);
        AutomationProperties.SetExcludedWithChildren(Content, true);
        // Besides the MAUI flags above, each existing view in the subtree, Content included, is
        // also hidden at the WinUI level.
        foreach (View Item in FindRecursively(Content))
            RegisterCommands(Item);
        // Descendants attached later stay hidden from Narrator too.
        Content.DescendantAdded += (_, Arguments) =>
        {
            if (Arguments.Element is View Descendant)
                RegisterCommands(Descendant);
        };
        Button Button = new()
        {
            Text = Alsatix.Localization.L.Regions_Activate,
            BackgroundColor = Colors.Transparent,
            BorderColor = Colors.Transparent,
            Padding = 0,
            MinimumWidthRequest = 0,
            MinimumHeightRequest = 0,
            HorizontalOptions = LayoutOptions.Fill,
            VerticalOptions = LayoutOptions.Fill
        };
        Button.Clicked += (_, _) =>
        {
            // Without Activate, the button only speaks its own description, which mirrors
            // Identity.
            if (Activate != null)
                Activate();
            else
                SemanticScreenReader.Default.Announce(SemanticProperties.GetDescription(Button));
        };
        // Copies Identity's semantic description onto the button whenever it changes; the
        // immediate call below covers the current value.
        Identity.PropertyChanged += (_, Arguments) =>
        {
            if (Arguments.PropertyName == SemanticProperties.DescriptionProperty.PropertyName)
                RefreshDescription();
        };
        void RefreshDescription() =>
            SemanticProperties.SetDescription(Button, SemanticProperties.GetDescription(Identity));
        RefreshDescription();
        // A Grid without rows or columns puts both children in one cell, so the Button, added
        // last, lies over the content and fills it.
        Grid Reserve = [];
        Reserve.Add(Content);
        Reserve.Add(Button);
        Wrapper.Content = Reserve;
        // FindCommand finds this button's own entry first, so for this button it never climbs to
        // the anchor's ancestors.
        RegisterCommands(Button, "");
    }

    internal static GameNavigationGroup? GetButtonGroup(View View)
    {
        return View is Button Item && Groups.TryGetValue(Item, out GameNavigationGroup? Navigation) ? Navigation : null;
    }

    internal static object? FindCommand(View View)
    {
        // Walks from View up through its parents and stops before any Page, returning the closest
        // registered region key. Buttons outside every region fall back to their game navigation
        // group.
        for (Element? Item = View; Item != null && Item is not Page; Item = Item.Parent)
            if (Item is VisualElement Visual && Regions.TryGetValue(Visual, out Region? Region))
                return Region.Key;
        return GetButtonGroup(View);
    }

    /// <summary>
    /// Lazy pre-order walk that yields the root first when it is a View, then each child's subtree
    /// in order. For example, Page → Grid(Button, Label) yields Grid, Button, Label. Nodes that are
    /// not Views are traversed but not yielded.
    /// </summary>
    internal static IEnumerable<View> FindRecursively(IVisualTreeElement Root)
    {
        if (Root is View View)
            yield return View;
        foreach (IVisualTreeElement Child in Root.GetVisualChildren())
            foreach (View Item in FindRecursively(Child))
                yield return Item;
    }

    private static readonly Func<View, bool> IsRecordedWriting = Item =>
        Writings.TryGetValue(Item, out _) && ScreenReaderFocus.IsEffectivelyVisible(Item) && Item.IsEnabled;
    private static readonly Func<View, Func<IReadOnlyList<LoggedMessage>>?> LatestSource =
        Item => MessageLogs.TryGetValue(Item, out MessageLog? Log) && ScreenReaderFocus.IsEffectivelyVisible(Item) ? Log.Latest : null;
    private static readonly Func<Button, bool> IsFocusable = Item => ScreenReaderFocus.IsEffectivelyVisible(Item);
    /// <summary>
    /// An unset IsInAccessibleTree reads as null and still counts as labeled; only an explicit
    /// false excludes the Label.
    /// </summary>
    private static readonly Func<Label, bool> IsLabeled = Item =>
        AutomationProperties.GetIsInAccessibleTree(Item) is not false && ScreenReaderFocus.IsEffectivelyVisible(Item);
    private static readonly Func<View, bool> IsNativeSearch = Item => Item is SearchBar && ScreenReaderFocus.IsEffectivelyVisible(Item);

    internal sealed record TabGroup(Button[] Buttons);

    internal static void RegisterCommands(View View)
    {
        void Hide()
        {
            // The Raw view keeps the platform element out of the control and content views that
            // Narrator reads.
            if (View.Handler?.PlatformView is Microsoft.UI.Xaml.DependencyObject Platform)
                Microsoft.UI.Xaml.Automation.AutomationProperties.SetAccessibilityView(Platform, Microsoft.UI.Xaml.Automation.Peers.AccessibilityView.Raw);
            if (View.Handler?.PlatformView is Microsoft.UI.Xaml.Controls.Control Control)
                Control.IsTabStop = false;
        }
        // The platform view may not exist yet or may be replaced, so hiding runs now and again on
        // every handler change and load; each call to this method adds new handlers.
        View.HandlerChanged += (_, _) => Hide();
        View.Loaded += (_, _) => Hide();
        Hide();
    }
}
