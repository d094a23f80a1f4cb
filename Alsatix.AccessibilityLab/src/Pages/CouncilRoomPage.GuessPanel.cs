/*
 * Holds small helper objects for a MAUI council room page, each keeping a reference to the page
 * plus the state one control handler needs. GuessPanel holds the guessing-game controls and
 * rebuilds their text, visibility and enabled state from the latest activities snapshot in Update.
 * Its action methods pass CouncilActivityEdit values or confirmation prompts to the page, and
 * those results come back through later Update calls. Update clears the typed input and hides the
 * word whenever the shown game or step changes. It asks the page for a sheet resize only when a
 * layout key built from size-affecting content changes.
 */
using Microsoft.Maui.Accessibility;
using Microsoft.Maui.Controls;
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Alsatix.Client;
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.Presentation.ViewModels;
using CA = ada.ctq;
namespace Alsatix.AccessibilityLab.Pages;
public sealed partial class CouncilRoomPage:ContentPage{
 private sealed partial class AccessTokenScope{
  internal async Task<string?> TokenAsync(){
   // Returns null without calling the service when A() returns false.
   return A()?await services.AccessTokenAsync():null;
  }
 }
 private sealed class GuessPanel{
  /// <summary>
  /// Set only by the describer's show/hide button; Update resets it when the game or step changes.
  /// </summary>
  public bool reveal;
  public CouncilRoomPage page;
  /// <summary>
  /// With shownStep, records which game and step the panel content belongs to. shownStep is -1 when
  /// there is no game.
  /// </summary>
  public Guid? shownGame;
  public int shownStep;
  public Editor input;
  /// <summary>
  /// Set by OpenAsync and consumed by the next Update that sees the registration phase.
  /// </summary>
  public bool autoJoin;
  public Label status;
  public Border ending;
  public Label endingText;
  public Label timer;
  public Button showWord;
  public Label word;
  public Button submit;
  public Label feedback;
  public Label hint;
  public Button microphone;
  public Button done;
  public Label clues;
  public Label[] rows;
  public Button join;
  public Label seatHint;
  public Button leave;
  public Button begin;
  public Button start;
  public Button stop;
  /// <summary>
  /// Key from the previous Update, used to skip resizes when nothing size-relevant changed.
  /// </summary>
  public string layoutKey;
  /// <summary>
  /// Compared with the page's sheet generation so a queued resize is dropped once the generations
  /// differ.
  /// </summary>
  public int generation;
  /// <summary>
  /// Flips the flag and refreshes so Update shows or hides the word label. The word is announced
  /// only when revealing and only if a word is present.
  /// </summary>
  internal Task ToggleWordAsync(){
   reveal=!reveal;
   page.RefreshActivities();
   if(reveal){
    var secret=page._model.Snapshot?.Activities?.Guess?.Word;
    if(secret!=null)SemanticScreenReader.Default.Announce(L.LoungeGuessPanel_PrivateWord(CouncilWordText.Display(secret)));
   }
   return Task.CompletedTask;
  }
  internal async Task SubmitAsync(){
   var g=page._model.Snapshot?.Activities?.Guess;
   // Drops a submission typed for a game or step that is no longer current.
   if(g==null||g.Id!=shownGame||g.Step!=shownStep)return;
   var text=input.Text;
   // The callback clears the editor only if its text is unchanged, so text typed while the request
   // was pending is kept.
   await page.ApplyActivityEditAsync(new CouncilActivityEdit(CA.dl(),g.Describer==page._model.Snapshot.ViewerId?CA.aav():CA.dl(),g.Id,null,text,null,null,180,false,0,null,null,null,null,g.Step,null),()=>{if(input.Text==text)input.Text=CA.an();return Task.CompletedTask;});
  }
  internal Task EndAsync(){
   return page.ConfirmGuessActionAsync(CA.tL(),L.LoungeGuessPanel_EndTitle,L.LoungeGuessPanel_EndConfirm,L.LoungeGuessPanel_End);
  }
  internal Task DoneAsync(){
   var g=page._model.Snapshot?.Activities?.Guess;
   // Nothing is sent when no game exists.
   if(g==null)return Task.CompletedTask;
   return page.ApplyActivityEditAsync(new CouncilActivityEdit(CA.dl(),CA.rl(),g.Id,null,null,null,null,180,false,0,null,null,null,null,null,null),null);
  }
  internal Task LeaveAsync(){
   return page.ConfirmGuessActionAsync(CA.dR(),L.LoungeGuessPanel_LeaveTitle,L.LoungeGuessPanel_LeaveConfirm,L.LoungeGuessPanel_Leave);
  }
  internal Task BeginAsync(){
   return page.ConfirmGuessActionAsync(CA.dq(),L.LoungeGuessPanel_StartTitle,L.LoungeGuessPanel_StartConfirm,L.LoungeGuessPanel_Begin);
  }
  internal Task OpenAsync(){
   // The flag is raised before sending, so the registration phase produced by this edit triggers
   // an automatic join.
   autoJoin=true;
   return page.ApplyActivityEditAsync(new CouncilActivityEdit(CA.dl(),CA.BQ(),null,null,null,null,null,180,false,0,null,null,null,null,null,null),null);
  }
  internal Task CancelAsync(){
   return page.ConfirmGuessActionAsync(CA.gR(),L.LoungeGuessPanel_CancelTitle,L.LoungeGuessPanel_CancelConfirm,L.LoungeGuessPanel_Cancel);
  }
  internal Task ShowRulesAsync(){
   // The rule paragraphs are joined with no separator, so each localized string carries its own
   // spacing.
   return page.DisplayAlertAsync(L.LoungeGuessPanel_RyvoRules,string.Concat(new[]{L.LoungeGuessPanel_RulesJoin,L.LoungeGuessPanel_RulesClues,L.LoungeGuessPanel_RulesPoints,L.LoungeGuessPanel_RulesLeave,L.LoungeGuessPanel_RulesCurrency}),L.LoungeGuessPanel_Understood);
  }
  internal void Update(CouncilActivitiesSnapshot activities){
   var g=activities.Guess;
   var viewer=page._model.Snapshot.ViewerId;
   if(g==null||g.Id!=shownGame||g.Step!=shownStep){
    shownGame=g?.Id;
    shownStep=g?.Step??-1;
    reveal=false;
    input.Text=CA.an();
   }
   var registering=g?.Phase==CA.dr();
   var playing=g?.Phase==CA.DS();
   var me=g?.Players.FirstOrDefault(p=>p.PlayerId==viewer);
   var describing=playing&&g?.Describer==viewer;
   var guessing=playing&&me!=null&&me.Active&&!me.Solved&&!describing;
   var member=page._model.Snapshot.Members.FirstOrDefault(m=>m.PlayerId==viewer);
   // Remaining seconds are rounded up and clamped at zero. For example, 12.2 s left shows 13, and
   // a past or missing EndsAt gives 0, which disables input, submit, done, join and begin.
   var seconds=g?.EndsAt is DateTimeOffset endsAt?Math.Max(0,(int)Math.Ceiling((endsAt-page.EstimatedServerNow(activities)).TotalSeconds)):0;
   status.IsVisible=g!=null;
   // Uses the short status form when the page is under 500 high, while the screen-reader
   // description below always uses the full form.
   status.Text=g==null?CA.an():CouncilGuessText.Status(g,viewer,page.Height<500d);
   ending.IsVisible=g?.Phase==CA.QV();
   if(ending.IsVisible)endingText.Text=CouncilGuessText.Status(g,viewer,false);
   // Status and the ending border are never shown together; while the ending border is hidden,
   // status stays visible even with no game.
   status.IsVisible=!ending.IsVisible;
   if(g!=null)SemanticProperties.SetDescription(status,CouncilGuessText.Status(g,viewer,false));
   timer.IsVisible=registering||playing;
   // Registration time is split into minutes and seconds, so 125 seconds shows 2 and 5.
   timer.Text=registering?L.LoungeGuessPanel_RegistrationTime(seconds/60,seconds%60):playing?seconds>0?L.LoungeGuessPanel_Seconds(seconds):L.LoungeGuessPanel_Resolving:CA.an();
   showWord.IsVisible=describing&&g?.Word!=null;
   showWord.Text=reveal?L.LoungeGuessPanel_HideWord:L.LoungeGuessPanel_ShowWord;
   word.IsVisible=reveal&&showWord.IsVisible;
   word.Text=word.IsVisible?L.LoungeGuessPanel_PrivateWord(CouncilWordText.Display(g.Word)):CA.an();
   input.IsVisible=submit.IsVisible=describing||guessing;
   // Clues may be up to 120 characters and guesses up to 50.
   input.MaxLength=describing?120:50;
   input.Placeholder=describing?L.LoungeGuessPanel_CluePlaceholder:L.LoungeGuessPanel_GuessPlaceholder;
   SemanticProperties.SetDescription(input,describing?L.LoungeGuessPanel_ClueSpeech:L.LoungeGuessPanel_AnswerSpeech);
   input.IsEnabled=page._model.CanAct&&seconds>0;
   submit.Text=describing?L.LoungeGuessPanel_SendClue:L.LoungeGuessPanel_ConfirmAnswer;
   // A describer can send at most five clues; whitespace-only text never enables submit.
   submit.IsEnabled=page._model.CanAct&&seconds>0&&!string.IsNullOrWhiteSpace(input.Text)&&(!describing||g.Clues.Length<5);
   var attempt=g?.Attempt;
   // Shows feedback for the current step's attempt, or for a correct attempt from an earlier step,
   // which gets the previous-turn suffix.
   feedback.IsVisible=attempt!=null&&(attempt.Step==g.Step||attempt.Correct);
   feedback.Text=feedback.IsVisible?CouncilGuessText.Attempt(g.Attempt)+(g.Attempt.Step==g.Step?CA.an():L.LoungeGuessPanel_PreviousTurn):CA.an();
   hint.IsVisible=playing;
   // With 2 clues sent, this shows 3 left.
   hint.Text=describing?L.LoungeGuessPanel_CluesLeft(5-g.Clues.Length):L.LoungeGuessPanel_GuessHint;
   microphone.IsVisible=describing;
   microphone.Text=(page._voice?.MicrophoneEnabled??false)?L.LoungeGuessPanel_CloseMic:L.LoungeGuessPanel_OpenMic;
   done.IsVisible=describing;
   done.IsEnabled=page._model.CanAct&&seconds>0;
   // Clues are numbered from 1, for example "1. red".
   clues.Text=g!=null&&g.Clues.Length!=0?string.Join(CA.bF(),g.Clues.Select((clue,index)=>$"{index+1}. {clue.Text}")):playing?L.LoungeGuessPanel_WaitingClue:L.LoungeGuessPanel_Prepare;
   // In the ending phase, solved players come first, then higher points, then lower seat;
   // otherwise the snapshot order is kept.
   var players=g==null?Array.Empty<CouncilGuessPlayer>():g.Phase==CA.QV()?g.Players.OrderByDescending(p=>p.Solved).ThenByDescending(p=>p.Points).ThenBy(p=>p.Seat).ToArray():g.Players;
   // Rows are a fixed set: extra players are not shown and unused rows are hidden. Seats are
   // displayed 1-based, and the left marker takes precedence over describer and solved.
   for(int i=0;i<rows.Length;i++){
    var person=g?.Registered.ElementAtOrDefault(i);
    var player=players.ElementAtOrDefault(i);
    rows[i].IsVisible=registering?person!=null:player!=null;
    rows[i].Text=registering?person?.Name??CA.an():player!=null?L.LoungeGuessPanel_Player(player.Name,player.Seat+1,player.Points)+(!player.Active?L.LoungeGuessPanel_Left:g.Describer==player.PlayerId?L.LoungeGuessPanel_Describer:player.Solved?L.LoungeGuessPanel_Solved:CA.an()):CA.an();
   }
   var registered=g!=null&&g.Registered.Any(p=>p.PlayerId==viewer);
   join.IsVisible=registering&&!registered;
   // Joining needs a seat, no mute, room below the catalog maximum and time left; with no game,
   // the count comparison is false.
   join.IsEnabled=page._model.CanAct&&member!=null&&member.Seat.HasValue&&!member.Muted&&g?.Registered.Length<CouncilActivityCatalog.GuessMaximumPlayers&&seconds>0;
   // The flag is cleared on the first registration Update even if join cannot be clicked then.
   if(autoJoin&&registering){
    autoJoin=false;
    if(join.IsVisible&&join.IsEnabled)join.SendClicked();
   }
   seatHint.IsVisible=registering&&member?.Seat==null;
   leave.IsVisible=registering&&registered||playing&&(me?.Active??false);
   leave.IsEnabled=page._model.CanAct;
   leave.Text=registering?L.LoungeGuessPanel_CancelRegistration:L.LoungeGuessPanel_Withdraw;
   // Begin is offered to activity managers who are the organizer or the owner, and needs at least
   // two registered players.
   begin.IsVisible=registering&&page.ActivityManager&&(g!=null&&g.Organizer.PlayerId==viewer||page._model.Snapshot.IsOwner);
   begin.IsEnabled=page._model.CanAct&&g?.Registered.Length>=2&&seconds>0;
   start.IsVisible=!registering&&!playing&&page.ActivityManager;
   start.IsEnabled=page._model.CanAct;
   start.Text=g?.Phase==CA.QV()?L.LoungeGame_NewRound:L.LoungeGame_Open;
   stop.IsVisible=(registering||playing)&&page.ActivityManager;
   stop.IsEnabled=page._model.CanAct;
   // A change in any part of this key queues exactly one dispatched resize.
   var key=$"{g?.Id}{CA.Ii()}{g?.Step}{CA.Ii()}{g?.Registered.Length}{CA.Ii()}{g?.Clues.Length}{CA.Ii()}{guessing}{CA.Ii()}{reveal}{CA.Ii()}{feedback.IsVisible}";
   if(key!=layoutKey){
    layoutKey=key;
    page.Dispatcher.Dispatch(RefreshSheet);
   }
  }
  void RefreshSheet(){
   // Skips the resize if the page's generation moved on after dispatch.
   if(page._sheetGeneration==generation)page.SizeActivitySheet();
  }
  /// <summary>
  /// Re-running the refresh on each keystroke keeps submit's enabled state in step with the typed
  /// text.
  /// </summary>
  internal void OnTextChanged(object? sender,TextChangedEventArgs e){
   page.RefreshActivities();
  }
  /// <summary>
  /// Below 500 high, status takes one column and the timer sits beside it in row 0; otherwise
  /// status spans two columns and the timer moves to row 1, column 0.
  /// </summary>
  internal void AdaptToHeight(){
   var compact=page.Height<500d;
   Grid.SetColumnSpan(status,compact?1:2);
   Grid.SetColumn(timer,compact?1:0);
   Grid.SetRow(timer,compact?0:1);
   var g=page._model.Snapshot?.Activities?.Guess;
   if(g!=null)status.Text=CouncilGuessText.Status(g,page._model.Snapshot.ViewerId,compact);
  }
 }
 private sealed class SeatOffer{
  public CouncilRoomPage page;
  public int seat;
  public CouncilMember member;
  internal Task TakeAsync(){
   // Grants the captured seat to the captured member.
   return page.PerformAsync(CouncilAction.GrantSeat,member.PlayerId,seat);
  }
 }
 private sealed class ImageBytes{
  public byte[] bytes;
  internal Stream Open(){
   // Each call returns a new stream over the same array.
   return new MemoryStream(bytes);
  }
 }
 private sealed class SnapshotActions{
  public CouncilRoomPage page;
  public CouncilSnapshot s;
  internal Task CloseAsync(){
   // Closing passes no player or seat.
   return page.PerformAsync(CouncilAction.Close,null,null,null,CA.tl());
  }
 }
}
