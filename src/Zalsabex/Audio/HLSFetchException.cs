/*
 * Exception type that carries only a caller-supplied message, with no inner exception.
 */
using System;

namespace Zalsabex.Audio
{

    public class HLSFetchException : Exception
    {
        public HLSFetchException(String message) : base(message)
        {
        }
    }
}
