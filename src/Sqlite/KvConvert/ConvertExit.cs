/*
 * Holds five fixed integer exit codes as constants, with zero meaning success.
 */
using Sqlite.Kv;

namespace Sqlite.KvConvert;

// Exit codes.
public static class ConvertExit
{
    public const int Ok = 0;
    public const int Usage = 2;
    public const int Guard = 3;
    public const int Mismatch = 4;
    public const int Unexpected = 5;
}
