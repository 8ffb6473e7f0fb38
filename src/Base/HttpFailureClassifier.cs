/*
 * Turns an exception from either request path into a Classification record, with no side effects
 * and no shared mutable state. Classify first drops plain cancellations, then branches on the
 * exception type. A WebException with a response and an HttpStatusException send their status
 * through ClassifyStatusCode, while other shapes map request status or socket codes to fixed
 * failure-type strings. Statuses that ClassifyStatusCode rejects return the shared NotWorthy
 * instance. Every worthy result gets AnalyticsWorthy set and IsAppError derived from its failure
 * type by IsAppErrorType.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Security.Authentication;

namespace Base {
    /// <summary>
    /// Pure exception-to-failure-type classification, shared by both EasyHttp transports.
    /// </summary>
    public static class HttpFailureClassifier {
        /// <summary>
        /// StatusCode is populated only when the classifier can recover a real response
        /// status: from a <see cref="HttpStatusException"/> or a
        /// <see cref="WebException"/> carrying a response.
        /// </summary>
        public sealed class Classification {
            public string? FailureType { get; init; }
            public int? StatusCode { get; init; }

            /// <summary>
            /// True when the failure should be reported onward. Excludes cancellation and
            /// statuses that are not a health signal.
            /// </summary>
            public bool AnalyticsWorthy { get; init; }

            /// <summary>
            /// True when the failure is attributable to this app's own request/config
            /// (http_*, cache_error, other_*, protocol_violation);
            /// false when it is a transport/network condition.
            /// </summary>
            public bool IsAppError { get; init; }
        }

        /// <summary>
        /// Shared result for every non-worthy case, with all properties at their defaults:
        /// FailureType and StatusCode are null even when a status was read, and AnalyticsWorthy and
        /// IsAppError are false. The init-only properties stop callers from changing it.
        /// </summary>
        static readonly Classification NotWorthy = new Classification();

        /// <summary>
        /// Checks run in order and the first matching branch wins. A cancellation whose inner
        /// exception is a TimeoutException is not dropped at the top and reaches the timeout branch
        /// further down. Example: a WebException carrying a 503 response gives http_5xx, StatusCode
        /// 503, AnalyticsWorthy true and IsAppError true.
        /// </summary>
        public static Classification Classify( Exception e) {
            // A user/logic cancellation is neither a server health nor an app bug.
            if( e is OperationCanceledException && !(e.InnerException is TimeoutException))
                return NotWorthy;

            string failure_type;
            // Stays null unless a real response status is found, so transport failures carry no
            // code.
            int? status_code = default;

            if( e is WebException wex) {
                if( wex.Response is HttpWebResponse hwr) {
                    status_code = (int)hwr.StatusCode;
                    var classified = ClassifyStatusCode( status_code.Value);
                    // A 404, for example, leads here and returns NotWorthy, so the status read
                    // above is not kept.
                    if( classified == null)
                        return NotWorthy;
                    failure_type = classified;
                } else {
                    // With no response object the request status decides, and RequestCanceled is
                    // grouped with Timeout.
                    switch( wex.Status) {
                        case WebExceptionStatus.Success:
                            return NotWorthy;
                        case WebExceptionStatus.CacheEntryNotFound:
                        case WebExceptionStatus.RequestProhibitedByCachePolicy:
                            failure_type = "cache_error";
                            break;
                        case WebExceptionStatus.NameResolutionFailure:
                            failure_type = "dns_failure";
                            break;
                        case WebExceptionStatus.ConnectFailure:
                            failure_type = "connect_failure";
                            break;
                        case WebExceptionStatus.ConnectionClosed:
                        case WebExceptionStatus.KeepAliveFailure:
                        case WebExceptionStatus.PipelineFailure:
                        case WebExceptionStatus.ReceiveFailure:
                        case WebExceptionStatus.SendFailure:
                            failure_type = "connection_dropped";
                            break;
                        case WebExceptionStatus.Timeout:
                        case WebExceptionStatus.RequestCanceled:
                            failure_type = "timeout";
                            break;
                        case WebExceptionStatus.ProxyNameResolutionFailure:
                        case WebExceptionStatus.RequestProhibitedByProxy:
                            failure_type = "proxy_error";
                            break;
                        case WebExceptionStatus.SecureChannelFailure:
                        case WebExceptionStatus.TrustFailure:
                            failure_type = "ssl_error";
                            break;
                        // A ProtocolError without a response object has no status to classify, so
                        // it gets the generic type.
                        case WebExceptionStatus.ProtocolError:
                            failure_type = "other_http_error";
                            break;
                        case WebExceptionStatus.MessageLengthLimitExceeded:
                        case WebExceptionStatus.ServerProtocolViolation:
                            failure_type = "protocol_violation";
                            break;
                        default:
                            failure_type = "other_http_error";
                            break;
                    }
                }
            } else if( e is HttpStatusException hse) {
                status_code = hse.StatusCode;
                var classified = ClassifyStatusCode( status_code.Value);
                if( classified == null)
                    return NotWorthy;
                failure_type = classified;
            } else if( e is TimeoutException ||
                       (e is OperationCanceledException && e.InnerException is TimeoutException)) {
                // Reached by a bare TimeoutException or by the timeout-wrapping cancellation that
                // was let through at the top.
                failure_type = "timeout";
            } else if( e is HttpRequestException) {
                // GetBaseException returns the innermost exception, so only a SocketException at
                // the very end of the chain is matched here.
                var socketex = e.GetBaseException() as SocketException;
                if( socketex != null) {
                    switch( socketex.SocketErrorCode) {
                        case SocketError.HostNotFound:
                        case SocketError.TryAgain:
                        case SocketError.NoData:
                            failure_type = "dns_failure";
                            break;
                        case SocketError.TimedOut:
                        case SocketError.ConnectionRefused:
                        case SocketError.NetworkUnreachable:
                        case SocketError.HostUnreachable:
                            failure_type = "connect_failure";
                            break;
                        case SocketError.ConnectionAborted:
                        case SocketError.ConnectionReset:
                        case SocketError.Shutdown:
                            failure_type = "connection_dropped";
                            break;
                        default:
                            // Any socket code not listed above is treated as a connection failure.
                            failure_type = "connect_failure";
                            break;
                    }
                } else if( AnyInner<AuthenticationException>( e)) {
                    // Unlike the socket check, AnyInner looks at every nested exception, so an
                    // AuthenticationException anywhere below e counts.
                    failure_type = "ssl_error";
                } else {
                    failure_type = "other_http_error";
                }
            } else if( e is AuthenticationException) {
                failure_type = "ssl_error";
            } else {
                // Exception types that match no branch above end here and are still reported as
                // worthy app errors.
                failure_type = "other_error";
            }

            return new Classification {
                FailureType = failure_type,
                StatusCode = status_code,
                AnalyticsWorthy = true,
                IsAppError = IsAppErrorType( failure_type),
            };
        }

        /// <summary>
        /// Walks the InnerException chain starting below e, so e itself is never tested. An
        /// exception with no inner one returns false.
        /// </summary>
        static bool AnyInner<T>( Exception e) where T : Exception {
            var inner = e.InnerException;
            while( inner != null) {
                if( inner is T)
                    return true;
                inner = inner.InnerException;
            }
            return false;
        }

        /// <summary>
        /// 4xx/5xx are client/server errors.
        /// Null: not analytics-worthy (2xx/3xx, 401, 404, 409).
        /// </summary>
        static string? ClassifyStatusCode( int status_code) {
            // Anything under 400, plus 401, 404 and 409, returns null. For example, 302 gives
            // null, 429 gives http_4xx, 503 gives http_5xx and 700 gives http_other.
            if( status_code < 400 ||
                status_code == 401 ||
                status_code == 404 ||
                status_code == 409)
                return null;
            if( status_code < 500)
                return "http_4xx";
            if( status_code < 600)
                return "http_5xx";
            return "http_other";
        }

        /// <summary>
        /// True for failures attributable to this app's own request/config;
        /// false for transport/network conditions.
        /// </summary>
        static bool IsAppErrorType( string failure_type) {
            // Transport-level types return false. Every other string, including a type not listed
            // anywhere, falls to the default and returns true.
            switch( failure_type) {
                case "timeout":
                case "dns_failure":
                case "connect_failure":
                case "connection_dropped":
                case "proxy_error":
                case "ssl_error":
                    return false;
                default:
                    // http_4xx/http_5xx/http_other, cache_error, other_http_error,
                    // protocol_violation, other_error: this app's own request/config mistakes.
                    return true;
            }
        }
    }
}
