/*
 * Wraps the server's growth API as typed async calls for snapshots, catalog, inventory, paged
 * feeds, profiles, commands, rewarded-ad tickets and social moments. Each JSON call funnels
 * through the generic RequestAsync, which fetches a fresh access token per request, attaches it as
 * a bearer header, sends through the single shared HttpClient and maps failures to user-facing
 * errors. MomentImageAsync follows the same token steps but streams raw bytes under a fixed size
 * cap instead of decoding JSON.
 */
using System.Globalization; using System.Net.Http.Json; using Alsatix.Contracts; using Alsatix.Localization;
namespace Alsatix.Client;
public sealed class GrowthClient:IDisposable{readonly HttpClient _http;readonly Func<Task<string>> _accessToken;
 /// <summary>
 /// The HttpClient owns its handler chain (disposeHandler is true), so disposing this client also
 /// disposes the caller's handler; every request shares the 20-second timeout.
 /// </summary>
 public GrowthClient(Uri server,Func<Task<string>> accessToken,HttpMessageHandler? handler=null){_accessToken=accessToken;_http=new(new ServerOriginHandler(server,handler??new HttpClientHandler()),true){BaseAddress=server,Timeout=TimeSpan.FromSeconds(20)};}
 public Task<GrowthSnapshot>ReadAsync(CancellationToken token=default)=>RequestAsync<GrowthSnapshot>("/api/growth",token);
 public Task<MatchXpSummary>MatchXpAsync(Guid matchId,CancellationToken token=default)=>RequestAsync<MatchXpSummary>($"/api/growth/match-xp/{matchId}",token);
 public Task<GrowthMatchTerms>MatchTermsAsync(Guid matchId,CancellationToken token=default)=>RequestAsync<GrowthMatchTerms>($"/api/growth/match-boosts/{matchId}",token);
 public Task<GrowthCapabilities>CapabilitiesAsync(CancellationToken token=default)=>RequestAsync<GrowthCapabilities>("/api/growth/capabilities",token);
 public Task<GrowthCatalog>CatalogAsync(CancellationToken token=default)=>RequestAsync<GrowthCatalog>("/api/growth/catalog",token);
 public Task<InventorySnapshot>InventoryAsync(CancellationToken token=default)=>RequestAsync<InventorySnapshot>("/api/growth/inventory",token);
 /// <summary>
 /// Paging cursor: a null before omits the query, otherwise the number is written with invariant
 /// culture so the digits do not depend on the user's locale.
 /// </summary>
 public Task<RocketMomentsPage>MomentsAsync(long? before=null,CancellationToken token=default)=>RequestAsync<RocketMomentsPage>("/api/growth/rocket-moments"+(before==null?"":"?before="+before.Value.ToString(CultureInfo.InvariantCulture)),token);
 public Task<GrowthEvents>EventsAsync(CancellationToken token=default)=>RequestAsync<GrowthEvents>("/api/growth/events",token);
 public Task<GrowthLeaderboard>LeaderboardAsync(CancellationToken token=default)=>RequestAsync<GrowthLeaderboard>("/api/growth/leaderboard",token);
 public Task<PlayerProfileView>ProfileAsync(Guid id,CancellationToken token=default)=>RequestAsync<PlayerProfileView>($"/api/growth/player/{id}",token);
 /// <summary>
 /// This cursor is a string, so it is URL-escaped before being appended.
 /// </summary>
 public Task<PlayerMatchHistoryPage>HistoryAsync(Guid id,string? before=null,CancellationToken token=default)=>RequestAsync<PlayerMatchHistoryPage>($"/api/growth/player/{id}/matches"+(before==null?"":"?before="+Uri.EscapeDataString(before)),token);
 public Task<WalletActivityPage>LedgerAsync(long? before=null,CancellationToken token=default)=>RequestAsync<WalletActivityPage>("/api/growth/wallet-ledger"+(before==null?"":"?before="+before.Value.ToString(CultureInfo.InvariantCulture)),token);
 /// <summary>
 /// Only economy-chest purchases set the attest flag, which makes RequestAsync call
 /// DeviceBinding.Attest on the request before sending it.
 /// </summary>
 public Task<GrowthCommandResult>CommandAsync(GrowthCommand command,CancellationToken token=default)=>RequestAsync<GrowthCommandResult>(HttpMethod.Post,"/api/growth/commands",command,token,command.Kind==GrowthCommandKind.BuyEconomyChest);
 public Task<RewardedAdStatus>AdStatusAsync(CancellationToken token=default)=>RequestAsync<RewardedAdStatus>("/api/growth/rewarded-ad",token);
 /// <summary>
 /// POST with no body, so no content is attached.
 /// </summary>
 public Task<RewardedAdTicket>AdTicketAsync(CancellationToken token=default)=>RequestAsync<RewardedAdTicket>(HttpMethod.Post,"/api/growth/rewarded-ad/tickets",null,token);
 public Task<RewardedAdStatus>AdTicketStatusAsync(Guid ticketId,CancellationToken token=default)=>RequestAsync<RewardedAdStatus>($"/api/growth/rewarded-ad/tickets/{ticketId}",token);
 public Task<SocialMomentsPage>SocialMomentsAsync(long? before=null,CancellationToken token=default)=>RequestAsync<SocialMomentsPage>("/api/growth/social-moments"+(before==null?"":"?before="+before.Value),token);
 public Task<MomentCommentsPage>MomentCommentsAsync(long post,long? before=null,CancellationToken token=default)=>RequestAsync<MomentCommentsPage>($"/api/growth/social-moments/{post}/comments"+(before==null?"":"?before="+before.Value),token);
 public Task<MomentResult>MomentAsync(MomentCommand command,CancellationToken token=default)=>RequestAsync<MomentResult>(HttpMethod.Post,"/api/growth/social-moments",command,token);
 public async Task<byte[]>MomentImageAsync(long post,CancellationToken token=default)
 { var access=await _accessToken();token.ThrowIfCancellationRequested();if(string.IsNullOrEmpty(access))throw UserFacingError.Create(L.Account_Required);using var request=new HttpRequestMessage(HttpMethod.Get,$"/api/growth/social-moments/{post}/image");request.Headers.Authorization=new("Bearer",access);
  // ResponseHeadersRead lets a declared Content-Length above 3,000,000 be rejected before any body
  // is read; when the header is absent the comparison is false and only the loop's cap applies.
  using var response=await _http.SendAsync(request,HttpCompletionOption.ResponseHeadersRead,token);response.EnsureSuccessStatusCode();if(response.Content.Headers.ContentLength>3_000_000)throw new InvalidDataException();
  await using var input=await response.Content.ReadAsStreamAsync(token);using var output=new MemoryStream();var buffer=new byte[65536];
  // The cap is checked before writing: with 2,990,000 bytes buffered, a full 65,536-byte chunk
  // would reach 3,055,536 and throws instead of being kept.
  while(true){var count=await input.ReadAsync(buffer,token);if(count==0)break;if(output.Length+count>3_000_000)throw new InvalidDataException();output.Write(buffer,0,count);}
  return output.ToArray();
 }
 Task<T>RequestAsync<T>(string path,CancellationToken token) => RequestAsync<T>(HttpMethod.Get,path,null,token);
 /// <summary>
 /// Status mapping: 401 becomes an expired-session error, 404 an unsupported-feature error, 429 a
 /// rate-limit error, and any other failure an unconfirmed error. The body is serialized using its
 /// runtime type, so properties of a derived command are included. A JSON body that decodes to null
 /// yields an incomplete-response error rather than returning null.
 /// </summary>
 async Task<T>RequestAsync<T>(HttpMethod method,string path,object? body,CancellationToken token,bool attest=false){var access=await _accessToken().ConfigureAwait(false);token.ThrowIfCancellationRequested();if(string.IsNullOrEmpty(access))throw UserFacingError.Create(L.Account_Required);using var request=new HttpRequestMessage(method,GrowthPaths.Prefix+path);request.Headers.Authorization=new("Bearer",access);if(body is not null)request.Content=JsonContent.Create(body,body.GetType());if(attest)DeviceBinding.Attest(request);using var response=await _http.SendAsync(request,token).ConfigureAwait(false);if(!response.IsSuccessStatusCode){if(response.StatusCode==System.Net.HttpStatusCode.Unauthorized)throw UserFacingError.Create(L.Growth_Error_Expired);if(response.StatusCode==System.Net.HttpStatusCode.NotFound)throw UserFacingError.Create(L.Growth_Error_Unsupported);if(response.StatusCode==System.Net.HttpStatusCode.TooManyRequests)throw UserFacingError.Mark(new HttpRequestException(L.Growth_Error_RateLimited));throw UserFacingError.Mark(new HttpRequestException(L.Growth_Error_Unconfirmed));}return await response.Content.ReadFromJsonAsync<T>(token).ConfigureAwait(false)??throw UserFacingError.Mark(new HttpRequestException(L.Growth_Error_Incomplete));}
 /// <summary>
 /// Disposes the HttpClient and, through it, the whole handler chain.
 /// </summary>
 public void Dispose()=>_http.Dispose();
}
