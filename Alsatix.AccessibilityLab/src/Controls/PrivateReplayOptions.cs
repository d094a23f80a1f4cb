/*
 * Shows the private table's replay settings (game, clock, disconnection policy) and starts a
 * replay with them. UpdateFromModel loads the pickers from the view model's table only when the
 * table changes, or when its revision changes and the user has no unsaved edits. Picker events
 * mark edits as dirty, while the _setting flag keeps programmatic loads from doing so. Save builds
 * the replay configuration from the current selections.
 */
using System.Linq;
using Microsoft.Maui.Controls;
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.Presentation.ViewModels;
using Alsatix.Presentation;
using Alsatix.Presentation.Services;
namespace Alsatix.AccessibilityLab.Controls;
internal sealed class PrivateReplayOptions : ContentView {
 private readonly PrivateTableViewModel _model;
 private readonly Picker _game=new(){Title=L.Private_Game,MinimumHeightRequest=48,AutomationId=TestIds.PrivateReplayGame},_clock=new(){Title=L.MatchStart_ChessTime,MinimumHeightRequest=48,AutomationId=TestIds.PrivateReplayClock},_policy=new(){Title=L.Private_Disconnection,MinimumHeightRequest=48,AutomationId=TestIds.PrivateReplayDisconnection};
 private readonly Label _group=GameStyle.Label(TestIds.PrivateReplayGroup,15);
 private readonly Button _start;
 /// <summary>
 /// Parallel to the game picker's items, so a picker index also indexes this array.
 /// </summary>
 private PrivateTableViewModel.GameChoice[] _games=[];
 private string[] _clocks=[];
 private Guid? _table;
 /// <summary>
 /// Starts at -1 so the first table seen always differs.
 /// </summary>
 private long _revision=-1;
 private bool _setting,_dirty;
 /// <summary>
 /// Policy index 0 means wait and index 1 means bot, and Save and UpdateFromModel rely on that
 /// order. Changing the game also refills the clocks.
 /// </summary>
 public PrivateReplayOptions(PrivateTableViewModel model){_model=model;IsVisible=false;var stack=new VerticalStackLayout{Spacing=12};stack.Add(GameStyle.SectionTitle(L.Private_ReplayHeading,22));stack.Add(_group);stack.Add(GameStyle.Label(L.Private_ReplayHint,15,GameStyle.Muted));_policy.ItemsSource=new[]{L.Private_ReplayWait,L.Private_ReplayBot};stack.Add(GameStyle.Label(L.Private_Game,15));stack.Add(_game);stack.Add(GameStyle.Label(L.MatchStart_ChessTime,15));stack.Add(_clock);stack.Add(GameStyle.Label(L.Private_Disconnection,15));stack.Add(_policy);_start=GameStyle.Button(L.MatchStart_Play,TestIds.PrivateReplayStart,Save);stack.Add(_start);Content=GameStyle.Surface(stack,null,24);_game.SelectedIndexChanged+=(_,_)=>{if(_setting)return;_dirty=true;Populate(null);};_clock.SelectedIndexChanged+=(_,_)=>{if(!_setting)_dirty=true;};_policy.SelectedIndexChanged+=(_,_)=>{if(!_setting)_dirty=true;};}
 /// <summary>
 /// If the table's own rules are not among the games allowed for its player count, they are put
 /// first so the current setting can always be selected.
 /// </summary>
 internal void UpdateFromModel(){IsVisible=_model.CanReviewReplay;var table=_model.Table;if(table is null||!IsVisible)return;if(_table!=table.TableId||(!_dirty&&_revision!=table.Revision)){_setting=true;_table=table.TableId;_revision=table.Revision;_games=PrivateTableViewModel.Games.Where(game=>PrivateTableViewModel.Counts(game.Rules).Contains(table.PlayerCount)).ToArray();if(!_games.Any(game=>game.Rules==table.RulesVersion))_games=[new(table.RulesVersion,PrivateTableViewModel.NameForRules(table.RulesVersion)),.._games];_game.ItemsSource=_games.Select(game=>game.Label).ToArray();_game.SelectedIndex=Array.FindIndex(_games,game=>game.Rules==table.RulesVersion);Populate(table.TimeControl);_policy.SelectedIndex=table.Options?.DisconnectPolicy==TableOptionWire.DisconnectBot?1:0;_setting=false;}
// The group text and enabled states are refreshed on every call, even when the pickers are not
// reloaded.
_group.Text=L.Private_ReplayGroup(table.PlayerCount,string.Join(L.Common_ListSeparator,table.Members.Where(member=>member.Status==TableMembershipStates.Joined).OrderBy(member=>member.SeatIndex).Select(member=>member.Player.Name)));_start.IsEnabled=_game.IsEnabled=_clock.IsEnabled=_policy.IsEnabled=_model.CanAct&&!_model.HasPendingSession;}
 /// <summary>
 /// When the code is not found, IndexOf gives -1, and Math.Max then picks the first clock.
 /// </summary>
 private void Populate(string? code){if(_game.SelectedIndex<0)return;_clocks=GameTimeControls.Codes(_games[_game.SelectedIndex].Rules==TableRulesVersion.Chess);_clock.ItemsSource=_clocks.Select(LocalizedTimeControls.Label).ToArray();_clock.SelectedIndex=Math.Max(0,Array.IndexOf(_clocks,code??TableRulesVersion.Chess));}
 /// <summary>
 /// Dirty is cleared before the await, so a later table revision reloads the pickers.
 /// </summary>
 private async void Save(){var configuration=_model.ReplayConfiguration;if(configuration is null||_game.SelectedIndex<0||_clock.SelectedIndex<0)return;_dirty=false;await _model.StartReplayAsync(configuration with{RulesVersion=_games[_game.SelectedIndex].Rules,TimeControl=_clocks[_clock.SelectedIndex],Options=new(_policy.SelectedIndex==1?TableOptionWire.DisconnectBot:TableOptionWire.DisconnectWait)});}}
