/*
 * Lists response outcomes: success, or failure from unavailability, protocol version, credentials
 * or unknown error.
 */
using System.Runtime.CompilerServices;

namespace Zalsabex.Metadata
    {
    public enum ResponseStatus
        {
        Success,
        Unavailable,
        InvalidProtocolVersion,
        InvalidCredentials,
        UnknownError,
        }
    }
