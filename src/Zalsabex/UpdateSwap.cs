/*
 * Replaces an app bundle's Contents directory with a staged update through four directory moves.
 * SwapResult records which step was running, so a failure names the step that threw. On any
 * exception the swap rolls back: it deletes the staged update and moves the old Contents back if
 * the bundle has none. If rollback itself fails, the update directory is moved to a quarantine
 * folder under the temp path, or renamed beside itself, after older quarantines of the same name
 * are removed. Refused deletes and moves are retried after granting the owner full access
 * throughout the tree.
 */
using System;
using System.IO;

namespace Zalsabex
{
	public static class UpdateSwap
	{
		public enum FailedStep
		{
			None,
			MoveUpdateContentsToNewDir,
			DeleteEmptyUpdatePath,
			MoveBundleContentsToOldDir,
			MoveNewDirContentsToBundle
		}

		public class SwapResult
		{
			public FailedStep FailedAt;
			public Exception? Exception;
			public bool RollbackInvoked;
			public bool RollbackSucceeded;
			public bool Quarantined;
			public string? QuarantinePath;
		}

		/// <summary>
		/// FailedAt is set before each step, so after an exception it holds the step that threw.
		/// For example, a failure in the third move leaves the bundle's Contents in place and the
		/// update directory already gone, so rollback has nothing to move.
		/// </summary>
		public static SwapResult PerformAtomicSwap(string bundlePath, string updatePath, string oldDirPath, string newDirPath, string appName)
		{
			SwapResult result = new SwapResult ();
			try {
				result.FailedAt = FailedStep.MoveUpdateContentsToNewDir;
				Directory.Move(Path.Combine(updatePath, "Contents"), Path.Combine(newDirPath, "Contents"));

				result.FailedAt = FailedStep.DeleteEmptyUpdatePath;
				// This non-recursive Delete throws if anything besides the moved Contents remains
				// in the update directory.
				Directory.Delete(updatePath);

				result.FailedAt = FailedStep.MoveBundleContentsToOldDir;
				Directory.Move(Path.Combine(bundlePath, "Contents"), Path.Combine(oldDirPath, "Contents"));

				result.FailedAt = FailedStep.MoveNewDirContentsToBundle;
				Directory.Move(Path.Combine(newDirPath, "Contents"), Path.Combine(bundlePath, "Contents"));

				// None signals success; RollbackInvoked stays false on this path.
				result.FailedAt = FailedStep.None;
				return result;
			} catch (Exception ex) {
				result.Exception = ex;
				result.RollbackInvoked = true;
				result.RollbackSucceeded = TryRollback(bundlePath, updatePath, oldDirPath, appName);
				if (!result.RollbackSucceeded) {
					string? quarantinePath;
					// Quarantine is attempted only when rollback fails.
					result.Quarantined = TryQuarantineUpdatePath(updatePath, out quarantinePath);
					result.QuarantinePath = quarantinePath;
				}
				return result;
			}
		}

		// Where aborted-update staging dirs are parked when rollback fails.
		public static string QuarantineRoot {
			// A fixed folder under the temp path, shared by every call.
			get { return Path.Combine(Path.GetTempPath (), "zalsabex-update-quarantine"); }
		}

