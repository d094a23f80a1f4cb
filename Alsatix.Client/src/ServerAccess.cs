/*
 * Resolve picks Production unless the override flag is set and TryParse accepts the development
 * address. SharedHttp wraps either a caller's handler or one shared handler in a client aimed at
 * that server. The shared handler is built on first use by Client or Decompression.
 */
namespace Alsatix.Client;
using Alsatix.Contracts;

using System;
using System.Net;
using System.Net.Http;

public static class ServiceEndpoint
{
    public static Uri Production { get; } = new(
        "https://16-59-39-93.sslip.io:8500",
        UriKind.Absolute);

    /// <summary>The server this process uses: the ALSATIX_SERVER setting when it is set and accepted, else Production.</summary>
    public static Uri Current { get; } = FromSetting(Environment.GetEnvironmentVariable("ALSATIX_SERVER"));

    static Uri FromSetting(string? value) => Resolve(value ?? "", value is not null);

    public static Uri Resolve(string developmentAddress, bool allowDevelopmentOverride) =>
        allowDevelopmentOverride && TryParse(developmentAddress, out var development)
            ? development
            : Production;

    public static bool TryParse(string value, out Uri? server)
    {
        server = null;
        if (!Uri.TryCreate(value?.Trim(), UriKind.Absolute, out var uri)
            || ((uri.Scheme != Uri.UriSchemeHttps && (uri.Scheme != Uri.UriSchemeHttp || !uri.IsLoopback))
                || uri.UserInfo.Length != 0 || uri.Query.Length != 0 || uri.Fragment.Length != 0
                || uri.AbsolutePath != "/"))
        {
            return false;
        }
        server = uri;
        return true;
    }
}

public static class SharedHttp
{
    static readonly Lazy<HttpClientHandler> Handler = new(CreateHandler);
    /// <summary>
    /// A caller-supplied handler is disposed with the client; the shared handler is not, so it
    /// outlives every client built on it.
    /// </summary>
    public static HttpClient Client(Uri server, HttpMessageHandler? handler, TimeSpan timeout) =>
        new(new ServerOriginHandler(server, handler ?? Handler.Value), disposeHandler: handler is not null)
        { BaseAddress = server, Timeout = timeout };
    public static DecompressionMethods Decompression => Handler.Value.AutomaticDecompression;

    static HttpClientHandler CreateHandler()
    {
        var handler = new HttpClientHandler { AllowAutoRedirect = false, UseCookies = false };
        DecompressionMethods[] candidates =
        [
            DecompressionMethods.All,
            DecompressionMethods.GZip | DecompressionMethods.Deflate,
            DecompressionMethods.GZip,
        ];
        // The first setting the setter accepts wins; if all of them throw, the handler keeps its
        // default decompression.
        foreach (var method in candidates)
        {
            try
            {
                handler.AutomaticDecompression = method;
                break;
            }
            catch (Exception ex) when (ex is PlatformNotSupportedException or NotSupportedException
                or NotImplementedException or ArgumentException)
            {
            }
        }
        return handler;
    }
}

public sealed class SocialRequestException(string code, string message,
    HttpStatusCode? statusCode = null, TimeSpan? retryAfter = null) : InvalidOperationException(message)
{
    public string Code { get; } = code;
    public HttpStatusCode? StatusCode { get; } = statusCode;
    public TimeSpan? RetryAfter { get; } = retryAfter;
}
