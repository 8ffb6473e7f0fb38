/*
 * Declares debugging switches for the storage watchers and service syncs, all off by default, plus
 * two debounce delays in seconds that both default to 2.
 */
namespace Zalsabex.BitsManagement.Contracts.Declarations;

[BitGroup("zalsabex.broker.storage")]
public interface IStorageWatchBits : ITypedBitGroup
{
	/// <summary>
	/// The text says Trace implies this, so turning on Trace alone also gives playlist trace
	/// output.
	/// </summary>
	[Bit("Adds debugging trace to playlist file detection and importing. Will log the results of Zalsabex's check for playlist files that should be ignored. This is also implied by zalsabex.broker.storage.trace")]
	bool PlaylistTrace { get => false; }

	[Bit("bit to control amount of time directory changed events are buffered to debounce, in seconds.")]
	[Unit("s")]
	int DirectoryWatcherDebounceTime { get => 2; }

	/// <summary>
	/// Example: with the default of 2, three volume events one second apart give one rescan two
	/// seconds after the third, because each event restarts the wait.
	/// </summary>
	[Bit("[INFERRED] How long the volume watcher waits after a drive mount or unmount event before it rescans the volumes and reports what changed, so that the several events one drive produces collapse into one scan. Each new event restarts the wait. A value of 0 is a real setting, not off: it scans at once on each event, with no debouncing.")]
	[Unit("s")]
	int VolumeWatcherDebounceSeconds { get => 2; }

	[Bit("debug print flag for storage system/watched folder trace")]
	bool Trace { get => false; }

	[Bit("[INFERRED] Raise volume-watcher logging to debug detail. The log then shows each mount and unmount notification with its mount point, each queued rescan, and the old and new mount lists at each rescan. On macOS the watcher also polls every five seconds, so this adds a log line every five seconds.")]
	bool VolumeWatcherDebug { get => false; }

	/// <summary>
	/// QobuzDebug and KkboxDebug name their key segments, qobuzdebug and kkboxdebug, explicitly
	/// through Path.
	/// </summary>
	[Bit("Enables debug printing for the Qobuz track sync process", Path = "qobuzdebug")]
	bool QobuzDebug { get => false; }

	[Bit("[INFERRED] Raise the KKBox streaming library sync logging to debug detail.", Path = "kkboxdebug")]
	bool KkboxDebug { get => false; }

	[Bit("Prints debug information from the directory watcher. Directory availability checks and change events before and after they are debounced. Equivalent to old -watchertrace, current -watcherdebug")]
	bool DirectoryWatcherDebug { get => false; }
}
