/*
 * Passes the current account's user id to the native sooc_update_loginfo as two 64-bit halves. It
 * first repeats the previously passed id in the same form, then remembers the new id for the next
 * call.
 */
using System;
using System.Runtime.InteropServices;
using Base;

namespace Zalsabex.Broker;

internal static class LogInfo
{
    [DllImport("roonmedia", CallingConvention = CallingConvention.Cdecl)]
    static extern IntPtr sooc_update_loginfo(ulong l);

    static Guid? _old_account_id = null;

    public static void Update(State state)
    {
        try
        {
            // Any failure here, such as a user id that is not a valid Guid, is swallowed by the
            // empty catch and leaves the remembered id unchanged.
            var accountId = new Guid(state.Accounts.Account.UserId);

            if (_old_account_id != null)
            {
                var old_account_bytes = _old_account_id.Value.ToByteArray();
                // The halves are the first and last eight bytes of Guid.ToByteArray, read in the
                // machine's byte order.
                sooc_update_loginfo(BitConverter.ToUInt64(old_account_bytes, 0));
                sooc_update_loginfo(BitConverter.ToUInt64(old_account_bytes, 8));
            }

            var account_bytes = accountId.ToByteArray();
            sooc_update_loginfo(BitConverter.ToUInt64(account_bytes, 0));
            sooc_update_loginfo(BitConverter.ToUInt64(account_bytes, 8));

            _old_account_id = accountId;
        } catch {

        }
    }
}
