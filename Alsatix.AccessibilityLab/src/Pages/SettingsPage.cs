/*
 * Builds the settings screen once, in the constructor, as a column of framed sections: account
 * links, navigation buttons, a language picker, a latency panel, switches and pickers that write
 * straight to static preference holders, help and diagnostics sharing. Most controls read their
 * starting value when created and write back from their change handler, so each preference holder
 * stays the one source of truth. The language section is the stateful part. Its local functions
 * share a selection counter, a pending request and two guard flags. They also rely on
 * `_languageLife`, which `OnAppearing` creates and `OnDisappearing` cancels, so work still running
 * after the page is left leaves the controls untouched.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Alsatix.AccessibilityLab.Controls;
using Alsatix.AccessibilityLab.Services;
using Alsatix.Localization;
using Alsatix.Presentation.Services;
using Alsatix.Presentation.ViewModels;
using Microsoft.Maui.Accessibility;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;

namespace Alsatix.AccessibilityLab.Pages;
/// <summary>
/// `_languageLife` exists only while the page is showing and is null otherwise; the language
/// handlers use that null as their "page inactive" test. `_languageChanged` holds the language
/// section's `Restore` so the lifecycle methods can rerun it. `accountButton` is declared as null
/// first so the `updateAccount` lambda can capture it before it is assigned. The lambda adds the
/// account name to the button's spoken description when a name exists. It keeps `_accountInfo` out
/// of the accessibility tree when that text is empty or equals `L.Profile_Ready`. It runs on every
/// view-model property change, plus once right after the button exists.
/// </summary>
public sealed class SettingsPage : ClubPage { private readonly ProfileViewModel _viewModel; private CancellationTokenSource _languageLife; private Action _languageChanged; private readonly ServerLatencyPanel _latency = new(); private readonly Label _accountName = GameStyle.Label(UiText.RightToLeftMark, 20, GameStyle.Ink, true); private readonly Label _accountInfo = GameStyle.Label(UiText.RightToLeftMark, 16, GameStyle.Muted, false); public SettingsPage() : base(L.Navigation_Settings) { _viewModel=new ProfileViewModel(OnlineServices.Current, MainThread.BeginInvokeOnMainThread); BindingContext=_viewModel; _accountName.SetLocalizedBinding(Label.TextProperty, nameof(ProfileViewModel.AccountName)); _accountInfo.SetLocalizedBinding(Label.TextProperty, nameof(ProfileViewModel.AccountInfo)); Body.Add(GameStyle.SeenOnly(GameStyle.Title(L.Settings_Title, 30))); var account=new VerticalStackLayout{Spacing=12}; account.Add(GameStyle.SeenOnly(_accountName)); account.Add(_accountInfo); Button accountButton=null; Action updateAccount=()=>{SemanticProperties.SetDescription(accountButton,string.IsNullOrEmpty(_viewModel.AccountName)?L.Settings_Account:L.Accessibility_Detail(L.Settings_Account,_viewModel.AccountName));AutomationProperties.SetIsInAccessibleTree(_accountInfo,_viewModel.AccountInfo.Length>0&&_viewModel.AccountInfo!=L.Profile_Ready);}; accountButton=GameStyle.Button(L.Settings_Account,"utility.account",()=>Open(new AccountPage()),false,false,false); _viewModel.PropertyChanged+=(_,_)=>updateAccount(); updateAccount(); account.Add(accountButton); Body.Add(GameStyle.Surface(account));
 Body.Add(GameStyle.Button(L.Settings_Security,"utility.securityOpen",()=>Open(new AccountSecurityPage()),true,false,false));
 Body.Add(GameStyle.Button(L.Settings_Privacy,"utility.privacy",()=>Open(new PrivacyPage()),true,false,false));
 Body.Add(GameStyle.Button(L.Blocked_Title,"utility.blocked",()=>Open(new BlockedPlayersPage()),true,false,false));
 Body.Add(GameStyle.Button(L.Notifications_Title,"utility.notifications",()=>Open(new NotificationSettingsPage()),true,false,false));
 // The lambda is static, so it captures nothing from the page and only starts the release share.
 Body.Add(GameStyle.Button(L.Settings_Share,"utility.share",static async()=>await AppShare.ShareAsync()));
 Body.Add(GameStyle.Button(L.Settings_About,"utility.about",()=>Open(new AboutPage())));
 // Called at this point so the language section appears between the About button and the latency
 // panel.
 AddLanguageSection();
 // The panel is only activated and deactivated in `OnAppearing` and `OnDisappearing`, not here.
 Body.Add(_latency);
 Body.Add(GameStyle.Button(L.WindowsUpdate_Check,"utility.windowsUpdate",()=>Open(new WindowsUpdatePage()),true,false,false));
 // The switch sits in the Auto column and its label in the Star column, so long text wraps while
 // the switch stays at the edge. The visible label is wrapped in `GameStyle.SeenOnly`, and the
 // same text goes on the switch as its semantic description. The later switch rows repeat this
 // pattern.
 var keyboard=new VerticalStackLayout{Spacing=12}; keyboard.Add(GameStyle.SeenOnly(GameStyle.SectionTitle(L.WindowsKeyboard_SettingsTitle))); keyboard.Add(GameStyle.SeenOnly(GameStyle.Label(L.WindowsKeyboard_LettersDescription,17,GameStyle.Muted))); var letters=new Switch{IsToggled=WindowsKeyboardSettings.TableLetters,AutomationId="windowsKeyboard.letters"}; SemanticProperties.SetDescription(letters,L.WindowsKeyboard_LettersSwitch); letters.Toggled+=(_,e)=>WindowsKeyboardSettings.TableLetters=e.Value; var lettersRow=new Grid{ColumnDefinitions={new(GridLength.Star),new(GridLength.Auto)}}; lettersRow.Add(GameStyle.SeenOnly(GameStyle.Label(L.WindowsKeyboard_LettersSwitch,17))); lettersRow.Add(letters,1,0); keyboard.Add(lettersRow); Body.Add(GameStyle.Surface(keyboard));
 // Item order must match `AppearanceSettings`' index: 0 follows the device, 1 is light, 2 is dark.
 // `SelectedIndex` is set in the initializer, before the handler is attached, so opening the page
 // does not write the setting.
 var appearance=new VerticalStackLayout{Spacing=12}; appearance.Add(GameStyle.SeenOnly(GameStyle.SectionTitle(L.Settings_Appearance_Title))); appearance.Add(GameStyle.SeenOnly(GameStyle.Label(L.Settings_Appearance_Description,17,GameStyle.Muted))); var theme=new Picker{Title=L.Settings_Appearance_Picker,AutomationId="theme.mode",ItemsSource=new[]{L.Settings_FollowDevice,L.Settings_Appearance_Light,L.Settings_Appearance_Dark},SelectedIndex=AppearanceSettings.SelectedIndex,HorizontalOptions=LayoutOptions.Fill}; SemanticProperties.SetDescription(theme,L.Settings_Appearance_Picker); theme.SelectedIndexChanged+=(_,_)=>AppearanceSettings.Select(theme.SelectedIndex); appearance.Add(theme); Body.Add(GameStyle.Surface(appearance));
 var music=new VerticalStackLayout{Spacing=12}; music.Add(GameStyle.SeenOnly(GameStyle.SectionTitle(L.Settings_Music_Title))); var background=new Switch{IsToggled=BackgroundMusicSession.Enabled,AutomationId="music.background"}; SemanticProperties.SetDescription(background,L.Settings_Music_Accessible); background.Toggled+=(_,e)=>BackgroundMusicSession.Enabled=e.Value; var musicRow=new Grid{ColumnDefinitions={new ColumnDefinition(GridLength.Star),new ColumnDefinition(GridLength.Auto)}}; musicRow.Add(GameStyle.SeenOnly(GameStyle.Label(L.Settings_Music_Switch,17,GameStyle.Ink))); musicRow.Add(background,1,0); music.Add(musicRow); music.Add(GameStyle.SeenOnly(GameStyle.Label(L.Settings_Music_Description,17,GameStyle.Muted))); Body.Add(GameStyle.Surface(music));
 // The stored value defaults to true when the key was never written. The switch writes back
 // through `GameSoundEffects.SetEnabled` under the same key it reads.
 var effects=new VerticalStackLayout{Spacing=12}; effects.Add(GameStyle.SeenOnly(GameStyle.SectionTitle(L.Settings_Effects_Title))); var enabled=new Switch{IsToggled=Preferences.Default.Get(GameSoundEffects.EnabledPreferenceKey,true),AutomationId="sound.eventEffects"}; SemanticProperties.SetDescription(enabled,L.Settings_Effects_Accessible); enabled.Toggled+=(_,e)=>GameSoundEffects.SetEnabled(GameSoundEffects.EnabledPreferenceKey,e.Value); var effectsRow=new Grid{ColumnDefinitions={new ColumnDefinition(GridLength.Star),new ColumnDefinition(GridLength.Auto)}}; effectsRow.Add(GameStyle.SeenOnly(GameStyle.Label(L.Settings_Effects_Switch,17,GameStyle.Ink))); effectsRow.Add(enabled,1,0); effects.Add(effectsRow); effects.Add(GameStyle.SeenOnly(GameStyle.Label(L.Settings_Effects_Description,17,GameStyle.Muted))); Body.Add(GameStyle.Surface(effects));
 // The whole section is skipped when haptics are unsupported. Turning the switch on plays one
 // vibration as immediate feedback; turning it off does not.
 if(HapticPreferences.Supported){var haptics=new VerticalStackLayout{Spacing=12}; haptics.Add(GameStyle.SeenOnly(GameStyle.SectionTitle(L.Settings_Haptics_Title))); var vibration=new Switch{IsToggled=HapticPreferences.Enabled,AutomationId="haptics.enabled"}; SemanticProperties.SetDescription(vibration,L.Settings_Haptics_Switch); vibration.Toggled+=(_,e)=>{HapticPreferences.Enabled=e.Value; if(e.Value)HapticPreferences.Shake(120);}; var hapticRow=new Grid{ColumnDefinitions={new ColumnDefinition(GridLength.Star),new ColumnDefinition(GridLength.Auto)}}; hapticRow.Add(GameStyle.SeenOnly(GameStyle.Label(L.Settings_Haptics_Switch,17,GameStyle.Ink))); hapticRow.Add(vibration,1,0); haptics.Add(hapticRow); haptics.Add(GameStyle.SeenOnly(GameStyle.Label(L.Settings_Haptics_Description,17,GameStyle.Muted))); Body.Add(GameStyle.Surface(haptics));}
 var motion=new VerticalStackLayout{Spacing=12}; motion.Add(GameStyle.SeenOnly(GameStyle.SectionTitle(L.Settings_Motion_Title))); var motionSwitch=new Switch{IsToggled=GameMotionPreferences.Requested,AutomationId="motion.reduced"}; SemanticProperties.SetDescription(motionSwitch,L.Settings_Motion_Switch); motionSwitch.Toggled+=(_,e)=>GameMotionPreferences.Requested=e.Value; var motionRow=new Grid{ColumnDefinitions={new ColumnDefinition(GridLength.Star),new ColumnDefinition(GridLength.Auto)}}; motionRow.Add(GameStyle.SeenOnly(GameStyle.Label(L.Settings_Motion_Switch,17,GameStyle.Ink))); motionRow.Add(motionSwitch,1,0); motion.Add(motionRow); motion.Add(GameStyle.SeenOnly(GameStyle.Label(L.Settings_Motion_Description,17,GameStyle.Muted))); Body.Add(GameStyle.Surface(motion));
 var social=new VerticalStackLayout{Spacing=12}; social.Add(GameStyle.SeenOnly(GameStyle.SectionTitle(L.Settings_SocialSounds_Title))); var socialSounds=new Switch{IsToggled=SocialSoundSession.Enabled,AutomationId="sound.social"}; SemanticProperties.SetDescription(socialSounds,L.Settings_SocialSounds_Switch); socialSounds.Toggled+=(_,e)=>SocialSoundSession.Enabled=e.Value; social.Add(socialSounds); social.Add(GameStyle.Button(L.Settings_SocialSounds_Library,"sound.library",()=>Open(new SoundLibraryPage()))); social.Add(GameStyle.SeenOnly(GameStyle.Label(L.Settings_SocialSounds_Description,17,GameStyle.Muted))); Body.Add(GameStyle.Surface(social));
 // The revoke button clears consent for the signed-in player's id only, and does nothing when no
 // player is signed in.
 var bot=new VerticalStackLayout{Spacing=12}; bot.Add(GameStyle.SeenOnly(GameStyle.SectionTitle(L.Settings_BotVoice_Title))); var speak=new Switch{IsToggled=BotVoicePreferences.Speak,AutomationId="bot.voice"}; SemanticProperties.SetDescription(speak,L.Settings_BotVoice_Accessible); speak.Toggled+=(_,e)=>BotVoicePreferences.Speak=e.Value; var botVoiceRow=new Grid{ColumnDefinitions={new ColumnDefinition(GridLength.Star),new ColumnDefinition(GridLength.Auto)}}; botVoiceRow.Add(GameStyle.SeenOnly(GameStyle.Label(L.Settings_BotVoice_Switch,17,GameStyle.Ink))); botVoiceRow.Add(speak,1,0); bot.Add(botVoiceRow); bot.Add(GameStyle.SeenOnly(GameStyle.Label(L.Settings_BotVoice_Description,17,GameStyle.Muted))); var revoke=GameStyle.Button(L.Settings_BotVoice_Revoke,"bot.voiceRevoke",()=>{var profile=OnlineServices.Current.Player;if(profile!=null)BotVoicePreferences.SetConsent(profile.PlayerId,false);}); bot.Add(revoke);
 // On iOS and Mac Catalyst the bot-voice section is added only when
 // `BotVoiceAvailability.Available` is true; on every other platform it is always added.
 if(!(OperatingSystem.IsIOS()||OperatingSystem.IsMacCatalyst())||BotVoiceAvailability.Available)Body.Add(GameStyle.Surface(bot));
 var botMessages=new VerticalStackLayout{Spacing=12}; botMessages.Add(GameStyle.SeenOnly(GameStyle.SectionTitle(L.Settings_BotMessages_Title))); var botMessagesSwitch=new Switch{IsToggled=ReadingSettings.BotMessages,AutomationId="bot.messages"}; SemanticProperties.SetDescription(botMessagesSwitch,L.Settings_BotMessages_Switch); botMessagesSwitch.Toggled+=(_,e)=>ReadingSettings.BotMessages=e.Value; var botMessagesRow=new Grid{ColumnDefinitions={new ColumnDefinition(GridLength.Star),new ColumnDefinition(GridLength.Auto)}}; botMessagesRow.Add(GameStyle.SeenOnly(GameStyle.Label(L.Settings_BotMessages_Switch,17,GameStyle.Ink))); botMessagesRow.Add(botMessagesSwitch,1,0); botMessages.Add(botMessagesRow); botMessages.Add(GameStyle.SeenOnly(GameStyle.Label(L.Settings_BotMessages_Description,17,GameStyle.Muted))); Body.Add(GameStyle.Surface(botMessages));
 // Index 0 means name and index 1 means colour, so `PlayerColours` maps to `SelectedIndex` 1 or 0.
 // The `>= 0` guard ignores a cleared selection (-1) instead of writing false. The preview reads
 // the setting when pressed, so it always announces the current choice.
 var identity=new VerticalStackLayout{Spacing=12}; identity.Add(GameStyle.SeenOnly(GameStyle.SectionTitle(L.Settings_Identity_Title))); identity.Add(GameStyle.SeenOnly(GameStyle.Label(L.Settings_Identity_Label,17,null,true))); var playerIdentity=new Picker{Title=L.Settings_Identity_Picker,AutomationId="identity.label",MinimumHeightRequest=50,ItemsSource=new[]{L.Settings_Identity_Name,L.Settings_Identity_Colour},SelectedIndex=ReadingSettings.PlayerColours?1:0}; SemanticProperties.SetDescription(playerIdentity,L.Settings_Identity_Accessible); playerIdentity.SelectedIndexChanged+=(_,_)=>{if(playerIdentity.SelectedIndex>=0)ReadingSettings.PlayerColours=playerIdentity.SelectedIndex==1;}; identity.Add(playerIdentity); identity.Add(GameStyle.SeenOnly(GameStyle.Label(L.Settings_Identity_Description,15,GameStyle.Muted))); identity.Add(GameStyle.Button(L.Settings_Identity_Preview,"identity.preview",()=>SemanticScreenReader.Default.Announce(ReadingSettings.PlayerColours?L.Settings_Identity_ColourExample:L.Settings_Identity_NameExample))); Body.Add(GameStyle.Surface(identity));
 // Adds a heading label and a picker to `speech`, and returns the picker so the reset button can
 // move it later. Index 1 maps to `true` (Persian), index 0 to standard, and -1 is ignored.
 var speech=new VerticalStackLayout{Spacing=12}; speech.Add(GameStyle.SeenOnly(GameStyle.SectionTitle(L.Settings_Numbers_Title))); speech.Add(GameStyle.SeenOnly(GameStyle.Label(L.Settings_Numbers_Description,17,GameStyle.Muted))); Picker NumberPicker(string label,string id,bool persian,Action<bool> change){speech.Add(GameStyle.SeenOnly(GameStyle.Label(label,17,null,true)));var picker=new Picker{Title=label,AutomationId=id,MinimumHeightRequest=50,ItemsSource=new[]{L.Settings_Numbers_Standard,L.Settings_Numbers_Persian},SelectedIndex=persian?1:0};SemanticProperties.SetDescription(picker,label);picker.SelectedIndexChanged+=(_,_)=>{if(picker.SelectedIndex>=0)change(picker.SelectedIndex==1);};speech.Add(picker);return picker;}
 var dominoSpeech=NumberPicker(L.Settings_Numbers_Domino,"numbers.domino.persian",ReadingSettings.PersianDomino,enabled=>ReadingSettings.PersianDomino=enabled);
 var diceSpeech=NumberPicker(L.Settings_Numbers_Dice,"numbers.dice.persian",ReadingSettings.PersianDice,enabled=>ReadingSettings.PersianDice=enabled);
 // The preview builds one announcement from the domino pair 3 and 2, plus the dice faces 1 to 6
 // joined with the localized separator in right-to-left languages or ", " otherwise. Reset writes
 // both settings first, then moves both pickers to 0. The pickers' handlers then write false
 // again, which leaves the settings unchanged.
 speech.Add(GameStyle.Label(L.Settings_Numbers_Glossary,17,GameStyle.Muted));speech.Add(GameStyle.SeenOnly(GameStyle.Label(L.Settings_Numbers_VoiceNote,17,GameStyle.Muted)));speech.Add(GameStyle.SeenOnly(GameStyle.Label(L.Settings_Numbers_Order,17,GameStyle.Muted)));speech.Add(GameStyle.Button(L.Settings_Numbers_Preview,"numbers.preview",()=>SemanticScreenReader.Default.Announce(L.Settings_Numbers_Example(GameNumberSpeech.DominoPair(3,2),string.Join(UiText.IsRightToLeft?L.Common_ListSeparator:", ",Enumerable.Range(1,6).Select(GameNumberSpeech.Dice))))));speech.Add(GameStyle.Button(L.Settings_Numbers_Reset,"numbers.reset.language",()=>{ReadingSettings.PersianDice=false;ReadingSettings.PersianDomino=false;dominoSpeech.SelectedIndex=diceSpeech.SelectedIndex=0;SemanticScreenReader.Default.Announce(L.Settings_Numbers_ResetDone);}));Body.Add(GameStyle.Surface(speech));
 var helpPanel=new VerticalStackLayout{Spacing=12}; helpPanel.Add(GameStyle.SeenOnly(GameStyle.SectionTitle(L.Settings_Help_Title))); helpPanel.Add(GameStyle.SeenOnly(GameStyle.Label(L.Settings_Help_Description,17,GameStyle.Muted))); helpPanel.Add(GameStyle.Button(L.Settings_Help_Open,"help.open",()=>Open(new HelpPage()))); Body.Add(GameStyle.Surface(helpPanel));
 // Diagnostics sharing runs asynchronously from the button; its failures are reported inside
 // `ShareDiagnosticsAsync`.
 var diagnostics=new VerticalStackLayout{Spacing=12}; diagnostics.Add(GameStyle.SeenOnly(GameStyle.SectionTitle(L.Settings_Diagnostics_Title))); diagnostics.Add(GameStyle.Label(L.Settings_Diagnostics_Description,17,GameStyle.Muted)); diagnostics.Add(GameStyle.Button(L.Settings_Diagnostics_Share,"diagnostics.share",async()=>await ShareDiagnosticsAsync())); Body.Add(GameStyle.Surface(diagnostics));
}
/// <summary>
/// Builds the language picker, refresh button and notice label. The local functions below
/// coordinate them through captured locals: `choices` is the option list the picker currently
/// shows, `restoring` mutes the change handler during programmatic updates, and `refreshing` blocks
/// overlapping refreshes. `selection` numbers each selection request, and `pending` is the
/// cancellation source of the newest request still running.
/// </summary>
void AddLanguageSection(){var section=new VerticalStackLayout{Spacing=12};
section.Add(GameStyle.SeenOnly(GameStyle.SectionTitle(L.Settings_Language_Title)));
var choices=LanguageSettings.Options;
// Item positions follow `choices`, so a picker index is used directly as an index into `choices`.
var language=new Picker{Title=L.Settings_Language_Title,AutomationId="settings.language",MinimumHeightRequest=50,ItemsSource=choices.Select(static(Alsatix.AccessibilityLab.Services.LanguageSettings.Option option)=>option.Name).ToArray(),SelectedIndex=LanguageSettings.SelectedIndex};
SemanticProperties.SetDescription(language,L.Settings_Language_Title);
WindowsLanguagePicker.Attach(language);
var notice=GameStyle.Label(L.Settings_Language_Restart,17,GameStyle.Muted);
// The notice starts out showing the restart message, and only when a restart is needed.
notice.IsVisible=LanguageSettings.RequiresRestart;
bool restoring=false,refreshing=false;
long selection=0;
CancellationTokenSource pending=null;
Button refresh=null;
// Starts a language switch and drops its outcome if a newer request or a page exit came first.
// Each call takes a new generation number and cancels the previous request. The new request is
// linked to the page's lifetime, so leaving the page cancels it too. For example, picking a second
// language while the first download runs makes generation 2 the current one. Request 1 is
// cancelled, its finally block leaves `pending` alone, and it returns without touching the
// controls.
async Task SelectAsync(string selected)
{
 var life=_languageLife;
 if(life==null)return;
 selection=selection+1;
 var generation=selection;
 // Cancels the previous request before replacing it.
 pending?.Cancel();
 using var request=CancellationTokenSource.CreateLinkedTokenSource(life.Token);
 pending=request;
 bool downloaded=false;
 // A cancellation and a logged failure both leave `downloaded` false. Only a run that was not
 // superseded shows that false result as a failure.
 try
 {
  downloaded=await LanguageSettings.SelectAsync(selected,request.Token);
 }
 catch(OperationCanceledException)
 {
 }
 catch(Exception exception)
 {
  AppFaultLog.Record("language-selection",exception);
 }
 finally
 {
  // Only the newest request may clear `pending`; otherwise a stale request finishing would let
  // `Restore` run while a newer one is still in flight.
  if(generation==selection)pending=null;
 }
 if(generation!=selection||!ReferenceEquals(life,_languageLife)||life.IsCancellationRequested)return;
 // `Restore` resets the notice to its default, so the failure text has to be set after it.
 Restore();
 if(!downloaded)
 {
  notice.Text=L.Settings_Language_DownloadFailed;
  notice.IsVisible=true;
  SemanticScreenReader.Default.Announce(notice.Text);
 }
}
// Brings the picker back in line with `LanguageSettings`. It does nothing while the page is
// inactive or a selection is in flight, so a download under way is never overridden by the old
// stored value. `restoring` stays set throughout, because replacing `ItemsSource` or setting
// `SelectedIndex` raises `SelectedIndexChanged`, which would otherwise start a new selection. The
// try/finally clears the flag even if one of those assignments throws.
void Restore()
{
 if(_languageLife==null||pending!=null)return;
 var currentChoices=LanguageSettings.Options;
 restoring=true;
 try{
 // `ItemsSource` is replaced only when the option list really changed, so a plain re-sync keeps
 // the current items.
 if(!choices.SequenceEqual(currentChoices))
 {
  choices=currentChoices;
  language.ItemsSource=choices.Select(static(Alsatix.AccessibilityLab.Services.LanguageSettings.Option option)=>option.Name).ToArray();
 }
 if(language.SelectedIndex!=LanguageSettings.SelectedIndex)language.SelectedIndex=LanguageSettings.SelectedIndex;}finally{restoring=false;}
 notice.Text=L.Settings_Language_Restart;
 notice.IsVisible=LanguageSettings.RequiresRestart;
}
// Ignores programmatic changes, out-of-range indexes such as -1, and events while the page is
// inactive. The tag is read before yielding, so it reflects the item the user picked. After the
// yield, the captured lifetime is checked again so that a page left in the meantime starts
// nothing.
language.SelectedIndexChanged+=async(_,_)=>{
 if(restoring||language.SelectedIndex<0||language.SelectedIndex>=choices.Count||_languageLife==null)return;
 var cancellation=_languageLife;
 var tag=choices[language.SelectedIndex].Tag;
 await Task.Yield();
 if(!ReferenceEquals(cancellation,_languageLife)||cancellation.IsCancellationRequested)return;
 await SelectAsync(tag);
};
// Checks for updated language data, and runs one check at a time thanks to the `refreshing` flag
// and the disabled button. The button is enabled again in finally, even when the check is
// cancelled. The result is announced only if the page is still the same appearance and no
// selection is pending; otherwise the later `Restore` sets the notice. A successful check says a
// restart is needed or that everything is up to date, and a false result shows the download-failed
// message.
async Task RefreshAsync()
{
 if(refreshing||_languageLife==null)return;
 var cancellation=_languageLife;
 refreshing=true;
 refresh.IsEnabled=false;
 notice.Text=L.Settings_Language_Checking;
 notice.IsVisible=true;
 bool result=false;
 try
 {
  result=await LanguageSettings.RefreshAsync(true,cancellation.Token);
 }
 catch(OperationCanceledException)
 {
 }
 finally
 {
  refreshing=false;
  refresh.IsEnabled=true;
 }
 if(!ReferenceEquals(cancellation,_languageLife)||cancellation.IsCancellationRequested||pending!=null)return;
 Restore();
 notice.Text=result?LanguageSettings.RequiresRestart?L.Settings_Language_Restart:L.Settings_Language_UpToDate:L.Settings_Language_DownloadFailed;
 notice.IsVisible=true;
 SemanticScreenReader.Default.Announce(notice.Text);
}
// `refresh` is assigned here, and `RefreshAsync` can only run from this button, so it never sees
// `refresh` as null.
refresh=GameStyle.Button(L.Settings_Language_Refresh,"settings.language.refresh",async()=>await RefreshAsync());
// Lets the lifecycle methods and the `LanguageSettings.Changed` event rerun `Restore` from outside
// this method.
_languageChanged=Restore;
section.Add(language);
section.Add(refresh);
section.Add(GameStyle.SeenOnly(GameStyle.Label(L.Settings_Language_Description,17,GameStyle.Muted)));
section.Add(notice);
Body.Add(GameStyle.Surface(section));}
/// <summary>
/// `_languageLife` must be created before `_languageChanged` runs, because `Restore` returns early
/// while it is null. That call picks up language changes made while the page was hidden. The
/// subscription here is matched by the removal in `OnDisappearing`, so repeated appearances do not
/// stack handlers.
/// </summary>
protected override async void OnAppearing(){base.OnAppearing();_languageLife=new CancellationTokenSource();LanguageSettings.Changed+=OnLanguageChanged;_languageChanged?.Invoke();_latency.Activate();await _viewModel.EnterAsync();}
/// <summary>
/// Routes the event to the main thread, so `Restore` only touches controls there.
/// </summary>
void OnLanguageChanged()=>MainThread.BeginInvokeOnMainThread(()=>_languageChanged?.Invoke());
/// <summary>
/// Cancelling and nulling `_languageLife` makes running selections and refreshes skip their control
/// updates, and makes new change events return at once. Unsubscribing removes the page from the
/// static `LanguageSettings.Changed` event while it is hidden.
/// </summary>
protected override void OnDisappearing(){_languageLife?.Cancel();_languageLife=null;LanguageSettings.Changed-=OnLanguageChanged;_latency.Deactivate();_viewModel.Leave();base.OnDisappearing();}
/// <summary>
/// A null path from `ExportAsync` means the diagnostics file could not be prepared. The user then
/// gets an alert and no share sheet opens. Any exception from the share request is logged under its
/// own key and reported with a separate alert instead of being thrown.
/// </summary>
async Task ShareDiagnosticsAsync()
{
 var path=await DeviceDiagnostics.ExportAsync();
 if(path==null)
 {
  await DisplayAlertAsync(L.Settings_Diagnostics_DialogTitle,L.Settings_Diagnostics_PrepareFailed,L.Common_Ok);
  return;
 }
 try
 {
  await Share.Default.RequestAsync(new ShareFileRequest{Title=L.Settings_Diagnostics_ShareTitle,File=new ShareFile(path)});
 }
 catch(Exception exception)
 {
  AppFaultLog.Record("performance-diagnostic-share",exception);
  await DisplayAlertAsync(L.Settings_Diagnostics_DialogTitle,L.Settings_Diagnostics_ShareFailed,L.Common_Ok);
 }
}
}
