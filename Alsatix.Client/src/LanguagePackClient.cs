/*
 * Fetches the language manifest and individual language packs from one server, each call bounded
 * by a deadline equal to the client timeout. Discover reads the manifest and treats a 404 as an
 * empty manifest. Download first asks the store for the tag and skips the network when the stored
 * revision is equal or newer, then otherwise fetches the pack by its SHA-256, reads at most the
 * descriptor's byte count, parses it and saves it. Both reads go through ReadLimited.
 */
using Alsatix.Localization;
namespace Alsatix.Client;
/// Discovers and downloads language packs.
public sealed class LanguagePackClient:IDisposable
{const int MaxJson=65536;readonly HttpClient _http;readonly TimeSpan _timeout;
 public LanguagePackClient(Uri server,HttpMessageHandler? handler=null,TimeSpan? timeout=null){
  // The timeout defaults to 30 seconds and is used both as the HttpClient timeout and as the
  // per-call linked deadline.
  if(!ServiceEndpoint.TryParse(server.AbsoluteUri,out _))throw new ArgumentException(L.Account_Connection_InvalidAddress,nameof(server));_timeout=timeout??TimeSpan.FromSeconds(30);
  // Redirects are disabled only on the default handler; a handler passed in is used as given.
  _http=new(new ServerOriginHandler(server,handler??new HttpClientHandler{AllowAutoRedirect=false}),true){BaseAddress=server,Timeout=_timeout};
 }
 /// Treats an absent manifest as no language support rather than a service failure.
 public async Task<LanguageManifest> Discover(CancellationToken ct){using var deadline=CancellationTokenSource.CreateLinkedTokenSource(ct);deadline.CancelAfter(_timeout);ct=deadline.Token;using var response=await _http.GetAsync("/api/languages",HttpCompletionOption.ResponseHeadersRead,ct).ConfigureAwait(false);if(response.StatusCode==System.Net.HttpStatusCode.NotFound)return new LanguageManifest(1,CatalogVersion.Schema,Array.Empty<LanguageDescriptor>());response.EnsureSuccessStatusCode();return LanguagePack.ReadManifest(await ReadLimited(response.Content,MaxJson,ct).ConfigureAwait(false),CatalogVersion.Schema);}
 /// Verifies and stores a newer pack, or returns the stored pack when its revision is not older.
 public async Task<LanguagePack> Download(LanguageDescriptor descriptor,LanguagePackStore store,CancellationToken ct){using var deadline=CancellationTokenSource.CreateLinkedTokenSource(ct);deadline.CancelAfter(_timeout);ct=deadline.Token;ct.ThrowIfCancellationRequested();LanguagePack.ValidateDescriptor(descriptor);var current=store.Read(descriptor.Tag);if(current is not null&&current.Descriptor.Revision>=descriptor.Revision){if(current.Descriptor.Revision==descriptor.Revision&&current.Descriptor!=descriptor)throw new InvalidDataException(L.Language_Error_CatalogChanged);return current;}
  // Cancellation is rechecked after parsing so a pack whose deadline expired is not saved to the
  // store.
  using var response=await _http.GetAsync("/api/languages/"+descriptor.Sha256,HttpCompletionOption.ResponseHeadersRead,ct).ConfigureAwait(false);response.EnsureSuccessStatusCode();var bytes=await ReadLimited(response.Content,descriptor.Bytes,ct).ConfigureAwait(false);var pack=LanguagePack.Read(bytes,descriptor);ct.ThrowIfCancellationRequested();store.Save(bytes,pack);
  return pack;
 }
 /// <summary>
 /// Each read asks for at most one byte past the remaining allowance, so an oversized body is
 /// detected without buffering much extra: with limit 65536 and 65536 bytes held the slice is 1
 /// byte, and any byte read makes 65537 and throws. Failures are caught so the stream is disposed
 /// asynchronously first, then rethrown with their original stack trace.
 /// </summary>
 static async Task<byte[]> ReadLimited(HttpContent content,int limit,CancellationToken ct){if(content.Headers.ContentLength>limit)throw new InvalidDataException(L.Client_Language_TooLarge);using var stream=await content.ReadAsStreamAsync(ct).ConfigureAwait(false);using var output=new MemoryStream();var buffer=new byte[16384];Exception? failure=null;try{while(true){var count=await stream.ReadAsync(buffer.AsMemory(0,Math.Min(buffer.Length,limit-(int)output.Length+1)),ct).ConfigureAwait(false);if(count==0)break;if(output.Length+count>limit)throw new InvalidDataException(L.Client_Language_TooLarge);output.Write(buffer,0,count);}}catch(Exception error){failure=error;}await stream.DisposeAsync().ConfigureAwait(false);if(failure is not null)System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(failure).Throw();return output.ToArray();}
 /// <summary>
 /// Disposes the HttpClient together with its owned handler chain.
 /// </summary>
 public void Dispose()=>_http.Dispose();
}
