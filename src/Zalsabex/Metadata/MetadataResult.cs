/*
 * Wraps the outcome of a metadata call so callers can check its status before reading any payload.
 * The non-generic base holds the status and an optional error string. The sealed generic subclass
 * adds the data, which can be read only when the status is success.
 */
using System;

namespace Zalsabex.Metadata
{
    /// <summary>
    /// Any status other than MetadataStatus.Success counts as an error, so IsError and IsSuccess
    /// are always opposite.
    /// </summary>
    public abstract class MetadataResult
    {
        public bool IsError { get { return (_status != MetadataStatus.Success); } }
        public bool IsSuccess { get { return (_status == MetadataStatus.Success); } }
        public MetadataStatus Status { get { return _status; } }
        public string ErrorString { get { return _errorstring; } }

        MetadataStatus _status;
        string _errorstring;

        /// <summary>
        /// Chains to the status-only constructor, so _status is set before the error string.
        /// </summary>
        protected MetadataResult(MetadataStatus status, string errorstring)
            : this(status)
        {
            _errorstring = errorstring;
        }

        protected MetadataResult(MetadataStatus status)
        {
            _status = status;
        }
    }

    public sealed class MetadataResult<T> : MetadataResult
    {
        T _data;
        /// <summary>
        /// Throws InvalidOperationException on any non-success status, so failed results never
        /// expose a default(T).
        /// </summary>
        public T Data { get { if (Status != MetadataStatus.Success) throw new InvalidOperationException(); return _data; } }

        public MetadataResult (MetadataStatus status, string errorstring)
            : base(status, errorstring)
        {
        }

        /// <summary>
        /// A result built from data is always a success; the other constructor is the only way to
        /// make an error.
        /// </summary>
        public MetadataResult (T data)
        : base(MetadataStatus.Success)
        {
            _data = data;
        }
    }    
}
