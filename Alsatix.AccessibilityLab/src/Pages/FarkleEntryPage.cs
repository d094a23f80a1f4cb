/*
 * Builds the Farkle entry screen. Two pickers choose the player count and target score, and these
 * feed each way of starting a game: online matchmaking, a private table, or a local practice game
 * saved as JSON in preferences. The online and private buttons start disabled. They are enabled
 * only after an appearance refreshes the server's game catalog and finds an online Farkle entry
 * with a supported rules version. A per-visit cancellation source lets a later appearance, or
 * leaving the page, discard an earlier check's result.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;
using System.Text.Json;
using Alsatix.AccessibilityLab.Controls;
using Alsatix.AccessibilityLab.Services;
using Alsatix.Contracts;
using Alsatix.Farkle;
using Alsatix.Localization;
using GameIds = Alsatix.Presentation.GameIds;

namespace Alsatix.AccessibilityLab.Pages;
public sealed class FarkleEntryPage : ClubPage
{ private readonly Button _online, _friends, _resume;
  private readonly Label _availability=GameStyle.Label(L.FarkleEntry_Checking,15,GameStyle.Muted); private CancellationTokenSource? _visit;
  public FarkleEntryPage():base(L.FarkleEntry_Name)
  { GameStyle.BindGameBackground(this, GameIds.Farkle); var logo=new Image{Source=GameStyle.GameArt(GameIds.Farkle),HeightRequest=150,Aspect=Aspect.AspectFit}; AutomationProperties.SetIsInAccessibleTree(logo,false); Body.Add(logo);
    var heading=GameStyle.Title(L.FarkleEntry_Heading,30); heading.TextColor=GameStyle.GameTitle; Body.Add(heading); var f=new VerticalStackLayout{Spacing=12}; var count=new Picker{Title=L.FarkleEntry_Players,ItemsSource=new[]{L.FarkleEntry_Two,L.FarkleEntry_Three,L.FarkleEntry_Four},SelectedIndex=0,MinimumHeightRequest=50}; SemanticProperties.SetDescription(count,L.FarkleEntry_PlayersSpeech); f.Add(count);
    var target=new Picker{Title=L.FarkleEntry_Target,ItemsSource=new[]{L.FarkleEntry_Thousand,L.FarkleEntry_FifteenHundred,L.FarkleEntry_TwoThousand},SelectedIndex=0,MinimumHeightRequest=50}; SemanticProperties.SetDescription(target,L.FarkleEntry_TargetSpeech); f.Add(target); f.Add(GameStyle.Label(L.FarkleEntry_Intro,17));
    // Maps the target picker index to a score: 1 gives 1500, 2 gives 2000, and any other index,
    // including 0 or -1 with nothing selected, gives 1000.
    string Rules()=>OnlineFarkleRules.Current(target.SelectedIndex switch{1=>1500,2=>2000,_=>1000});
    var start=new MatchStartOptions(GameIds.Farkle,false);
    f.Add(start);
    // The player count is the picker index plus two, so index 0 (two players) yields 2 and index 2
    // yields 4.
    _online=MatchStartOptions.StartButton("Farkle.Online",()=>Open(OnlineGameNavigation.For(Rules(),count.SelectedIndex+2,true,true,start.TimeControl)));
    _friends=GameStyle.Button(L.FarkleEntry_Friends,"Farkle.Friends",()=>Open(new PrivateTablePage(playerCount:count.SelectedIndex+2,rulesVersion:Rules())));
    _online.IsEnabled=_friends.IsEnabled=false; f.Add(_online); f.Add(new TableStartNotice()); f.Add(_friends); f.Add(_availability);
    // Confirmation is asked only when a save already exists, and declining leaves that save
    // untouched. Otherwise the new game's state is written under SaveKey before the game page
    // opens.
    _resume=GameStyle.Button(L.FarkleEntry_Resume,"Farkle.Resume",()=>Resume()); f.Add(_resume); f.Add(GameStyle.Button(L.FarkleEntry_NewPractice,"Farkle.NewPractice",async()=>{if(Preferences.Default.ContainsKey(SaveKey) && !await DisplayAlertAsync(L.FarkleEntry_NewTitle,L.FarkleEntry_Replace,L.FarkleEntry_Yes,L.FarkleEntry_No))return;var s=new FarkleGame(count.SelectedIndex+2,rulesVersion:Rules()).Save();Preferences.Default.Set(SaveKey,JsonSerializer.Serialize(s));Open(new FarkleGamePage(s));}));
    f.Add(GameStyle.Button(L.FarkleEntry_Rules,"Farkle.Rules",()=>Open(new FarkleRulesPage())));
    Body.Add(GameStyle.Surface(f,null,18));
  }
  /// <summary>
  /// Preferences key for the single local practice save, read by Resume, the new-practice button
  /// and OnAppearing.
  /// </summary>
  internal const string SaveKey="farkle.local.v1";
  /// <summary>
  /// Any exception from reading, deserializing or restoring the save is caught and reported in the
  /// availability label, so the game page is not opened.
  /// </summary>
  void Resume()
  { try{var s=JsonSerializer.Deserialize<FarkleSavedState>(Preferences.Default.Get<string>(SaveKey,null));if(s is null)throw new JsonException();FarkleGame.Restore(s);Open(new FarkleGamePage(s));}catch{_availability.Text=L.FarkleEntry_RestoreFailed;}
  }
  /// <summary>
  /// Each appearance cancels and disposes the previous visit's source and disables the online
  /// buttons until this check finishes.
  /// </summary>
  protected override async void OnAppearing()
  { base.OnAppearing();_visit?.Cancel();_visit?.Dispose();var visit=_visit=new CancellationTokenSource();_resume.IsVisible=Preferences.Default.ContainsKey(SaveKey);_online.IsEnabled=_friends.IsEnabled=false;
    await OnlineServices.Current.InitializeAsync();var server=OnlineServices.Current.Server;if(visit.IsCancellationRequested)return;if(server is null){_availability.Text=L.FarkleEntry_NoServer;return;}
    // The result is dropped if this visit was cancelled or the server changed during the refresh,
    // so a stale catalog cannot re-enable the buttons.
    try{var catalog=await GameCatalogService.RefreshAsync(server,visit.Token);if(visit.IsCancellationRequested||server!=OnlineServices.Current.Server)return;bool ok=catalog.Games.Any(c=>c.GameId==GameIds.Farkle && OnlineFarkleRules.Supports(c.RulesVersion)&&c.Online);_online.IsEnabled=_friends.IsEnabled=ok;_availability.Text=ok?L.FarkleEntry_Online:L.FarkleEntry_Unsupported;}
    catch(Exception){if(!visit.IsCancellationRequested)_availability.Text=L.FarkleEntry_CheckFailed;}
  }
  /// <summary>
  /// Cancelling here stops a pending check from changing the page after it is left. The source
  /// itself is disposed at the next appearance.
  /// </summary>
  protected override void OnDisappearing()
  { _visit?.Cancel();base.OnDisappearing();
  }
}
/// <summary>
/// Read-only rules page opened by the entry screen's rules button.
/// </summary>
public sealed class FarkleRulesPage : ClubPage
{ public FarkleRulesPage():base(L.FarkleEntry_Rules)
  { Body.Add(GameStyle.Title(L.FarkleEntry_RulesHeading,28)); Body.Add(GameStyle.Label(L.Farkle_Rules,18)); Body.Add(GameStyle.Label(L.FarkleEntry_RulesOrigin,15,GameStyle.Muted));
  }
}
