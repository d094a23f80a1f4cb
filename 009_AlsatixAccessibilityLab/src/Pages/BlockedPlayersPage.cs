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
        : base(dialogs => new BlockedPlayersViewModel((IOnlineServices)OnlineServices.Current, dialogs,
            action => MainThread.BeginInvokeOnMainThread(action)))
    {
        Title = L.Friends_Blocked;
        var heading = Label(L.Friends_Blocked);
        heading.SemanticProperties.HeadingLevel = SemanticHeadingLevel.Level1;
        AddCentered(heading);
        var help = Label(L.Friends_BlockedHelp);
        StyleMessage(help);
        AddCentered(help);

        _content = new VerticalStackLayout { Spacing = Spacing };
        _count = Label("");
        _count.SemanticProperties.HeadingLevel = SemanticHeadingLevel.Level2;
        _content.Add(_count);
        _list = new GrowthList<AccountProfile>(Row, Update, person => person.PlayerId.ToString());
        _list.HeadingLevel = SemanticHeadingLevel.Level2;
        _empty = ListPager.EmptyState(L.Friends_BlockedEmpty);
        _content.Add(_empty);
        _content.Add(_list);
        AddCentered(_content);
        AddCentered(SecondaryActions());
    }

    protected override void RenderSnapshot(SocialSnapshot snapshot)
    {
        var items = Model.Blocked;
        _list.Set(items);
        _list.IsVisible = items.Count > 0;
        _empty.IsVisible = items.Count == 0;
        _count.Text = items.Count == 0 ? Empty : L.Friends_BlockedCount(items.Count);
        _count.IsVisible = items.Count > 0;
        _content.IsVisible = true;
    }

    protected override void ClearSnapshot()
    {
        _list.Set([]);
        _content.IsVisible = false;
    }

    // One unblock action per row; its description names the person.
    private View Row(AccountProfile person)
    {
        var row = new SocialRow("BlockedPlayers.Row." + person.PlayerId);
        var unblock = ActionButton(L.Friends_Unblock, "BlockedPlayers.Unblock." + person.PlayerId,
            () => Model.UnblockAsync(person));
        unblock.SemanticProperties.SetDescription(L.Accessibility_Detail(L.Friends_Unblock, Model.Name(person)));
        row.AddButton(unblock);
        return row;
    }

    private void Update(View container, AccountProfile person)
    {
        var row = (SocialRow)container;
        var matched = Model.Person(person.PlayerId);
        row.Update(PlayerIdentity.Label(Model.Name(person), matched?.CountryCode), L.Friends_BlockedHelp,
            FriendTone.Blocked, matched is null ? Empty : L.Friends_Level(matched.Level));
        row.SetPortrait(GrowthVisual.Avatar(matched?.Avatar), false);
        if (row.Buttons.Children.FirstOrDefault() is Button unblock)
            unblock.SemanticProperties.SetDescription(L.Accessibility_Detail(L.Friends_Unblock, Model.Name(person)));
    }
}
