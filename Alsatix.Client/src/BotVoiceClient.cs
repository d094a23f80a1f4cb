using System.Net.Http.Json;
using Alsatix.Contracts;

namespace Alsatix.Client;

/// <summary>The bot voice service of the account API: availability, transcription, spoken replies and move comments.</summary>
public sealed class BotVoiceClient : IBotVoiceClient, IDisposable
{
    private readonly HttpClient _http;
    private readonly Func<Task<string?>> _token;

    public BotVoiceClient(Uri server, Func<Task<string?>> token, HttpMessageHandler? handler = null)
    {
        _token = token;
        _http = new(new ServerOriginHandler(server, handler ?? new HttpClientHandler())) { BaseAddress = server, Timeout = TimeSpan.FromSeconds(30) };
    }

    public async Task<BotVoiceCapabilities> Capabilities(CancellationToken ct)
    {
        try { return await Send<BotVoiceCapabilities>(HttpMethod.Get, "capabilities", null, BotVoiceProtocol.Consent, ct).ConfigureAwait(false); }
        catch (Exception exception) when (exception is HttpRequestException or TaskCanceledException && !ct.IsCancellationRequested) { return new(false); }
    }

    public Task<BotTranscribeResult> Transcribe(BotTranscribeRequest request, CancellationToken ct)
        => Send<BotTranscribeResult>(HttpMethod.Post, "transcribe", request, request.ConsentVersion, ct);

    public Task<BotVoiceReply> Reply(BotVoiceRequest request, CancellationToken ct)
        => Send<BotVoiceReply>(HttpMethod.Post, "reply", request, request.ConsentVersion, ct);

    public Task<BotCommentVoiceReply> Comment(BotCommentVoiceRequest request, CancellationToken ct)
        => Send<BotCommentVoiceReply>(HttpMethod.Post, "comment", request, request.ConsentVersion, ct);

    private async Task<T> Send<T>(HttpMethod method, string path, object? body, string consent, CancellationToken ct)
    {
        var token = await _token().ConfigureAwait(false);
        ct.ThrowIfCancellationRequested();
        if (string.IsNullOrEmpty(token)) throw new HttpRequestException(null, null, System.Net.HttpStatusCode.Unauthorized);
        using var request = new HttpRequestMessage(method, "api/bot/voice/" + path);
        request.Headers.Authorization = new(DeviceBinding.Scheme, token);
        request.Headers.TryAddWithoutValidation(BotVoiceProtocol.ConsentHeader, consent);
        if (body is not null) request.Content = JsonContent.Create(body, body.GetType());
        using var response = await _http.SendAsync(request, ct).ConfigureAwait(false);
        response.EnsureSuccessStatusCode();
        return await response.Content.ReadFromJsonAsync<T>(ct).ConfigureAwait(false)
            ?? throw new HttpRequestException(null, null, response.StatusCode);
    }

    public void Dispose() => _http.Dispose();
}
