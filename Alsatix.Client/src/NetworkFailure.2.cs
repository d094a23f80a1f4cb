/*
 * Reduces an exception, with its inner and aggregated exceptions, to a fixed kind and stage pair
 * for history and metrics. Classify first flattens the exception graph breadth-first into at most
 * 16 distinct instances. It then runs an ordered series of checks in which the first match wins,
 * falling back to network.unknown. Has matches by full type name.
 */
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Security.Authentication;
using Microsoft.AspNetCore.SignalR.Client;

namespace Alsatix.Client;

/// <summary>Stable failure class and connection stage for history/metrics without keeping error text.</summary>
public sealed record NetworkFailure(string Kind, string Stage) {
    public static NetworkFailure Classify(Exception error, bool cancellationRequested = false) {
        var chain = new List<Exception>(); var pending = new Queue<Exception>(new[] { error });
        while (pending.Count > 0 && chain.Count < 16) {
            // Comparing by reference skips an instance already seen, so a shared or cyclic inner
            // exception is visited once.
            var current = pending.Dequeue(); if (chain.Any(a => ReferenceEquals(a, current))) continue; chain.Add(current);
            // Each aggregate contributes at most 16 children; any other exception contributes its
            // single InnerException.
            if (current is AggregateException aggregate) foreach (var inner in aggregate.InnerExceptions.Take(16)) pending.Enqueue(inner);
            else if (current.InnerException is { } inner) pending.Enqueue(inner);
        }
        // A cancellation counts as a user cancel only when the caller's token was cancelled;
        // otherwise a TaskCanceledException is treated below as a timeout.
        if (cancellationRequested && chain.Any(e => e is OperationCanceledException)) return new("canceled", "connect");
        if (chain.Any(e => e is HttpRequestException { HttpRequestError: HttpRequestError.NameResolutionError } or SocketException { SocketErrorCode: SocketError.HostNotFound or SocketError.TryAgain or SocketError.NoData } or WebException { Status: WebExceptionStatus.NameResolutionFailure or WebExceptionStatus.ProxyNameResolutionFailure } || Has(e, "System.Net.Sockets.SocketException,System.Net.Dns"))) return new("network.dns", "dns");
        if (chain.Any(e => e is AuthenticationException or HttpRequestException { HttpRequestError: HttpRequestError.SecureConnectionError } or WebException { Status: WebExceptionStatus.TrustFailure or WebExceptionStatus.SecureChannelFailure } || Has(e, "System.Security.Authentication.AuthenticationException", "System.Net.Http.HttpRequestException.SecureConnectionError", "System.Net.Security.AuthenticationException"))) return new("network.tls", "tls");
        if (chain.Any(e => e is TimeoutException or SocketException { SocketErrorCode: SocketError.TimedOut } or WebException { Status: WebExceptionStatus.Timeout } || Has(e, "System.Threading.Tasks.TaskCanceledException"))) return new("network.timeout", "connect");
        if (chain.Any(e => e is SocketException { SocketErrorCode: SocketError.NetworkReset or SocketError.ConnectionAborted or SocketError.ConnectionReset } or HttpRequestException { HttpRequestError: HttpRequestError.ResponseEnded } or HttpIOException { HttpRequestError: HttpRequestError.ResponseEnded })) return new("network.stream", "stream");
        // A status code outranks generic connection errors, so a 503 wrapping a refused
        // SocketException becomes network.http.
        if (chain.Any(e => e is HttpRequestException { StatusCode: not null } or SocialRequestException { StatusCode: not null } or WebException { Status: WebExceptionStatus.ProtocolError })) return new("network.http", "http");
        // Any SocketException lands here only if no earlier check claimed it: HostNotFound has
        // already become network.dns, and ConnectionReset network.stream.
        if (chain.Any(e => e is HttpRequestException { HttpRequestError: HttpRequestError.ConnectionError } or SocketException or WebException { Status: WebExceptionStatus.ConnectFailure } || Has(e, "System.Net.Sockets.SocketException,System.Net.Http", "System.Net.Quic.QuicException"))) return new("network.connection", "connect");
        if (chain.Any(e => e is OperationCanceledException)) return new("network.canceled", "connect");
        if (chain.Any(e => e is HttpRequestException { HttpRequestError: HttpRequestError.HttpProtocolError or HttpRequestError.InvalidResponse } or HttpIOException)) return new("network.protocol", "http");
        return new("network.unknown", "connect");
    }
    private static bool Has(Exception error, params string[] types) {
        // Walks from the exception's own type through its base types comparing FullName, so a
        // subclass of a listed type also matches.
        for (Type? type = error.GetType(); type is not null; type = type.BaseType) if (types.Contains(type.FullName)) return true;
        return false;
    }
}
