/*
 * Edits the signed-in player's display name, avatar, country, bio and gender settings, and charges
 * diamonds when the name changes. Render copies the model's profile into the controls but
 * overwrites the text fields only when the player id changes. Edit flags keep a pending gender
 * choice from being reset until the model reports the same value. UpdateControls derives the price
 * label, save caption and enabled states from the typed name, wallet and capabilities. SaveAsync
 * re-checks those rules, confirms a paid rename, then verifies that player, server, profile
 * version and policy are unchanged before calling Model.UpdateProfileAsync.
 */
using Alsatix.AccessibilityLab.Controls;
using Alsatix.AccessibilityLab.Services;
using Alsatix.Localization;
namespace Alsatix.AccessibilityLab.Pages;
public sealed class EditProfilePage:GrowthPage
{readonly Label _nameCost;
 /// <summary>
 /// True from just before the confirmation dialog until the update finishes; it disables every
 /// input and makes a second SaveAsync return at once.
 /// </summary>
 bool _confirming;
 /// <summary>
 /// Set in OnAppearing and cleared in OnDisappearing, so a save started or confirmed after the page
 /// has left the screen does nothing.
 /// </summary>
 bool _editing;
 readonly Entry _bio,_name;
 readonly Picker _avatar;
 readonly Image _preview;
 readonly Button _save;
 readonly Picker _countryPicker, _genderPicker;
 readonly VerticalStackLayout _genderField;
 /// <summary>
 /// _loadedGender is the gender last copied from the profile, and the edit flags compare the
 /// controls against it. _loadingGender mutes both change handlers while Render sets the gender
 /// picker and checkbox from code.
 /// </summary>
 string? _loadedGender;
 bool _genderEdited, _loadingGender;
 readonly CheckBox _showGender;
 bool _loadedShowGender;
 bool _showGenderEdited;
 /// <summary>
 /// Region codes of every specific culture, without Constants.NluCountryCode, de-duplicated
 /// case-insensitively. The constructor adds picker items in this same order, so the country
 /// picker's SelectedIndex indexes this array directly.
 /// </summary>
 readonly string[] _countries=[..System.Globalization.CultureInfo.GetCultures(System.Globalization.CultureTypes.SpecificCultures).Select(c=>new System.Globalization.RegionInfo(c.Name).TwoLetterISORegionName).Where(c=>c!=Constants.NluCountryCode).Distinct(StringComparer.OrdinalIgnoreCase)];
 /// <summary>
 /// Parallel to the avatar picker's ItemsSource, so a SelectedIndex maps to an asset id.
 /// </summary>
 string[] _avatarIds=[];
 /// <summary>
 /// Player whose profile was last loaded into the fields; null means the fields are empty.
 /// </summary>
 System.Guid? _viewer;
 protected override void Render()
 {UpdateControls();
  _genderField.IsVisible=Model.Snapshot?.Capabilities.ProfileGenderVisibilityEnabled==true;
  if(Model.Profile is not{} profile)
  {if(_viewer.HasValue)
   {_name.Text=_bio.Text=string.Empty;_countryPicker.SelectedIndex=-1;_avatarIds=[];_avatar.ItemsSource=null;_viewer=null;}
   return;}
  // The full catalogue fills in once the catalog fetch lands, without rebuilding the list
  // or losing the player's pick.
  var avatars=(Model.Catalog?.FreeAvatarIds??[]).Concat(Model.Inventory.Where(i=>i.Category==GrowthCategories.Avatar&&i.Quantity>0).Select(i=>i.AssetId))
                                                 .Append(profile.AvatarId).Distinct().ToArray();
  // A rebuilt list keeps the pick by id, not by index: with [a,b] and b chosen (index 1), the new
  // list [x,a,b] gives IndexOf 2, so b stays selected. With no valid pick, the profile's avatar is
  // used, which is always in the list because it is appended.
  if(!_avatarIds.AsSpan().SequenceEqual(avatars))
  {var picked=_avatar.SelectedIndex>=0&&_avatar.SelectedIndex<_avatarIds.Length?_avatarIds[_avatar.SelectedIndex]:profile.AvatarId;
   _avatarIds=avatars;
   _avatar.ItemsSource=avatars.Select(GrowthVisual.AvatarName).ToArray();
   _avatar.SelectedIndex=Array.IndexOf(avatars,picked);}
  // Only a different player reloads name, bio, avatar and country, so renders during typing leave
  // the player's edits alone.
  if(!_viewer.HasValue||_viewer.Value!=profile.PlayerId)
  {_genderEdited=_showGenderEdited=false;
   _loadedGender=null;
   _viewer=profile.PlayerId;
   _name.Text=profile.DisplayName;
   _bio.Text=profile.Bio;
   _avatar.SelectedIndex=Array.IndexOf(_avatarIds,profile.AvatarId);
   // A code missing from _countries gives -1, an empty picker, and SaveAsync then sends a null
   // country.
   _countryPicker.SelectedIndex=Array.IndexOf(_countries,profile.CountryCode);}
  // Gender reloads when the profile's value changes or the reset landed — never on every
  // render while the player has a selection in flight.
  var genderNow=profile.Gender??Alsatix.Contracts.ProfileGender.Unspecified;
  // Reloads when nothing is edited, or when the profile now holds the picked value: pick X, save,
  // the profile returns X, and the edit flag clears.
  if(!_genderEdited||(_genderPicker.SelectedIndex>=0&&Alsatix.Contracts.ProfileGender.Selections[_genderPicker.SelectedIndex]==genderNow))
  {_loadingGender=true;
   _loadedGender=genderNow;
   _genderEdited=false;
   _genderPicker.SelectedIndex=Alsatix.Contracts.ProfileGender.Selections.ToList().IndexOf(genderNow);
   _loadingGender=false;}
  if(!_showGenderEdited||_showGender.IsChecked==profile.ShowGender)
  {_loadingGender=true;
   _loadedShowGender=profile.ShowGender;
   _showGender.IsChecked=profile.ShowGender;
   _showGenderEdited=false;
   _loadingGender=false;}
  // Runs again because the field values set above feed the name-cost and enabled checks.
  UpdateControls();}
 protected override void OnAppearing(){_editing=true;base.OnAppearing();}
 protected override void OnDisappearing(){_editing=false;base.OnDisappearing();}
 void UpdateControls()
 {var name=Alsatix.Contracts.ProfileNameRules.Normalize(_name.Text??string.Empty);
  bool changed=Model.Profile is{} profile&&Alsatix.Contracts.ProfileNameRules.Changes(profile.DisplayName,name);
  long? cost=Model.Snapshot?.Capabilities.NameChangeDiamonds;
  // Covered needs a positive price and enough diamonds: a price of 50 with 40 in the wallet is not
  // covered.
  bool covered=cost is>0&&Model.Wallet is{} wallet&&wallet.Diamonds>=cost.Value;
  _nameCost.Text=Model.Profile is null?string.Empty:
                 cost is not>0?L.Profile_Edit_NameUnavailable
                   :L.Profile_Edit_NameCost(cost.Value,Model.Wallet?.Diamonds??0)
                    +(changed&&!covered?" "+L.Profile_Edit_Insufficient
                      :!changed?" "+L.Profile_Edit_Free:string.Empty);
  // The label states the price before confirmation; an active charge states it on the
  // button too, so the moment of commitment names the amount.
  _save.Text=changed&&cost is>0?L.Profile_Edit_SavePaid(cost.Value):L.Profile_Edit_Save;
  // An unchanged name saves the other fields for free; a changed one must be valid and covered.
  _save.IsEnabled=Model.CanAct&&!_confirming&&(!changed||(Alsatix.Contracts.ProfileNameRules.IsValid(name)&&covered));
  _name.IsEnabled=_bio.IsEnabled=_avatar.IsEnabled=_countryPicker.IsEnabled=_genderPicker.IsEnabled=Model.CanAct&&!_confirming;
  _showGender.IsEnabled=Model.CanAct&&!_confirming;}
 async Task SaveAsync()
 {if(!_editing||_confirming||!Model.CanAct||Model.Profile is not{} shown||_avatar.SelectedIndex<0||_avatar.SelectedIndex>=_avatarIds.Length)
   return;
  var name=Alsatix.Contracts.ProfileNameRules.Normalize(_name.Text??string.Empty);
  bool changed=Alsatix.Contracts.ProfileNameRules.Changes(shown.DisplayName,name);
  if(changed&&!Alsatix.Contracts.ProfileNameRules.IsValid(name))return;
  long? charge=changed?Model.Snapshot?.Capabilities.NameChangeDiamonds:null;
  // Charge is null for an unchanged name and is passed as null to UpdateProfileAsync.
  if(changed&&(charge is not(>0)||Model.Wallet is not{} wallet||wallet.Diamonds<charge.Value))return;
  var avatarId=_avatarIds[_avatar.SelectedIndex];
  var country=_countryPicker.SelectedIndex>=0?_countries[_countryPicker.SelectedIndex]:null;
  var bio=_bio.Text??string.Empty;
  // Gender commits only when the picker is visible and the player actually touched it,
  // so a hidden catalogue value is never erased by an unrelated profile save.
  var gender=_genderField.IsVisible&&_genderEdited&&_genderPicker.SelectedIndex>=0?Alsatix.Contracts.ProfileGender.Selections[_genderPicker.SelectedIndex]:null;
  bool? showGender=_genderField.IsVisible&&_showGenderEdited?_showGender.IsChecked:null;
  // Server and policy are captured before the dialog, so the checks after it can see a switch made
  // while it was open.
  var authoritative=OnlineServices.Current.Server;
  string? profilePolicy=Model.Snapshot?.Capabilities.PolicyVersion;
  _confirming=true;
  UpdateControls();
  try
  {// The diamond charge is disclosed where the player commits, not where a number is typed.
   // The message shows the balance after the charge, e.g. 120 diamonds and a 50 charge give 70.
   if(changed&&!await DisplayAlertAsync(L.Profile_Edit_ChangeTitle,L.Profile_Edit_ConfirmName(shown.DisplayName,name,charge.Value,Model.Wallet.Diamonds-charge.Value),L.Profile_Edit_Charge,L.Common_Back))
    return;
   // The confirmation dialog ran (possibly minutes): the page must still be current,
   // same profile, same server as when the commit was assembled.
   if(!_editing||!Model.CanAct||OnlineServices.Current.Player?.PlayerId!=shown.PlayerId
                               ||OnlineServices.Current.Server!=authoritative||Model.Profile?.PlayerId!=shown.PlayerId)
    return;
   // A newer profile version or policy means the form no longer matches what the player saw, so
   // the save stops and the player is told.
   if(Model.Profile.Version!=shown.Version||Model.Snapshot?.Capabilities.PolicyVersion!=profilePolicy)
   {await DisplayAlertAsync(L.Profile_Edit_ChangedTitle,L.Profile_Edit_Changed,L.Common_Ok);
    return;}
   await Model.UpdateProfileAsync(name,avatarId,country,bio,charge,gender,showGender);}
  finally{_confirming=false;UpdateControls();}
 }
 /// <summary>
 /// Shared by the gender and country pickers. The gender flag is true only while the pick differs
 /// from the loaded value, so choosing the original again clears it.
 /// </summary>
 void OnSelectionChanged(object? _,EventArgs __){if(!_loadingGender&&_genderPicker.SelectedIndex>=0)
                                 _genderEdited=Alsatix.Contracts.ProfileGender.Selections[_genderPicker.SelectedIndex]!=_loadedGender;UpdateControls();}
 void OnShowGenderChanged(object? _,CheckedChangedEventArgs __){if(!_loadingGender)_showGenderEdited=_showGender.IsChecked!=_loadedShowGender;}
 void OnAvatarChanged(object? _,EventArgs __)
 {if(_avatar.SelectedIndex>=0&&_avatar.SelectedIndex<_avatarIds.Length)_preview.Source=GrowthVisual.AvatarArt(_avatarIds[_avatar.SelectedIndex]);}
 /// <summary>
 /// Lets the button callback, which takes no task, start SaveAsync.
 /// </summary>
 async void Save(){await SaveAsync();}
 void OnTextChanged(object? _,TextChangedEventArgs __)=>UpdateControls();
 /// <summary>
 /// Builds the controls and fills the country and gender pickers in the order of _countries and
 /// ProfileGender.Selections, which SelectedIndex lookups depend on.
 /// </summary>
 void OpenStore()=>Open(new StorePage(GrowthCategories.Avatar));public EditProfilePage():base(L.Profile_Edit)
 {var bio=new Entry{Placeholder=L.Profile_Edit_Bio};_bio=bio;var first=new Entry{Placeholder=L.Profile_Edit_Name};_name=first;
  _preview=new Image{Source=GrowthVisual.AvatarArt(string.Empty)};_preview.HorizontalOptions=LayoutOptions.Center;
  var avatar=new Picker{Title=L.Profile_Edit_Avatar};_avatar=avatar;
  var countryPicker=new Picker{Title=L.Profile_Edit_Country};_countryPicker=countryPicker;
  foreach(var code in _countries)countryPicker.Items.Add(Alsatix.Presentation.Services.TablePlayerIdentity.CountryName(code));
  _nameCost=GameStyle.Label(string.Empty,16,GameStyle.Muted);
  _save=GameStyle.Button(L.Profile_Edit_Save,"ProfileEditSave",Save);
  var back=GameStyle.Button(L.Common_Back,"ProfileEditBack",async()=>await Navigation.PopAsync(),true);var store=GameStyle.Button(L.Profile_Edit_MoreAvatars,GrowthCategories.Avatar,OpenStore,false,true);var home=GameStyle.Button(L.Common_Main,"ProfileEditHome",async()=>await Navigation.PopToRootAsync(),true);
  var genderPicker=new Picker{Title=L.Profile_Edit_Gender};_genderPicker=genderPicker;
  foreach(var value in Alsatix.Contracts.ProfileGender.Selections)
   genderPicker.Items.Add(value==Alsatix.Contracts.ProfileGender.Unspecified?L.Profile_Gender_Unspecified:Alsatix.Presentation.Services.LocalizedProfileGender.Label(value));
  // The field sits where it shows on the own card — beside the bio — and renders only when
  // the catalogue rule is on, the same gate the server's Capabilities answer uses.
  _genderField=new VerticalStackLayout{Spacing=4}; _genderField.Add(GameStyle.Label(L.Profile_Edit_Gender,16)); _genderField.Add(genderPicker);
  // Starts checked; Render replaces this with profile.ShowGender once a profile arrives.
  _showGender=new CheckBox{IsChecked=true,Color=GameStyle.Teal};
  var avatars=new VerticalStackLayout{Spacing=6,Children={GameStyle.Label(L.Profile_Edit_Avatar,16),_preview,_avatar}};
  var countryLabel=GameStyle.Label(L.Profile_Edit_CountryLabel,16);
  var countryRow=new HorizontalStackLayout{Spacing=6}; countryRow.Add(_countryPicker); countryRow.Add(GameStyle.Badge(L.Profile_Edit_CountryDescription,GameStyle.Mint,GameStyle.Ink));
  Body.Add(GrowthVisual.Header(L.Profile_Edit,null,null));Body.Add(first);Body.Add(avatars);Body.Add(_genderField);Body.Add(bio);
  Body.Add(countryLabel);Body.Add(countryRow);Body.Add(new HorizontalStackLayout{Spacing=8,Children={_showGender,GameStyle.Label(L.Profile_Edit_ShowGender,16)}});
  // Handlers are attached only after every control exists, because each handler reads several
  // fields.
  Body.Add(_nameCost);Body.Add(_save);Body.Add(store);Body.Add(back);Body.Add(home);avatar.SelectedIndexChanged+=OnAvatarChanged;first.TextChanged+=OnTextChanged;bio.TextChanged+=OnTextChanged;_genderPicker.SelectedIndexChanged+=OnSelectionChanged;_showGender.CheckedChanged+=OnShowGenderChanged;_countryPicker.SelectedIndexChanged+=OnSelectionChanged;}}
