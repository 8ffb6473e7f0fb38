/*
 * Forwards every member to one IDirectoryWatcher, which FileSystemAccess.DirectoryWatcherFactory
 * makes at construction. The class keeps no state of its own, so setting DebounceEventsTime or
 * subscribing to an event changes the inner watcher directly.
 */
using System;
using Zalsabex.FileSystem;

namespace Zalsabex.Storage
{
    /// <summary>
    /// Watches a directory (and its subdirectories) through the platform's watcher that
    /// FileSystemAccess provides, and hands on its state and events.
    /// </summary>
    public sealed class DirectoryWatcher : IDisposable
    {
        readonly IDirectoryWatcher _watcher;

        public DirectoryWatcher(string path, bool includesubs)
        {
            _watcher = FileSystemAccess.DirectoryWatcherFactory.Create(path, includesubs);
        }

        public string Path => _watcher.Path;

        public TimeSpan DebounceEventsTime
        {
            get => _watcher.DebounceEventsTime;
            set => _watcher.DebounceEventsTime = value;
        }

        public bool IsAvailable => _watcher.IsAvailable;

        public event Action AvailabilityChanged
        {
            add => _watcher.AvailabilityChanged += value;
            remove => _watcher.AvailabilityChanged -= value;
        }

        public event Action<string> DirectoryChanged
        {
            add => _watcher.DirectoryChanged += value;
            remove => _watcher.DirectoryChanged -= value;
        }

        /// <summary>
        /// Disposing ends the inner watcher; handlers added through the events were attached to
        /// that watcher, not to this object.
        /// </summary>
        public void Dispose() => _watcher.Dispose();
    }
}
