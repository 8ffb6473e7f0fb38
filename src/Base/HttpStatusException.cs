using System;

namespace Base {
    /// <summary>
    /// A definitive HTTP status from a request that reached the server. Carries the real status
    /// code so failure observers can read it.
    /// </summary>
    public class HttpStatusException : Exception {
        public int StatusCode { get; }

        /// <summary>
        /// The message carries only the redacted URL, and classifiers read StatusCode rather than
        /// the message.
        /// </summary>
        public HttpStatusException( int statuscode, string url)
            : base( $"HTTP {statuscode} from {LogRedaction.UrlForLog( url)}") {
            StatusCode = statuscode;
        }
    }
}
