namespace Base
{
    /// <summary>
    /// Represents result of attempting to perform an action.
    /// </summary>
    public struct Status
    {
        /// <summary>
        /// The action completed successfully
        /// </summary>
        public static readonly Status Success              = new Status("Success");

        /// <summary>
        /// The action had no visible effect because the change was already in effect
        /// </summary>
        public static readonly Status Duplicate            = new Status("Duplicate");

        /// <summary>
        /// The item was not found
        /// </summary>
        public static readonly Status NotFound             = new Status("NotFound");

        /// <summary>
        /// The the operation did not proceed because of a conditional header
        /// </summary>
        public static readonly Status NotModified          = new Status("NotModified");

        /// <summary>
        /// The identified operation is conceptually recognized but was not implemented.
        /// </summary>
        public static readonly Status NotImplemented       = new Status("NotImplemented");

        /// <summary>
        /// The operation is recognized but not supported for the identified resource
        /// </summary>
        public static readonly Status NotSupported         = new Status("NotSupported");

        /// <summary>
        /// The user has not logged in
        /// </summary>
        public static readonly Status NotLoggedIn          = new Status("NotLoggedIn");

        /// <summary>
        /// A network error occurred
        /// </summary>
        public static readonly Status NetworkError         = new Status("NetworkError");

        /// <summary>
        /// The input was not valid
        /// </summary>
        public static readonly Status InvalidArgument      = new Status("InvalidArgument");

        /// <summary>
        /// The operation timed out
        /// </summary>
        public static readonly Status NetworkTimeout       = new Status("NetworkTimeout");

        /// <summary>
        /// The operation requires authorization
        /// </summary>
        public static readonly Status Unauthorized         = new Status("Unauthorized");

        /// <summary>
        /// The method in an invocation is not defined on the resource
        /// </summary>
        public static readonly Status MissingMethod        = new Status("MissingMethod");

        /// <summary>
        /// The resource is not available
        /// </summary>
        public static readonly Status NotAvailable         = new Status("NotAvailable");

        /// <summary>
        /// An unexpected error occurred
        /// </summary>
        public static readonly Status UnexpectedError      = new Status("UnexpectedError");

        /// <summary>
        /// The operation was canceled by the user
        /// </summary>
        public static readonly Status Canceled             = new Status("Canceled");

        /// <summary>
        /// An operation is pending
        /// </summary>
        public static readonly Status Pending              = new Status("Pending");

        /// <summary>
        /// The client and server protocol versions do not match.
        /// </summary>
        public static readonly Status InvalidProtocolVersion = new Status("InvalidProtocolVersion");

        /// <summary>
        /// The request was not well formed
        /// </summary>
        public static readonly Status InvalidRequest       = new Status("InvalidRequest");

        /// <summary>
        /// The remote side returned data that violated the protocol.
        /// </summary>
        public static readonly Status InvalidRemoteData    = new Status("InvalidRemoteData");

        /// <summary>
        /// The operation requires more storage space, and storage quota limit was exceeded
        /// </summary>
        public static readonly Status QuotaExceeded        = new Status("QuotaExceeded");

        /// <summary>
        /// The operation is not permitted on the resource
        /// </summary>
        public static readonly Status InvalidOperation     = new Status("InvalidOperation");

        /// <summary>
        /// The service is not available.
        /// </summary>
        public static readonly Status ServiceUnavailable   = new Status("ServiceUnavailable");

        /// <summary>
        /// Any string converts implicitly, so statuses outside the predefined set can be compared
        /// as well.
        /// </summary>
        public static implicit operator Status(string s)
        {
            return new Status(s);
        }

        public static implicit operator string(Status s)
        {
            // A default Status has a null _str, and converting it gives null.
            return s._str;
        }

        public override string ToString()
        {
            return _str;
        }

        public override bool Equals(object other)
        {
            // Equality compares strings ordinally and case-sensitively, so "success" does not
            // equal Success.
            return other is Status && ((Status)other)._str == _str;
        }

        public override int GetHashCode()
        {
            // A default Status holds null here, so GetHashCode throws; don't use one as a
            // dictionary key.
            return _str.GetHashCode();
        }

        public static bool operator==(Status a, Status b)
        {
            // Two default values compare equal, since both strings are null.
            return a._str == b._str;
        }

        public static bool operator==(string a, Status b)
        {
            // With a string operand, Status and string compare by value both ways, with no
            // conversion needed.
            return a == b._str;
        }

        public static bool operator==(Status a, string b)
        {
            return a._str == b;
        }

        public static bool operator !=(Status a, Status b)
        {
            return a._str != b._str;
        }

        public static bool operator !=(string a, Status b)
        {
            return a != b._str;
        }

        public static bool operator !=(Status a, string b)
        {
            return a._str != b;
        }

        public Status(string s)
        {
            _str = s;
        }

        private string _str;
    }

}
