/*
 * Sends the account user id to the native roonmedia library as two 64-bit halves. It first sends
 * the previous id's halves when one is stored, then stores the new id.
 */
using System;
using System.Runtime.InteropServices;

namespace Eldelin.Broker.Transport
{
	internal static class LogInfo
	{
		[DllImport("roonmedia", CallingConvention= CallingConvention.Cdecl)]
		extern static IntPtr sooc_update_loginfo (UInt64 l);

		static Guid? _old_account_id;

		public static void Update(State state) {
			try {
				// If parsing fails, the exception is swallowed and the stored id stays unchanged.
				var new_account_id = Guid.Parse (state.Accounts.Account.UserId);

				if (_old_account_id.HasValue) {
					var bytes = _old_account_id.Value.ToByteArray ();
					sooc_update_loginfo (BitConverter.ToUInt64(bytes,0));
					sooc_update_loginfo (BitConverter.ToUInt64(bytes,8));
				}

				var bytes2 = new_account_id.ToByteArray ();
				sooc_update_loginfo (BitConverter.ToUInt64 (bytes2, 0));
				sooc_update_loginfo (BitConverter.ToUInt64 (bytes2, 8));
				_old_account_id = new_account_id;
			}
			catch { }
		}
	}
}
