/*
 * Exception types for storage: one for an unavailable backend with a default message, one for a
 * failed transaction, and a no-free-space case of it.
 */
using System;

namespace Eldelin.Storage
{
    public class BackendUnavailableException : ApplicationException
    {
        public BackendUnavailableException() : base("Operation is invalid because backend is not available.")
        {
        }
        public BackendUnavailableException(string s) : base(s)
        {
        }
    }

    public class TransactionFailedException : Exception
    {
        public TransactionFailedException(string s) : base(s)
        {
        }
        public TransactionFailedException(string s, Exception inner) : base(s, inner)
        {
        }
    }

    /// <summary>
    /// Derives from TransactionFailedException, so a handler for that type also catches this one.
    /// </summary>
    public class TransactionFailedNoFreeSpaceException : TransactionFailedException
    {
        public TransactionFailedNoFreeSpaceException(string s) : base(s)
        {
        }
        public TransactionFailedNoFreeSpaceException(string s, Exception inner) : base(s, inner)
        {
        }
    }
}
