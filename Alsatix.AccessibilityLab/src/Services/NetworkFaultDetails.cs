/*
 * Classifies and describes network failures for retry decisions and diagnostics. Describe walks an
 * exception and its inner chain, writing each type with any HTTP, socket or web status.
 * IsTransient decides whether a single exception is worth retrying. ApplyServerBackoff lets a
 * server-supplied retry delay lengthen the caller's wait.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using Alsatix.Client;
using Alsatix.Presentation;

namespace Alsatix.AccessibilityLab.Services;

internal static class NetworkFaultDetails
{
    public static string Describe(Exception exception)
    {
        var builder = new StringBuilder();
        // Follows InnerException until null, so a socket error wrapped inside an
        // HttpRequestException is listed after it.
        for (var current = exception; current is not null; current = current.InnerException!)
        {
            builder.AppendLine(current.GetType().FullName);
            if (current is HttpRequestException request)
                builder.AppendLine($"HTTP: {(int?)request.StatusCode}; request error: {request.HttpRequestError}");
            if (current is SocialRequestException social)
                builder.AppendLine($"HTTP: {(int?)social.StatusCode}; retry after seconds: {social.RetryAfter?.TotalSeconds}");
            if (current is AccountSessionExpiredException)
                builder.AppendLine("Account session: expired");
            if (current is WebException web)
                builder.AppendLine($"Web status: {web.Status}");
            if (current is SocketException socket)
                builder.AppendLine($"Socket error: {socket.SocketErrorCode}");
            builder.AppendLine($"HResult: {current.HResult}");
            builder.AppendLine(current.StackTrace);
        }

        return builder.ToString();
    }

    public static bool IsTransient(Exception exception)
    {
        // Only the top-level exception is inspected. An HttpRequestException with no status code
        // counts as transient, while a SocialRequestException with none does not. A WebException
        // carrying an HTTP response is judged by its code; otherwise only protocol and TLS
        // failures are permanent.
        var retryable = exception switch
        {
            HttpRequestException request => (int?)request.StatusCode is not { } status || IsRetryable(status),
            SocialRequestException social => social.StatusCode is { } status && IsRetryable((int)status),
            WebException { Response: HttpWebResponse response } => IsRetryable((int)response.StatusCode),
            WebException { Status: not (WebExceptionStatus.ProtocolError or
                WebExceptionStatus.TrustFailure or WebExceptionStatus.SecureChannelFailure) }
                => true,
            IOException or SocketException or TimeoutException or OperationCanceledException => true,
            _ => false,
        };
        // Status 408, status 429 and every 5xx code retry: 503 gives true, 404 gives false.
        static bool IsRetryable(int status) => status is 408 or 429 or >= 500;
        return retryable;
    }

    /// <summary>
    /// Keeps the longer delay: a current wait of 2 s with RetryAfter 30 s yields 30 s, and
    /// RetryAfter 1 s keeps 2 s.
    /// </summary>
    public static TimeSpan ApplyServerBackoff(Exception exception, TimeSpan current)
        => exception is SocialRequestException { RetryAfter: { } retry } && retry > current
            ? retry
            : current;
}
