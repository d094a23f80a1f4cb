/*
 * Shows a friend picker for inviting people to a council room and sends the checked ones as one
 * batched community action. Each snapshot rebuilds the row set: a check box plus a name button per
 * friend, keyed by player id in _choices. The search text hides rows, and Select all checks the
 * visible, enabled ones. _sent persists across snapshots so invited friends stay disabled until
 * ClearSnapshot resets everything. Refresh keeps the send button's label in step with the checked,
 * unsent count.
 */
using Microsoft.Maui.Accessibility;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Alsatix.AccessibilityLab.Controls;
using Alsatix.AccessibilityLab.Services;
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.Presentation.Services;
using Alsatix.Presentation.ViewModels;

namespace Alsatix.AccessibilityLab.Pages;

public sealed class CouncilInvitationPage : SocialPage
{
    readonly Guid _room;
    readonly VerticalStackLayout _people=new();
    /// <summary>
    /// Maps each friend's player id to its row and check box, so rows survive later snapshots with
    /// their checked state intact.
    /// </summary>
    readonly Dictionary<Guid,(View Row,CheckBox Choice)> _choices=[];
    /// <summary>
    /// Ids whose invitation was accepted; their boxes stay disabled and are left out of every
    /// count.
    /// </summary>
    readonly HashSet<Guid> _sent=[];
    readonly Label _status=Label(L.Establish_Ready);
    readonly Button _send=Accessible("Invite");
    readonly SearchBar _search=new()
    {
        Placeholder=L.LoungeInvitation_Search,
        TextColor=GameStyle.Ink,
        PlaceholderColor=GameStyle.Muted,
        CancelButtonColor=GameStyle.Teal,
        BackgroundColor=GameStyle.Panel,
    };
    /// <summary>
    /// Reentrancy flag, so a second click during an in-flight send is ignored.
    /// </summary>
    FriendsViewModel Model=>(FriendsViewModel)ViewModel;
    bool _sending;

