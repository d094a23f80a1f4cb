/*
 * Shows the accounts the player has blocked, using a BlockedPlayersViewModel that the base class
 * builds with the dialogs and a main-thread dispatcher. RenderSnapshot syncs a GrowthList of
 * Model.Blocked, switches between the list and an empty-state view, and sets a count heading.
 * ClearSnapshot empties the list and hides the whole content block until the next render. Row
 * builds a card holding one unblock button. Update fills the card from the view model's matching
 * person record and refreshes the button's spoken description.
 */
using Alsatix.AccessibilityLab.Controls;
using Alsatix.AccessibilityLab.Services;
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.Presentation.Services;
using Alsatix.Presentation.ViewModels;

namespace Alsatix.AccessibilityLab.Pages;

// Blocked players page: lists blocked accounts, each with a single unblock
// action.
public sealed class BlockedPlayersPage : SocialPage
{
    private readonly VerticalStackLayout _content;
    private readonly Label _count;
    private readonly GrowthList<AccountProfile> _list;
    private readonly View _empty;

    private BlockedPlayersViewModel Model => (BlockedPlayersViewModel)ViewModel;

    public BlockedPlayersPage()
        : base(dialogs => new BlockedPlayersViewModel(OnlineServices.Current, dialogs,
            action => MainThread.BeginInvokeOnMainThread(action)))
    {
        Title = L.Friends_Blocked;
        var heading = Label(L.Friends_Blocked);
        SemanticProperties.SetHeadingLevel(heading, SemanticHeadingLevel.Level1);
        AddCentered(heading);
        var help = Label(L.Friends_BlockedHelp);
        StyleMessage(help);
        AddCentered(help);

        _content = new VerticalStackLayout { Spacing = Spacing };
        _count = Label("");
        SemanticProperties.SetHeadingLevel(_count, SemanticHeadingLevel.Level2);
        _content.Add(_count);
        // Rows are keyed by the player id as a string. Row creates a card and Update fills it, so
        // both work on the same SocialCard type.
        _list = new GrowthList<AccountProfile>(person => person.PlayerId.ToString(), Row, Update);
        SemanticProperties.SetHeadingLevel(_list, SemanticHeadingLevel.Level2);
        _empty = GrowthVisual.EmptyState(L.Blocked_Empty);
        _content.Add(_empty);
        _content.Add(_list);
        AddCentered(_content);
        AddCentered(SecondaryActions());
    }

    protected override void RenderSnapshot(SocialSnapshot snapshot)
    {
        var items = Model.Blocked;
        _list.Sync(items);
        // Exactly one of the list and the empty-state view is visible. For example, with 0 items
        // only the empty state shows, and with 3 items only the list shows.
        _list.IsVisible = items.Count > 0;
        _empty.IsVisible = items.Count == 0;
        // With no items the count heading is blanked and hidden, so nothing is announced as a
        // heading.
        _count.Text = items.Count == 0 ? Empty : L.Friends_BlockedCount(items.Count);
        _count.IsVisible = items.Count > 0;
        // This re-shows the content that ClearSnapshot hid.
        _content.IsVisible = true;
    }

    protected override void ClearSnapshot()
    {
        // Syncing with an empty collection drops every existing row.
        _list.Sync([]);
        _content.IsVisible = false;
    }

    // One unblock action per row; its description names the person.
    private View Row(AccountProfile person)
    {
        var row = new SocialCard("BlockedPlayers.Row." + person.PlayerId);
        var unblock = ActionButton(L.Friends_Unblock, "BlockedPlayers.Unblock." + person.PlayerId,
            () => Model.UnblockAsync(person));
        // The description pairs the action with the person's name so assistive technology can tell
        // apart the unblock buttons on different rows.
        SemanticProperties.SetDescription(unblock, L.Accessibility_Detail(L.Friends_Unblock, Model.Name(person)));
        row.AddButton(unblock);
        return row;
    }

    private void Update(View container, AccountProfile person)
    {
        var row = (SocialCard)container;
        // The lookup can return null. In that case the country code and avatar are passed as null
        // and the level text is left empty.
        var matched = Model.Person(person.PlayerId);
        row.Update(PlayerIdentity.Label(Model.Name(person), matched?.CountryCode), L.Friends_BlockedHelp,
            FriendTone.Blocked, matched is null ? Empty : L.Friends_Level(matched.Level));
        row.SetPortrait(GrowthVisual.AvatarArt(matched?.Avatar), false);
        // This relies on the unblock button added in Row being the first action child. It resets
        // the description so it follows the name the model currently gives.
        if (row.Actions.Children.FirstOrDefault() is Button unblock)
            SemanticProperties.SetDescription(unblock, L.Accessibility_Detail(L.Friends_Unblock, Model.Name(person)));
    }
}
