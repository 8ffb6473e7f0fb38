/*
 * Named status values for RAAT operations: script errors, missing items, hash or signature
 * mismatches, and unsupported keys.
 */
using Base;

namespace Eldelin.Audio.Raat
{
    public static class RaatStatus
    {
        public static readonly Status ScriptError = new Status("ScriptError");
        public static readonly Status NotFound = new Status("NotFound");
        public static readonly Status HashMismatch = new Status("HashMismatch");
        public static readonly Status InvalidSignature = new Status("InvalidSignature");
        public static readonly Status UnsupportedKey = new Status("UnsupportedKey");
    }
}
