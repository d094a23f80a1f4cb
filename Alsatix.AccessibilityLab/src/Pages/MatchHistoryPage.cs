/*
 * Lists the player's finished matches from Model.History as cards and offers a button that loads
 * older entries. Render syncs the list, shows the empty state only once data has arrived with no
 * rows, and shows the load-more button while the model reports more history. The button is
 * disabled while the model is busy.
 */
using Alsatix.AccessibilityLab.Controls;
using Alsatix.Localization;
namespace Alsatix.AccessibilityLab.Pages;
public sealed class MatchHistoryPage:GrowthPage
{
 readonly GrowthList<Alsatix.Contracts.PlayerMatchHistoryEntry> _rows;
 readonly Button _more;
 readonly View _empty=GrowthVisual.EmptyState(L.Profile_History_Empty);
 public MatchHistoryPage():base(L.Profile_History)
 {Body.Add(GrowthVisual.Header(L.Profile_History_Title,null,null));_rows=new(c=>c.MatchId.ToString(),_=>new HistoryCard(),(view,item)=>((HistoryCard)view).Set(item)){Spacing=10};
  Body.Add(_rows);Body.Add(_empty);
  _more=GameStyle.Button(L.Profile_History_Older,Constants.ProfileCategory,LoadMore,true,false,false);
  Body.Add(_more);}
 protected override void Render()
 {_rows.Sync(Model.History);
  // HasData keeps the empty message hidden before the first load.
  _empty.IsVisible=Model.HasData&&Model.History.Count==0;
  _more.IsVisible=Model.HasMoreHistory;
  _more.IsEnabled=!Model.IsBusy;}
 async void LoadMore()=>await Model.LoadMoreHistoryAsync();
 sealed class HistoryCard:ContentView
 {
  readonly Label _title=GameStyle.Label(string.Empty,18,null,true),_detail=GameStyle.Label(string.Empty,14,GameStyle.Muted,false);
  public HistoryCard()
  {var layout=new VerticalStackLayout{Spacing=7};layout.Children.Add(_title);layout.Children.Add(_detail);Content=GrowthVisual.Card(layout,16);}
  public void Set(Alsatix.Contracts.PlayerMatchHistoryEntry item)
  {_title.Text=GrowthVisual.GameName(item.GameCode)+Constants.ReceiptSeparator+(item.Outcome.ToLowerInvariant() switch{var value when value==Constants.WinOutcome||value==Constants.WinOutcomeAlternate=>L.Profile_Outcome_Win,
                                                                                              var value when value==Constants.LossOutcome||value==Constants.LossOutcomeAlternate=>L.Profile_Outcome_Loss,
                                                                                              var value when value==Constants.DrawOutcome=>L.Result_Draw,
                                                                                              var value when value==Constants.ForfeitOutcome||value==Constants.WithdrawnOutcomeAlternate=>L.Profile_Outcome_Withdrawn,
                                                                                              var value when value==Constants.TimeoutOutcome=>L.Profile_Outcome_Cancelled,
                                                                                              _=>item.Outcome});
   // Completion time is shown in the device's local time, in the UI culture's format.
   _detail.Text=item.CompletedAt.ToLocalTime().ToString(Constants.DateTimeFormat,UiText.Culture);}
 }
}
