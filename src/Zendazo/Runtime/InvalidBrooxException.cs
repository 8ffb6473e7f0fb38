/*
 * Signals a malformed or unresolvable reference during loading, optionally wrapping the underlying
 * exception.
 */
using System;

namespace Zendazo.Runtime
{
    public class InvalidBrooxException : Exception
    {
        public InvalidBrooxException (string s)
            : base (s)
        {
        }

        public InvalidBrooxException (string s, Exception inner)
            : base (s, inner)
        {
        }
    }
}
