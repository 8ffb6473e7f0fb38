using System;

namespace Base {
    /// <summary>
    /// The single hook every non-success outcome in EasyHttp flows through.
    /// </summary>
    public static class HttpFailure {
        /// <summary>
        /// `url` is passed sanitized; subscriber exceptions are treated as non-fatal.
        /// </summary>
        public delegate void RequestFailureDelegate(string url, Exception e);

        /// <summary>
        /// Null when there are no subscribers.
        /// </summary>
        public static event RequestFailureDelegate? RequestFailure;

        /// <summary>
        /// Outcome-site seam. Subscriber faults are swallowed — an
        /// observer can never be allowed to alter request handling.
        /// </summary>
        public static void Notify( string url, Exception e) {
            try {
                var handler = RequestFailure;
                // The URL is sanitized here, so callers pass it raw. A throwing subscriber stops
                // later subscribers of the same multicast invocation.
                handler?.Invoke( EasyHttp.SanitizeUrl( url), e);
            } catch( Exception subscriber) {
                Log.WriteException( "http failure", subscriber);
            }
        }
    }
}
