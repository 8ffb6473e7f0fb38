/*
 * Gets a cross-process lock of one of three kinds through the platform layer. GetAppLockOrExit
 * retries until it gets the lock or exits the process, and TestAppLock tries once and releases any
 * lock it got.
 */
using System.Threading;
using Base;

namespace Zalsabex {
	public class AppLock {
		/// <summary>
		/// Wraps the platform handle. Close releases the handle if there is one and then clears it,
		/// so a second Close on the same value does nothing.
		/// </summary>
		public struct MultiProcessLock {
			private IAppLockHandle _handle;

			public MultiProcessLock(IAppLockHandle handle) {
				_handle = handle;
			}

			public void Close() {
				if (_handle != null) {
					_handle.Close();
				}
				_handle = null;
			}
		}

		public enum AppLockType {
			Zalsabex,
			TeldeVel,
			VelneNia,
		}

		public static MultiProcessLock GetAppLockOrExit(AppLockType locktype)
		{
			int count = 50; // 5 seconds
			Log.WriteTrace("Checking if we are already running");
			// The pre-decrement gives 49 attempts, 100 ms apart, before the failure notice and
			// exit code 10.
			while(--count != 0) {
				var result = AppLock.GetAppLock(locktype);
				if (result.IsSuccess) {
					return result.Value;
				}
				else {
					Log.WriteError("Could not create required lock file");
					Thread.Sleep(100);
				}
			}

			PlatformToolsAccess.AppLock.ShowLockFailure();
			Log.WriteError("Already running. Exiting.");
			AppEnvironment.Exit(10);
			throw new System.InvalidOperationException("this should never happen because it is after environment.exit"); // to quiet compiler warnings, as it can't tell exit() is going to throw
		}

		public static bool TestAppLock(AppLockType locktype) {
			var result = GetAppLock(locktype);
			if (result.IsSuccess) {
				result.Value.Close();
			}
			return result.IsSuccess; // equates true-on-anomalies, this really only works for unit tests
		}

		public static Result<MultiProcessLock> GetAppLock(AppLockType locktype) {
			return PlatformToolsAccess.AppLock.GetAppLock(locktype);
		}
	}
}
