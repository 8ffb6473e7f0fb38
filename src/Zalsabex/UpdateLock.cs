using System;
using Base;

namespace Zalsabex
{
	public static class UpdateLockProbe
	{
		public static bool Available()
		{
			return PlatformToolsAccess.UpdateLockProbe.Available();
		}
	}

	public static class UpdateLockRetry
	{
		/// <summary>
		/// Result of waiting for the update lock.
		/// </summary>
		public enum Outcome
		{
			Acquired,
			// A concurrent update already finished while this one was waiting --
			// the staged-update directory is gone, so there's nothing left to do.
			UpdateAlreadyApplied,
			GaveUp
		}

		// tryAcquireLock: attempts to take the update lock; returns true on success.
		// updatePathExists: whether the staged-update ("update") directory still exists.
		// sleep: waits between attempts.
		public static Outcome WaitForLock(int maxAttempts, Func<bool> tryAcquireLock, Func<bool> updatePathExists, Action sleep)
		{
			// Lock is tried before the directory check, so a free lock wins even if the update is
			// gone. maxAttempts of zero or less returns GaveUp with no attempt.
			for (int attempt = 0; attempt < maxAttempts; attempt++) {
				if (tryAcquireLock ()) {
					return Outcome.Acquired;
				}
				// Another process already finished this update and the staged
				// directory is gone, so there's nothing left to do.
				if (!updatePathExists ()) {
					return Outcome.UpdateAlreadyApplied;
				}
				// No sleep after the last attempt, so n attempts sleep n-1 times.
				if (attempt + 1 < maxAttempts) {
					sleep ();
				}
			}
			return Outcome.GaveUp;
		}
	}
}
