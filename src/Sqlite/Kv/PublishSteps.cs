using System.IO;
using Base;
using Base.IO;

namespace Sqlite.Kv;

public sealed class PublishSteps {
	/// <summary>
	/// Seven doubling waits from 200 ms give at most 25.4 s of sleeping across eight attempts.
	/// </summary>
	public static readonly PublishSteps Native = new() {
		FsyncFile = NativeFile.FsyncFile,
		Move = NativeFile.Move,
		FsyncDirectory = NativeFile.FsyncDirectory,
		Retry = new(Waits: [
			TimeSpan.FromMilliseconds(200),
			TimeSpan.FromMilliseconds(400),
			TimeSpan.FromMilliseconds(800),
			TimeSpan.FromMilliseconds(1600),
			TimeSpan.FromMilliseconds(3200),
			TimeSpan.FromMilliseconds(6400),
			TimeSpan.FromMilliseconds(12800),
		], Wait: Thread.Sleep),
	};

	// ERROR_SHARING_VIOLATION (0x20) and ERROR_LOCK_VIOLATION (0x21) surface on Windows as
	// IOException.HResult = 0x80070020 / 0x80070021.
	private const int ERROR_SHARING_VIOLATION = unchecked((int)0x80070020);
	private const int ERROR_LOCK_VIOLATION = unchecked((int)0x80070021);

	public required Action<string> FsyncFile { get; init; }
	public required Action<string, string> Move { get; init; }
	public required Action<string> FsyncDirectory { get; init; }
	public required RetryPolicy Retry { get; init; }

	private static bool _IsHeldByAnotherProcess(IOException e) =>
		e.HResult == ERROR_SHARING_VIOLATION || e.HResult == ERROR_LOCK_VIOLATION;

	// Returns true only when `dest` is in place (metadata durable). False when the directory
	// cannot be flushed — the file IS in place, but its rename isn't crash-safe,
	// so the caller can warn instead of announcing a durable generation.
	public bool Publish(string work, string dest) {
		for (var attempt = 0;; attempt++) {
			try {
				// On a retry, a file that appeared at `dest` in the meantime is never replaced.
				if (attempt > 0 && File.Exists(dest)) throw new IOException($"'{dest}' already exists; not replacing it with '{work}'");
				// The file contents are flushed before the rename so the renamed file is never
				// seen without its data after a crash.
				FsyncFile(work);
				Move(work, dest);
				break;
			} catch (IOException io) when (attempt < (Retry?.Waits.Count ?? 0) && _IsHeldByAnotherProcess(io)) {
				Log.WriteWarning("[sqlite/publish] '{0}' is held by another process. Retry {1} after {2} ms. {3}", work, attempt + 1, Retry!.Waits[attempt].TotalMilliseconds, io.Message);
				Retry!.Wait(Retry!.Waits[attempt]);
			}
		}
		try {
			// The rename lives in the directory entry, so the parent directory is flushed
			// separately.
			FsyncDirectory(Path.GetDirectoryName(Path.GetFullPath(dest))!);
			return true;
		} catch (Exception e) {
			Log.WriteError("[sqlite/publish] {0} is in place, but its rename may not be durable. {1}", dest, e);
			return false;
		}
	}

	// Retry policy as data. `waits` is the schedule (one per attempt); `wait` is the sleep behavior —
	// the production seam plugs in Thread.Sleep, while a test plugs in a recorder so it can assert
	// on the recorded sequence without sleeping for real. If the policy is null, no retries happen and
	// the lock surfaces to the caller.
	public sealed record RetryPolicy(IReadOnlyList<TimeSpan> Waits, Action<TimeSpan> Wait);
}