    public CouncilInvitationPage(Guid room,string name)
        : base(services=>new FriendsViewModel(OnlineServices.Current,services,MainThread.BeginInvokeOnMainThread,null,CommunityServices.Store),initialMaximumAge:TimeSpan.Zero,commandStore:CommunityServices.Store)
    {
        _room=room;
        Title=L.LoungeInvitation_Title;
        _search.TextChanged+=(_,_)=>ApplyFilter();
        _send.Margin=new Thickness(0,0,0,76);
        _send.Clicked+=async(_,_)=>await LoadAsync();
        SemanticProperties.SetDescription(_search,L.LoungeInvitation_SearchSpeech);
        Body.Add(GameStyle.Title(L.LoungeInvitation_Heading(name)));
        Body.Add(Label(L.LoungeInvitation_Explanation));
        Body.Add(_search);
        Body.Add(ActionButton(L.LoungeInvitation_SelectAll,"CouncilInvitation_SelectAll",SelectVisible));
        Body.Add(_people);
        Body.Add(_status);
        Body.Add(_send);
        Body.Add(SecondaryActions());
        Refresh();
    }
    async Task LoadAsync()
    {
        // Does nothing while a send is running, while the model cannot act, or while another
        // community action is pending.
        if(_sending||!Model.CanAct||Model.PendingCommunity!=null)return;
        _sending=true;
        var sender=OnlineServices.Current.Player?.PlayerId;
        var server=OnlineServices.Current.Server;
        var ids=_choices.Where(x=>x.Value.Choice.IsChecked&&!_sent.Contains(x.Key)).Select(x=>x.Key).ToArray();
        // Clears the flag before the early return, because the finally block has not been entered
        // yet.
        if(ids.Length==0){_sending=false;_status.Text=L.LoungeInvitation_ChooseOne;return;}
        // Locks every box during the await so the selection cannot change mid-send; the finally
        // block unlocks the boxes that were not sent.
        foreach(var value in _choices.Values)value.Choice.IsEnabled=false;
        try
        {
            var accepted=false;
            // The single command carries all selected ids; accepted becomes true only if the
            // callback runs.
            await Model.PerformCommunityAsync(new(Guid.NewGuid(),CommunityAction.InviteCouncilMany,_room,"",false,0,_room,ids),snapshot=>accepted=true,false);
            // Records ids as sent only if the page is still visible and the same player and server
            // are active as before the await, so results are not applied to a different account or
            // server.
            if(accepted&&Model.Visible&&sender==OnlineServices.Current.Player?.PlayerId&&server==OnlineServices.Current.Server)
                foreach(var id in ids){_sent.Add(id);if(_choices.TryGetValue(id,out var item)){item.Choice.IsEnabled=false;item.Choice.IsChecked=false;}}
            if(Model.Visible&&sender==OnlineServices.Current.Player?.PlayerId&&server==OnlineServices.Current.Server)
            {
                _status.Text=L.LoungeInvitation_SentCount(_sent.Count)+(Model.PendingCommunity!=null?L.LoungeInvitation_Pending:"");
                SemanticScreenReader.Default.Announce(_status.Text);
            }
        }
        finally
        {
            _sending=false;
            // Re-enables each box unless its friend was invited.
            foreach(var pair in _choices)pair.Value.Choice.IsEnabled=!_sent.Contains(pair.Key);
        }
    }
    protected override void RenderSnapshot(SocialSnapshot snapshot)
    {
        var wanted=snapshot.Friends.Select(x=>x.PlayerId).ToHashSet();
        // Drops rows for people who are no longer friends; ToArray snapshots the keys so the
        // dictionary can be changed inside the loop.
        foreach(var id in _choices.Keys.Where(x=>!wanted.Contains(x)).ToArray()){_people.Remove(_choices[id].Row);_choices.Remove(id);}
        foreach(var person in snapshot.Friends)
        {
            if(_choices.ContainsKey(person.PlayerId))continue;
            // Prefers the model's current name for the person and falls back to the snapshot's
            // name.
            var name=Model.Person(person.PlayerId)?.Name??person.Name;
            var choice=new CheckBox{IsEnabled=!_sent.Contains(person.PlayerId)};
            SemanticProperties.SetDescription(choice,L.LoungeInvitation_Person(name));
            choice.CheckedChanged+=(_,_)=>Refresh();
            var row=new Grid{ColumnDefinitions={new(GridLength.Auto),new(GridLength.Star)},ColumnSpacing=10};
            row.Add(choice);
            // Tapping the name toggles the box, but only while the box is enabled.
            row.Add(GameStyle.Button(name,"CouncilInvitation_Person"+person.PlayerId,()=>{if(choice.IsEnabled)choice.IsChecked=!choice.IsChecked;}),1,0);
            _people.Add(row);
            _choices.Add(person.PlayerId,(row,choice));
        }
        ApplyFilter();
        Refresh();
        // Set after Refresh so an empty friend list leaves this message on screen.
        if(snapshot.Friends.Count==0)_status.Text=L.LoungeInvitation_NoFriends;
    }
    void Refresh()
    {
        var count=_choices.Count(x=>x.Value.Choice.IsChecked&&!_sent.Contains(x.Key));
        _send.Text=count==0?L.LoungeInvitation_ChooseFriends:L.LoungeInvitation_SendCount(count);
    }
    void ApplyFilter()
    {
        // A row stays visible when its button text contains the trimmed search text, ignoring
        // case; an empty search matches every row, and " ann " matches "Joanna".
        foreach(var value in _choices.Values)
            value.Item1.IsVisible=value.Item1 is Grid grid&&grid.Children.OfType<Button>().Any(button=>(button.Text??"").Contains(_search.Text?.Trim()??"",StringComparison.CurrentCultureIgnoreCase));
    }
    /// <summary>
    /// Also forgets which friends were already invited.
    /// </summary>
    protected override void ClearSnapshot(){_people.Clear();_choices.Clear();_sent.Clear();_status.Text=Empty;}
    Task SelectVisible()
    {
        // Skips sent (disabled) and filtered-out rows; each newly checked box raises
        // CheckedChanged, which refreshes the button label.
        foreach(var value in _choices.Values)if(value.Item2.IsEnabled&&value.Item1.IsVisible)value.Item2.IsChecked=true;
        return Task.CompletedTask;
    }
}
