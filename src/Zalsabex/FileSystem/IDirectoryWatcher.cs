/*
 * Watches one path, raising directory-change events with settable debouncing and notifying when
 * availability changes.
 */
namespace Zalsabex.FileSystem;

public interface IDirectoryWatcher : IDisposable
{
	string Path { get; }

	TimeSpan DebounceEventsTime { get; set; }

	bool IsAvailable { get; }

	event Action? AvailabilityChanged;

	event Action<string>? DirectoryChanged;
}
