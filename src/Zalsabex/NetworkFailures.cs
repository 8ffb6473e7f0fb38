using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;

#nullable enable

namespace Zalsabex;

/// <summary>
/// Recognizes the network exceptions that are the normal outcome of talking to
/// a down or unreachable peer: connection refused/reset/aborted, unreachable
/// or down network or host, shutdown sockets, failed host lookups and timeouts,
/// also when wrapped in an aggregate, cancellation, I/O or HTTP exception.
/// A failure that does not match must stay loud, so callers treat
/// "not Expected" as always-report.
/// </summary>
public static class NetworkFailures {
    public static bool IsExpected(Exception? e) => e switch {
        SocketException se =>
                se.SocketErrorCode is SocketError.ConnectionRefused
                    or SocketError.ConnectionReset or SocketError.ConnectionAborted
                    or SocketError.TimedOut or SocketError.HostUnreachable
                    or SocketError.NetworkDown or SocketError.NetworkUnreachable
                    or SocketError.HostDown or SocketError.Shutdown
                    or SocketError.HostNotFound or SocketError.TryAgain
                    or SocketError.NoData,
        TimeoutException => true,
        AggregateException ae =>
                ae.InnerExceptions.Count > 0 && ae.InnerExceptions.All(IsExpected),
        OperationCanceledException oce => IsExpected(oce.InnerException),
        IOException or System.Net.Http.HttpRequestException
            or System.Net.WebException => IsExpected(e.InnerException),
        _ => false,
    };
}
