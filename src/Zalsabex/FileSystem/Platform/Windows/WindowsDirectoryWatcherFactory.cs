using System;
using System.IO;
using System.Threading;

namespace Zalsabex.FileSystem.Platform.Windows
{
	public sealed class WindowsDirectoryWatcherFactory : IDirectoryWatcherFactory
	{
		public IDirectoryWatcher Create(string path, bool includesubs = true)
		{
			return new Watcher(path, includesubs);
		}

		/// <summary>
		/// A FileSystemWatcher on the path. Each change starts or restarts the debounce timer; when
		/// it runs out, DirectoryChanged fires once per directory that changed meanwhile. An
		/// error of the watcher (the path went away) makes it unavailable; a periodic check brings
		/// it back once the path exists again.
		/// </summary>
		sealed class Watcher : IDirectoryWatcher
		{
			static readonly TimeSpan RecheckInterval = TimeSpan.FromSeconds(10);

			readonly object _lock = new object();
			readonly bool _includesubs;
			readonly System.Collections.Generic.HashSet<string> _changed = new System.Collections.Generic.HashSet<string>();
			readonly Timer _debounce;
			readonly Timer _recheck;
			FileSystemWatcher _fsw;
			bool _disposed;

			public Watcher(string path, bool includesubs)
			{
				Path = path;
				_includesubs = includesubs;
				_debounce = new Timer(_ => Flush());
				_recheck = new Timer(_ => Recheck(), null, RecheckInterval, RecheckInterval);
				Start();
			}

			public string Path { get; }

			public TimeSpan DebounceEventsTime { get; set; } = TimeSpan.FromSeconds(1);

			public bool IsAvailable { get; private set; }

			public event Action AvailabilityChanged;

			public event Action<string> DirectoryChanged;

			void Start()
			{
				FileSystemWatcher fsw;
				try
				{
					fsw = new FileSystemWatcher(Path) { IncludeSubdirectories = _includesubs };
					fsw.Changed += OnChange;
					fsw.Created += OnChange;
					fsw.Deleted += OnChange;
					fsw.Renamed += (s, e) => { OnChange(s, e); Note(System.IO.Path.GetDirectoryName(e.OldFullPath)); };
					fsw.Error += (s, e) => SetAvailable(false);
					fsw.EnableRaisingEvents = true;
				}
				catch (Exception e) when (e is ArgumentException or IOException or UnauthorizedAccessException)
				{
					SetAvailable(false);
					return;
				}
				lock (_lock)
				{
					if (_disposed)
					{
						fsw.Dispose();
						return;
					}
					_fsw = fsw;
				}
				SetAvailable(true);
			}

			void Recheck()
			{
				if (IsAvailable && Directory.Exists(Path))
					return;
				lock (_lock)
				{
					_fsw?.Dispose();
					_fsw = null;
				}
				if (Directory.Exists(Path))
					Start();
				else
					SetAvailable(false);
			}

			void SetAvailable(bool available)
			{
				if (IsAvailable == available)
					return;
				IsAvailable = available;
				AvailabilityChanged?.Invoke();
			}

			void OnChange(object sender, FileSystemEventArgs e)
			{
				Note(System.IO.Path.GetDirectoryName(e.FullPath));
			}

			void Note(string dir)
			{
				lock (_lock)
				{
					if (_disposed || dir == null)
						return;
					_changed.Add(dir);
					_debounce.Change(DebounceEventsTime, Timeout.InfiniteTimeSpan);
				}
			}

			void Flush()
			{
				string[] dirs;
				lock (_lock)
				{
					dirs = new string[_changed.Count];
					_changed.CopyTo(dirs);
					_changed.Clear();
				}
				foreach (var dir in dirs)
					DirectoryChanged?.Invoke(dir);
			}

			public void Dispose()
			{
				lock (_lock)
				{
					_disposed = true;
					_fsw?.Dispose();
					_fsw = null;
				}
				_debounce.Dispose();
				_recheck.Dispose();
			}
		}
	}
}
