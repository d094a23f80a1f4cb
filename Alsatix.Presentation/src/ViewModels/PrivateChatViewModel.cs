/*
 * Keeps the client-side state of one private conversation with the peer given to the constructor,
 * and turns user actions into community commands, queries or media uploads. Message history is
 * loaded a page at a time and merged by sequence number, while reactions are refreshed for the
 * sequences the view reports as visible. Most async paths capture LifecycleVersion before awaiting
 * and drop their result if it changed, so a reset that happens in between can't be overwritten by
 * stale data. OnSnapshot starts loading once the peer is a friend, and OnReset clears every piece
 * of per-conversation state.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Alsatix.Contracts;
using Alsatix.Client;
using System.Linq;
using Alsatix.Presentation.Services;
using L = Alsatix.Localization.L;

namespace Alsatix.Presentation.ViewModels;
public sealed class PrivateChatViewModel:SocialViewModel{
 /// <summary>
 /// _readSent and _deliveredSent are the highest sequences already acknowledged, _acknowledging
 /// lets only one acknowledgement run at a time, and _messageReads makes overlapping
 /// LoadMessagesAsync calls run one after another.
 /// </summary>
 private long _readSent,_deliveredSent; private bool _acknowledging; private readonly System.Threading.SemaphoreSlim _messageReads=new(1,1);
 public PrivateChatViewModel(IOnlineServices services,IUserDialogs dialogs,System.Guid peer,System.Action<System.Action>? dispatch=null,System.TimeSpan? pollInterval=null,ICommunityCommandStore? communityStore=null):base(services,dialogs,dispatch,pollInterval,communityStore)=>PeerId=peer;
 public Alsatix.Contracts.SocialPerson? Peer=>Snapshot?.Community.People.FirstOrDefault(p=>p.PlayerId==PeerId); public bool IsFriend=>Snapshot?.Friends.Any(p=>p.PlayerId==PeerId)==true;
 /// <summary>
 /// _messageEpoch records the LifecycleVersion of the last merged page, and -1 means nothing has
 /// been loaded since the last reset.
 /// </summary>
 public IReadOnlyList<PrivateMessage> Messages{get;private set;}=[]; private long[] _visibleMessages=[]; public System.Guid PeerId{get;} public long? Before{get;private set;} public long ReadThrough{get;private set;} public long DeliveredThrough{get;private set;} public PrivateMessage? ReplyingTo{get;private set;} private string _draft=""; private long _messageEpoch=-1;
 private PrivateMediaUpload?_pendingMedia; public bool MediaBusy{get;private set;} public bool HasPendingMedia=>_pendingMedia is not null; public PrivateCommunicationCapabilities? Communication{get;private set;} private bool _capabilitiesLoading;
 /// <summary>
 /// Duplicates are dropped and at most 100 sequences are kept, which bounds the reaction query made
 /// after each page load.
 /// </summary>
 public void SetVisibleMessages(System.Collections.Generic.IEnumerable<long> sequences)=>_visibleMessages=sequences.Distinct().Take(100).ToArray();
 public void ReplyTo(PrivateMessage? message){ReplyingTo=message;Raise(nameof(ReplyingTo));}
 /// <summary>
 /// After the reaction command, only that one message's reactions are fetched again.
 /// </summary>
 public async Task ReactAsync(long sequence,string emoji){if(!IsFriend || PendingCommunity is not null)return; await PerformCommunityAsync(new CommunityCommand(System.Guid.NewGuid(),CommunityAction.React,PeerId,emoji,false,sequence),null,true);await RefreshReactionsAsync([sequence]);}
 private async Task RefreshReactionsAsync(long[] sequences)
 {
  // An empty list, a hidden view or a non-friend peer sends no query.
  if(sequences.Length==0 || !Visible || !IsFriend)return;long epoch=LifecycleVersion;
  PrivateMessageReactions[]?reactions=await QueryAsync((client,token)=>client.MessageReactionsAsync(PeerId,sequences,token));
  if(reactions is null || epoch!=LifecycleVersion || !Visible || !IsFriend)return;
  var byId=reactions.ToDictionary(value=>value.Sequence);
  // Messages missing from the reply keep the reactions they already had.
  Messages=Messages.Select(message=>byId.TryGetValue(message.Sequence,out var value)?message with{Reactions=value.Reactions}:message).ToArray();
  Raise(nameof(Messages));
 }
 public async Task<PrivateMessage?> FindMessageAsync(long sequence)
 {
  var local=Messages.FirstOrDefault(message=>message.Sequence==sequence);
  if(local is not null)return local;
  long epoch=LifecycleVersion;
  var remote=await QueryAsync((client,token)=>client.MessageAsync(PeerId,sequence,token));
  if(remote is null || epoch!=LifecycleVersion)return remote;
  // A message fetched remotely is inserted in sequence order, so later lookups find it locally.
  Messages=Messages.Append(remote).DistinctBy(message=>message.Sequence).OrderBy(message=>message.Sequence).ToArray();
  Raise(nameof(Messages));
  return remote;
 }
 /// <summary>
 /// Nothing is sent unless through is above the last value sent for that kind. A read receipt also
 /// raises _deliveredSent: with _readSent=5 and _deliveredSent=8, a read through 7 is sent, then
 /// _readSent becomes 7 and _deliveredSent stays at 8.
 /// </summary>
 public async Task AcknowledgeAsync(long through,bool read)
 {if(_acknowledging || !Visible || !IsFriend || through<=(read?_readSent:_deliveredSent))return;_acknowledging=true;long epoch=LifecycleVersion;try{if(await QueryAsync(async(client,token)=>await client.CommunityAsync(new CommunityCommand(System.Guid.NewGuid(),read?CommunityAction.Read:CommunityAction.Delivered,PeerId,"",false,through),token))!=null&&epoch==LifecycleVersion){_deliveredSent=System.Math.Max(_deliveredSent,through);if(read)_readSent=System.Math.Max(_readSent,through);}}finally{_acknowledging=false;}}
 public string Draft{get=>_draft;set=>Set(ref _draft,value,nameof(Draft));}
 /// <summary>
 /// Text and reply target are captured now, so the callback clears the draft and reply only if the
 /// user hasn't changed them while the send was in flight.
 /// </summary>
 public Task SendAsync(){if(!IsFriend || string.IsNullOrWhiteSpace(Draft))return Task.CompletedTask;var text=Draft.Trim();var reply=ReplyingTo?.Sequence;return PerformCommunityAsync(new CommunityCommand(System.Guid.NewGuid(),CommunityAction.Message,PeerId,text,false,0,null,null,null,reply),snapshot=>{if(Draft.Trim()==text)Draft=""; if(ReplyingTo?.Sequence==reply)ReplyTo(null);},true);}
 /// <summary>
 /// Deleting for everyone needs a known ActorId and must pass CanDeleteForEveryone at the current
 /// UTC time, otherwise nothing is sent.
 /// </summary>
 public Task DeleteAsync(long sequence,bool everyone){if(!IsFriend || PendingCommunity is not null)return Task.CompletedTask;var message=Messages.FirstOrDefault(value=>value.Sequence==sequence);if(message is null)return Task.CompletedTask;if(everyone && (ActorId is not {} actor || !Alsatix.Contracts.PrivateMessageDeletion.CanDeleteForEveryone(message,actor,System.DateTimeOffset.UtcNow)))return Task.CompletedTask;return PerformCommunityAsync(new CommunityCommand(System.Guid.NewGuid(),everyone?CommunityAction.DeleteForEveryone:CommunityAction.DeleteForMe,PeerId,"",false,sequence),null,true);}
 protected override void OnCommunityConfirmed(CommunityCommand command)
 {
  // Deleting for me removes the message, while deleting for everyone keeps its sequence, sender,
  // recipient and time and replaces the body with a deleted placeholder.
  if (command.Target == PeerId && command.Action is CommunityAction.DeleteForMe or CommunityAction.DeleteForEveryone)
  { long id=command.Through; Messages=command.Action==CommunityAction.DeleteForMe?Messages.Where(message=>message.Sequence!=id).ToArray():Messages.Select(message=> message.Sequence==id ? new PrivateMessage(message.Sequence,message.Sender,message.Recipient,L.Chat_MessageDeleted,message.SentAt){Deleted=true}:message).ToArray(); if(ReplyingTo?.Sequence==id)ReplyTo(null); Raise(nameof(Messages)); return;}
  if (command.Target != PeerId || command.Action is not (CommunityAction.Message or CommunityAction.Gift)) return;
  if (command.Action==CommunityAction.Message && Draft.Trim()==command.Text)Draft="";
  if(ReplyingTo?.Sequence==command.ReplyTo)ReplyTo(null);
 }
 /// <summary>
 /// DefaultIfEmpty turns "no message from the peer" into 0, so no command is sent in that case.
 /// </summary>
 public Task MarkReadAsync(){var through=Messages.Where(message=>message.Sender==PeerId).Select(message=>message.Sequence).DefaultIfEmpty().Max(); return IsFriend && through>0 ? PerformCommunityAsync(new CommunityCommand(System.Guid.NewGuid(),CommunityAction.Read,PeerId,"",false,through),null,true) : Task.CompletedTask;}
 /// <summary>
 /// The 2,000,000-byte limit applies to the raw data before Base64 encoding, and the upload keeps a
 /// fixed id so retries send the same upload.
 /// </summary>
 public async Task SendMediaAsync(string kind,byte[]data,string caption=""){if(!CanAct || !IsFriend || MediaBusy || _pendingMedia is not null || data.Length>2000000)return;_pendingMedia=new PrivateMediaUpload(System.Guid.NewGuid(),PeerId,kind,System.Convert.ToBase64String(data),caption,ReplyingTo?.Sequence);Raise(nameof(HasPendingMedia));await RetryMediaAsync();}
 /// <summary>
 /// On failure _pendingMedia stays in place so the user can retry or discard it. The finally block
 /// clears MediaBusy only if no reset happened, because OnReset has already cleared it.
 /// </summary>
 public async Task RetryMediaAsync(){if(!CanAct || !IsFriend || MediaBusy || _pendingMedia is not {} upload)return;long epoch=LifecycleVersion;MediaBusy=true;Raise(nameof(MediaBusy));try{var receipt=await QueryAsync((client,token)=>client.UploadMediaAsync(upload,token));if(epoch!=LifecycleVersion)return;if(receipt is not null){if(ReplyingTo?.Sequence==upload.ReplyTo)ReplyTo(null);_pendingMedia=null;Raise(nameof(HasPendingMedia));await LoadMessagesAsync();Say(L.Chat_Sent);SocialSound(GameSound.CueSent);}else{Say(L.Chat_UploadUnconfirmed);SocialSound(GameSound.CueUnconfirmed);}}finally{if(epoch==LifecycleVersion){MediaBusy=false;Raise(nameof(MediaBusy));}}}
 public Task<byte[]?> ReadMediaAsync(System.Guid id)=>IsFriend ? QueryAsync((client,token)=>client.MediaAsync(id,token)) : Task.FromResult<byte[]?>(null);
 public void DiscardPendingMedia(){if(MediaBusy)return;_pendingMedia=null;Raise(nameof(HasPendingMedia));Say(L.Chat_UploadDiscarded);}
 /// <summary>
 /// Capabilities are loaded once per lifecycle. If a reset happens during the query, the result is
 /// dropped and OnReset clears the loading flag.
 /// </summary>
 private async Task LoadCommunicationAsync(){if(!_capabilitiesLoading && Communication is null){long epoch=LifecycleVersion;_capabilitiesLoading=true;var value=await QueryAsync((client,token)=>client.CommunicationAsync(token));if(epoch==LifecycleVersion){_capabilitiesLoading=false;Communication=value;Raise(nameof(Communication));}}}
 /// <summary>
 /// Quantity must be between 1 and 99 and the total is computed with overflow checking. CanAct,
 /// friendship, pending state and the lifecycle are checked again after the dialog, since any of
 /// them can change while it is open.
 /// </summary>
 public async Task SendGiftAsync(CouncilGift gift,int quantity){if(!CanAct || !IsFriend || PendingCommunity is not null || quantity is < 1 or > 99 || Snapshot?.Community?.Gifts?.Contains(gift)!=true)return;long epoch=LifecycleVersion;long total=checked(gift.Price*quantity);var reply=ReplyingTo?.Sequence;if(!await Dialogs.ConfirmAsync(L.Chat_SendGift,L.Chat_GiftConfirm(GrowthCatalogText.Gift(gift),quantity,Peer?.Name??"",GrowthAmountText.Amount(gift.Currency,total),GiftText.Settlement),L.ProfileGifts_Send,L.Common_Back)||epoch!=LifecycleVersion||!CanAct || !IsFriend || PendingCommunity is not null)return;await PerformCommunityAsync(new CommunityCommand(System.Guid.NewGuid(),CommunityAction.Gift,PeerId,"",false,0,null,null,new(gift.Id,quantity,gift.Price,gift.Currency),reply),snapshot=>{if(ReplyingTo?.Sequence==reply)ReplyTo(null);},true);}
 /// <summary>
 /// Only the first page of a lifecycle, or an older page, moves Before, so refreshing newer
 /// messages never changes the paging cursor. A refresh merges the page with existing messages,
 /// removes duplicate sequences and sorts them. Reactions are fetched only for visible messages
 /// that aren't in the page. Alerts fire only on a newer refresh within the same lifecycle and only
 /// for peer messages above the previous highest sequence. For example, with a local maximum of 40,
 /// a page holding 39 to 42 announces 41 and 42.
 /// </summary>
 public async Task LoadMessagesAsync(bool older=false){var epoch=LifecycleVersion;await _messageReads.WaitAsync();try{if(!IsFriend || !Visible || epoch!=LifecycleVersion || (older && Before is null))return;var page=await QueryAsync((client,token)=>client.MessagesAsync(PeerId,older?Before:null,token));if(page is null || epoch!=LifecycleVersion || !Visible || !IsFriend)return;bool first=_messageEpoch<0,returning=_messageEpoch!=epoch;long last=first?0:Messages.Select(m=>m.Sequence).DefaultIfEmpty().Max();IEnumerable<PrivateMessage>next=first?page.Messages:page.Messages.Concat(Messages);Messages=next.DistinctBy(m=>m.Sequence).OrderBy(m=>m.Sequence).ToArray();if(older || first)Before=page.Before;ReadThrough=System.Math.Max(first?0:ReadThrough,page.ReadThrough);DeliveredThrough=System.Math.Max(first?0:DeliveredThrough,page.DeliveredThrough);_messageEpoch=epoch;Raise(nameof(Messages));Raise(nameof(Before));Raise(nameof(ReadThrough));await RefreshReactionsAsync(_visibleMessages.Except(page.Messages.Select(message=>message.Sequence)).ToArray());if(!returning && !older && Peer?.NotificationsMuted != true){var incoming=page.Messages.Where(m=>m.Sender==PeerId && m.Sequence>last).OrderBy(m=>m.Sequence).ToArray();if(incoming.Length!=0)NotifyChatMessage();foreach(var message in incoming){if(message.Gift is {} receipt)SocialSound(SocialSoundCues.Gift(receipt.Currency,receipt.Id));
  Announce(L.Chat_Announce(Peer?.Name??"",PrivateChatText.Body(message)));}}}finally{_messageReads.Release();}}
 /// <summary>
 /// If friendship has ended, history and cursor are emptied. Otherwise both loads start without
 /// being awaited.
 /// </summary>
 protected override void OnSnapshot(SocialSnapshot snapshot){Raise(nameof(Peer));Raise(nameof(IsFriend));if(!IsFriend){Messages=[];Before=null;Raise(nameof(Messages));Raise(nameof(Before));}else{_=LoadMessagesAsync();_=LoadCommunicationAsync();}}
 /// <summary>
 /// _messageEpoch goes back to -1 so the next page is treated as a first load and raises no alerts.
 /// </summary>
 protected override void OnReset(){ReplyTo(null);_readSent=_deliveredSent=0;DeliveredThrough=0;Draft="";Messages=[];Before=null;ReadThrough=0;_messageEpoch=-1;_pendingMedia=null;MediaBusy=false;Communication=null;_capabilitiesLoading=false;Raise(nameof(Messages));Raise(nameof(Peer));Raise(nameof(IsFriend));Raise(nameof(MediaBusy));Raise(nameof(HasPendingMedia));Raise(nameof(Communication));}
}