		static bool TryQuarantineUpdatePath(string updatePath, out string? quarantinePath)
		{
			quarantinePath = null;
			try {
				// A missing update directory counts as success, with a null quarantine path.
				if (!Directory.Exists (updatePath)) {
					return true;
				}

				// Earlier quarantines of the same name are removed first, so repeated failures do
				// not pile up.
				DeletePriorQuarantines (updatePath);
				try {
					// Best-effort: restrictive permissions on staged content can make
					// the move below fail.
					GrantFullAccessRecursive (updatePath);
				} catch {
				}
				// The name is the update folder's name, then ".quarantined-", then 32 hex digits
				// (GUID "N" format). It is unique per call and matches the pattern used by
				// DeletePriorQuarantines.
				string renamed = Path.GetFileName(updatePath) + ".quarantined-" + Guid.NewGuid().ToString ("N");
				try {
					Directory.CreateDirectory (QuarantineRoot);
					quarantinePath = Path.Combine (QuarantineRoot, renamed);
					Directory.Move (updatePath, quarantinePath);
					return true;
				} catch {
					// Fall back to renaming in place (same parent).
					string? parent = Path.GetDirectoryName (updatePath);
					// A null parent means updatePath is a root, so the rethrow reaches the outer
					// catch and the method returns false.
					if (parent == null) {
						throw;
					}
					quarantinePath = Path.Combine (parent, renamed);
					Directory.Move (updatePath, quarantinePath);
					return true;
				}
			} catch {
				quarantinePath = null;
				return false;
			}
		}

		/// <summary>
		/// Both places a quarantine can be left, the shared root and the update's parent, are
		/// searched. Any error is ignored.
		/// </summary>
		static void DeletePriorQuarantines(string updatePath)
		{
			try {
				string pattern = Path.GetFileName (updatePath) + ".quarantined-*";
				if (Directory.Exists (QuarantineRoot)) {
					foreach (string dir in Directory.EnumerateDirectories (QuarantineRoot, pattern)) {
						TryForceDelete (dir);
					}
				}
				string? parent = Path.GetDirectoryName (updatePath);
				if (parent != null && Directory.Exists (parent)) {
					foreach (string dir in Directory.EnumerateDirectories (parent, pattern)) {
						TryForceDelete (dir);
					}
				}
			} catch {
			}
		}

		/// <summary>
		/// Deletion is tried at most twice, the second time after granting access.
		/// </summary>
		static void TryForceDelete(string dir)
		{
			try {
				Directory.Delete (dir, true);
				return;
			} catch {
				// Restrictive permissions can make the OS refuse the delete;
				// re-grant full access and try once more below.
			}
			try {
				GrantFullAccessRecursive (dir);
				Directory.Delete (dir, true);
			} catch {
			}
		}

		// Best-effort recursive re-grant of owner read/write/execute access to a
		// directory tree and its files.
		static void GrantFullAccessRecursive (string root)
		{
			try {
				// SetUnixFileMode sets the whole mode, so group and other permissions are cleared
				// along with granting the owner rwx.
				File.SetUnixFileMode (root, UnixFileMode.UserExecute | UnixFileMode.UserWrite | UnixFileMode.UserRead);
			} catch {
			}
			try {
				foreach (string dir in Directory.EnumerateDirectories (root)) {
					GrantFullAccessRecursive (dir);
				}
				foreach (string file in Directory.EnumerateFiles (root)) {
					try {
						File.SetUnixFileMode (file, UnixFileMode.UserExecute | UnixFileMode.UserWrite | UnixFileMode.UserRead);
					} catch {
					}
				}
			} catch {
			}
		}

		/// <summary>
		/// Returns true whenever no exception is thrown, even if nothing was moved back. For
		/// example, after a failure in the fourth move the bundle has no Contents and oldDir holds
		/// them, so they are moved back.
		/// </summary>
		public static bool TryRollback(string bundlePath, string updatePath, string? oldDirPath, string appName)
		{
			try {
				// Clean up `update` entirely.
				if (Directory.Exists (updatePath)) {
					Directory.Delete (updatePath, true);
				}
				if (oldDirPath != null) {
					string oldContents = Path.Combine (oldDirPath, "Contents");
					if (Directory.Exists (oldContents)) {
						// Move the old contents back only if nothing is already in place.
						string restoredContents = Path.Combine (bundlePath, "Contents");
						// Skipping when Contents already exists avoids a Move onto an existing
						// directory, which would throw.
						if (!Directory.Exists (restoredContents)) {
							Directory.Move (oldContents, restoredContents);
						}
					}
				}
				return true;
			} catch {
				return false;
			}
		}
	}
}
