/*
 * Lets a player ask the online server to delete their account and check the request's progress,
 * keeping deletion receipts per server in secure storage. On appearing, the page loads the stored
 * receipts, picks one and asks the server for its status. Deleting confirms with the player,
 * reuses or creates a receipt and saves it, then asks for deletion only when the server knows no
 * request for it. A visit counter and a visibility flag let results that arrive after the page has
 * gone be dropped, and a busy flag keeps refresh and delete from overlapping.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Storage;
using Alsatix.AccessibilityLab.Controls;
using Alsatix.AccessibilityLab.Services;
using Alsatix.Contracts;
using Alsatix.Localization;
using static Alsatix.Localization.L;
namespace Alsatix.AccessibilityLab.Pages;
public sealed class PrivacyPage:ClubPage
{
 private readonly Label _status;private readonly Button _delete;
 private SavedReceipt? _receipt;private List<SavedReceipt> _receipts=[];
 private readonly VerticalStackLayout _history;
 /// <summary>
 /// _visit changes on every appear and disappear; async work captures it and discards its result if
 /// it has changed in the meantime.
 /// </summary>
 private bool _busy,_visible;private long _visit;
 /// <summary>
 /// The key is the hex SHA-256 of the server's absolute URI, so each server keeps its own receipt
 /// list under a fixed-length key.
 /// </summary>
 private static string Key(Uri server)=>
  "deletion.receipts."+Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(server.AbsoluteUri)));
 public PrivacyPage():base(Privacy_Title)
 {
  Body.Add(GameStyle.Title(Privacy_Title));
  Body.Add(GameStyle.Label(Privacy_Description,17,GameStyle.Muted));
  Body.Add(GameStyle.Label(Deletion_Description,17));
  _status=GameStyle.Label(Deletion_NoRequest,17);
  _delete=GameStyle.Button(Deletion_Request,"deletion.request",OnDeleteClicked,danger:true);
  _history=new VerticalStackLayout{Spacing=12};
  Body.Add(_status);Body.Add(_delete);
  Body.Add(GameStyle.Button(Deletion_Check,"deletion.check",OnRefreshClicked,true));
  Body.Add(_history);
 }
 protected override async void OnAppearing()
 {
  base.OnAppearing();_visible=true;var visit=++_visit;
  try
  {
   await OnlineServices.Current.InitializeAsync();
   var server=OnlineServices.Current.Server;if(server is null)return;
   var saved=await SecureStorage.Default.GetAsync(Key(server));
   if(!_visible||visit!=_visit||OnlineServices.Current.Server!=server)return;
   // Accepts either a JSON array or a single serialized receipt, wrapping the latter in a one-item
   // list; nothing stored gives an empty list.
   _receipts=saved is null?[]:saved.TrimStart().StartsWith('[')?
    JsonSerializer.Deserialize<List<SavedReceipt>>(saved)??[]:
    [JsonSerializer.Deserialize<SavedReceipt>(saved)!];
   // Prefers the signed-in player's newest receipt and otherwise falls back to the last saved one,
   // for example when no player is signed in.
   _receipt=_receipts.LastOrDefault(r=>r.Player==OnlineServices.Current.Player?.PlayerId)??_receipts.LastOrDefault();
   Rebuild();await RefreshAsync();
  }
  catch(Exception)
  {if(_visible&&visit==_visit)_status.Text=Privacy_Unconfirmed;}
 }
 protected override void OnDisappearing()
 {_visible=false;++_visit;base.OnDisappearing();}
 private void Rebuild()
 {
  _history.Clear();
  // Per-receipt buttons only appear with two or more receipts and are listed newest first.
  if(_receipts.Count<2)return;
  foreach(var receipt in _receipts.AsEnumerable().Reverse())
   _history.Add(GameStyle.Button(Deletion_Check+" "+receipt.RequestId.ToString("D"),
    "deletion."+receipt.RequestId,async()=>{if(!_busy){_receipt=receipt;await RefreshAsync();}},true));
 }
 private void Show(AccountDeletionStatus status)
 {
  _status.Text=status.Status=="completed"?Deletion_Completed:
   Deletion_Pending(status.DueAt.ToLocalTime().ToString("g"),status.RequestId.ToString("D"));
  // Delete stays disabled when nobody is signed in or the receipt shown already belongs to the
  // signed-in player.
  _delete.IsEnabled=OnlineServices.Current.Player is not null&&OnlineServices.Current.Player.PlayerId!=_receipt?.Player;
  SemanticScreenReader.Default.Announce(_status.Text);
 }
 private static async Task<AccountDeletionStatus?> ReadAsync(HttpClient http,SavedReceipt receipt)
 {
  using var response=await http.PostAsJsonAsync("account/deletion-status",
   new DeletionStatusRequest(receipt.RequestId,receipt.ReceiptSecret));
  // A 404 means the server knows no request for this id and secret, and comes back as null; other
  // failures throw from EnsureSuccessStatusCode before the body is read.
  return response.StatusCode==HttpStatusCode.NotFound?null:
   (response.EnsureSuccessStatusCode(),await response.Content.ReadFromJsonAsync<AccountDeletionStatus>()).Item2;
 }
 private async Task RefreshAsync()
 {
  if(_busy||!_visible)return;
  var services=OnlineServices.Current;var server=services.Server;if(server is null)return;
  var visit=_visit;var receipt=_receipt;
  // A receipt saved for another server is never queried against this one.
  if(receipt is null||receipt.Server!=server.AbsoluteUri)
  {_status.Text=Deletion_NoRequest;return;}
  _busy=true;
  try
  {
   using var http=new HttpClient(new HttpClientHandler{AllowAutoRedirect=false}){BaseAddress=server,Timeout=TimeSpan.FromSeconds(20)};
   var status=await ReadAsync(http,receipt);
   if(!_visible||visit!=_visit||services.Server!=server)return;
   if(status is not null){Show(status);return;}
   // With no request known to the server, deletion may be requested again.
   _status.Text=Deletion_NoRequest;_delete.IsEnabled=true;
  }
  catch(Exception)
  {if(_visible&&visit==_visit)_status.Text=Privacy_Unconfirmed;}
  finally{_busy=false;}
 }
 private async Task DeleteAsync()
 {
  if(_busy||!_visible)return;
  var services=OnlineServices.Current;var player=services.Player;
  if(player is null||services.LoginExpired)
  {_status.Text=Privacy_SignInRequired;return;}
  var server=services.Server;if(server is null)return;
  var visit=_visit;
  // True only while the same visit, server and player remain; checked after each await before
  // continuing or touching the page.
  bool Current()=>_visible&&visit==_visit&&services.Server==server&&services.Player?.PlayerId==player.PlayerId;
  _busy=true;
  try
  {
   if(!await DisplayAlertAsync(Privacy_ConfirmTitle,Deletion_Confirm,Deletion_Request,Common_Cancel)||!Current())return;
   // Reusing the player's receipt for this server keeps repeated attempts on one request id;
   // otherwise a new id and a 32-byte random secret (64 hex characters) are made.
   var receipt=_receipts.LastOrDefault(saved=>saved.Player==player.PlayerId&&saved.Server==server.AbsoluteUri)??
    new SavedReceipt(server.AbsoluteUri,player.PlayerId,Guid.NewGuid(),
     Convert.ToHexString(RandomNumberGenerator.GetBytes(32)));
   // Replaces any entry with the same request id and appends the receipt, then persists the list
   // before contacting the server.
   var saved=_receipts.Where(saved=>saved.RequestId!=receipt.RequestId).Append(receipt).ToList();
   await SecureStorage.Default.SetAsync(Key(server),JsonSerializer.Serialize(saved));
   if(!Current())return;
   _receipts=saved;_receipt=receipt;Rebuild();
   using var http=new HttpClient(new HttpClientHandler{AllowAutoRedirect=false}){BaseAddress=server,Timeout=TimeSpan.FromSeconds(20)};
   var status=await ReadAsync(http,receipt);
   if(!Current())return;
   // Only a request unknown to the server is submitted, so an existing receipt is not sent twice.
   if(status is null)
   {
    var token=await services.AccessTokenAsync();
    if(!Current())return;
    http.DefaultRequestHeaders.Authorization=new AuthenticationHeaderValue("Bearer",token);
    using var response=await http.PostAsJsonAsync("account/delete-free",new DeleteAccountRequest(receipt.RequestId,receipt.ReceiptSecret));
    if(!response.IsSuccessStatusCode)
    {
     var problem=await response.Content.ReadFromJsonAsync<JsonElement>();
     // Maps the two known error codes to their own messages; any other code, or no error property,
     // shows the unconfirmed text.
     if(Current())_status.Text=problem.TryGetProperty("error",out var error)&&error.GetString()=="apple-sign-in-required"?
      Deletion_AppleSignIn:problem.TryGetProperty("error",out error)&&error.GetString()=="recent-sign-in-required"?
      Deletion_RecentSignIn:Privacy_Unconfirmed;
     return;
    }
    status=await response.Content.ReadFromJsonAsync<AccountDeletionStatus>();
   }
   if(status is not null&&Current())
   {
    Show(status);
    // Signs out only after a status has been shown.
    await services.SignOutAsync();
   }
  }
  catch(Exception)
  {if(Current())_status.Text=Privacy_Unconfirmed;}
  finally{_busy=false;}
 }
 private async void OnDeleteClicked()
 {await DeleteAsync();}
 private async void OnRefreshClicked()
 {await RefreshAsync();}
 private sealed record SavedReceipt(string Server,Guid Player,Guid RequestId,string ReceiptSecret);
}
