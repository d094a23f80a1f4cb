/*
 * Turns a connectivity exception into a pair of failure kind and stage. Classify first gathers the
 * exception and its inner exceptions into one list. It then runs that list through an ordered
 * chain of checks, each driven by a platform error code or one of the static predicates below. The
 * first check that matches wins, so the order of the chain decides any case that several
 * predicates accept.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Security.Authentication;

namespace Alsatix.Client;

/// <summary>
///     Sorts a connectivity exception into the kind of failure and the stage
///     at which it happened, so every platform reports it the same way.
/// </summary>
public sealed record NetworkFailure(string Kind, string Stage)
{
    /// <summary>Types matched by name so every platform is recognized.</summary>
    internal static bool Any(Exception error, params string[] types)
    {
        // Walks the type and all its base types by full name, so a subclass of a listed type also
        // matches, even where no type reference is available to test against.
        for (var type = error.GetType(); type is not null; type = type.BaseType)
            if (types.Contains(type.FullName)) return true;
        return false;
    }

    public static NetworkFailure Classify(Exception error,
        bool cancellationRequested = false)
    {
        var known = new List<Exception>();
        var queue = new Queue<Exception>();
        queue.Enqueue(error);

        // Breadth-first walk over nested exceptions that stops after 16 distinct ones. Skipping
        // exceptions already seen by reference keeps a cyclic chain from looping forever.
        while (queue.Count > 0 && known.Count < 16)
        {
            var current = queue.Dequeue();
            if (known.Any(e => ReferenceEquals(e, current))) continue;
            known.Add(current);
            // An aggregate contributes up to 16 of its inner exceptions, and any other exception
            // contributes its single InnerException.
            if (current is AggregateException aggregate)
                foreach (var inner in aggregate.InnerExceptions.Take(16))
                    queue.Enqueue(inner);
            else if (current.InnerException is { } inner)
                queue.Enqueue(inner);
        }

        // A cancellation counts as Cancelled only when the caller says it asked for it. Otherwise
        // the same exception falls through to the Timeout or Aborted checks below.
        if (cancellationRequested && known.Any(e => e is OperationCanceledException))
            return new(FailureKind.Cancelled, FailureStage.Unspecified);

        // Keeps the first native result whose first element is one of the two domain names. Its
        // second element becomes the code, which stays null when nothing matches, so every code
        // comparison below is then false.
        var native = known.Select(ClientDiagnostics.Native)
            .FirstOrDefault(n => n is ("NSURLErrorDomain" or "NSPOSIXErrorDomain", _));
        var code = native?.Item2;

        if (code is -1020 or -1018 or -1009)
            return new(FailureKind.Offline, FailureStage.Connection);

        if (code is -1006 or -1003 || known.Any(IsNameResolution))
            return new(FailureKind.NameResolution, FailureStage.NameResolution);

        // The range is inclusive, so any code from -1206 to -1200 counts, as does -1022.
        if (code is >= -1206 and <= -1200 or -1022 || known.Any(IsSecurity))
            return new(FailureKind.Security, FailureStage.Handshake);

        // Order decides overlaps: a SocketException with TimedOut reaches this check before
        // IsConnectFailure, which accepts any SocketException, so it is reported as Timeout rather
        // than Unreachable.
        if (code == -1001 || known.Any(IsTimeout))
            return new(FailureKind.Timeout, FailureStage.Unspecified);

        if (code == -1005 || known.Any(IsInterrupted))
            return new(FailureKind.Interrupted, FailureStage.Transfer);

        // This check comes before the connect-failure check, so an exception that carries a status
        // code reports HttpStatus at the Response stage.
        if (known.Any(HasStatus))
            return new(FailureKind.HttpStatus, FailureStage.Response);

        if (code == -1004 || known.Any(IsConnectFailure))
            return new(FailureKind.Unreachable, FailureStage.Connection);

        // Reached only for a cancellation that the caller did not request, or for native code
        // -999.
        if (code == -999 || known.Any(e => e is OperationCanceledException))
            return new(FailureKind.Aborted, FailureStage.Unspecified);

        if (known.Any(IsProtocol))
            return new(FailureKind.Protocol, FailureStage.Response);

        return new(FailureKind.Unknown, FailureStage.Unspecified);
    }

    static bool IsNameResolution(Exception e) =>
        e is HttpRequestException { HttpRequestError: HttpRequestError.NameResolutionError }
        || e is SocketException
        {
            SocketErrorCode: SocketError.HostNotFound or SocketError.TryAgain
            or SocketError.NoData
        }
        || e is WebException
        {
            Status: WebExceptionStatus.NameResolutionFailure
            or WebExceptionStatus.ProxyNameResolutionFailure
        };

    static bool IsSecurity(Exception e) =>
        e is AuthenticationException
        || e is HttpRequestException { HttpRequestError: HttpRequestError.SecureConnectionError }
        || e is WebException
        {
            Status: WebExceptionStatus.TrustFailure
            or WebExceptionStatus.SecureChannelFailure
        }
        || Any(e, "System.Security.Authentication.AuthenticationException");

    static bool IsTimeout(Exception e) =>
        e is TimeoutException
        || e is SocketException { SocketErrorCode: SocketError.TimedOut }
        || e is WebException { Status: WebExceptionStatus.Timeout }
        || Any(e, "System.Threading.Tasks.TaskCanceledException");

    static bool IsInterrupted(Exception e) =>
        e is SocketException
        {
            SocketErrorCode: SocketError.NetworkReset or SocketError.ConnectionAborted
            or SocketError.ConnectionReset
        }
        || e is HttpRequestException { HttpRequestError: HttpRequestError.ResponseEnded }
        || e is HttpIOException { HttpRequestError: HttpRequestError.ResponseEnded };

    /// <summary>
    /// Any status code counts, whatever its value.
    /// </summary>
    static bool HasStatus(Exception e) =>
        e is HttpRequestException { StatusCode: not null }
        || e is SocialRequestException { StatusCode: not null }
        || e is WebException { Status: WebExceptionStatus.ProtocolError };

    static bool IsConnectFailure(Exception e) =>
        e is HttpRequestException { HttpRequestError: HttpRequestError.ConnectionError }
        || e is SocketException
        || e is WebException { Status: WebExceptionStatus.ConnectFailure }
        || Any(e, "System.Net.Http.HttpRequestException", "System.Net.WebException");

    /// <summary>
    /// Every HttpIOException counts as a protocol failure here, apart from one already claimed as
    /// Interrupted above.
    /// </summary>
    static bool IsProtocol(Exception e) =>
        e is HttpRequestException
        {
            HttpRequestError: HttpRequestError.HttpProtocolError
            or HttpRequestError.InvalidResponse
        }
        || e is HttpIOException;
}
