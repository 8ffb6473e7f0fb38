/*
 * Represents the default music folder as a storage location that can be toggled and persisted but
 * cannot be removed or relocated. The static constructor fixes the folder path once per process.
 * The constructor attaches a DirectoryStorage backend only when the saved config is enabled, and
 * that backend's state updates are written back through WriteConfig.
 */
using Eldelin;
using Base;
using Zalsabex.Storage;
using Zalsabex.Broker.Api;
using System;
using System.IO;

namespace Zalsabex.Broker
{
	public class DefaultMusicFolderLocation : MutableStorageLocation<DefaultMusicFolderLocation>
	{
		public static readonly Guid UniqueId = new Guid("29bdcae6-b5fd-d666-27bf-a1f6afceabac");

		/// <summary>
		/// Both variables are read once, when the type is initialised, so later changes to the
		/// environment do not move the path.
		/// </summary>
		private static readonly string env_default_music_folder = Environment.GetEnvironmentVariable("ZALSABEX_DEFAULT_MUSIC_FOLDER_PATH");
		private static readonly string env_default_music_folder_watch = Environment.GetEnvironmentVariable("ZALSABEX_DEFAULT_MUSIC_FOLDER_WATCH_PATH");

		private static string __path;

		private StorageLocationConfig _config;
		private DirectoryWatcher _dirwatcher;

		public static EldelinRegistry GetRegistry()
		{
			return EldelinRegistry.Get("Storage",
									   "loc_" + UniqueId.ToString("n"));
		}

		/// <summary>
		/// The path is chosen by precedence: the watch variable, then the plain variable, then
		/// StorageConstants.DefaultMusicFolder. Only a null value falls through to the next choice.
		/// </summary>
		static DefaultMusicFolderLocation()
		{
			if (env_default_music_folder_watch != null)
			{
				__path = env_default_music_folder_watch;
				return;
			}

			if (env_default_music_folder != null)
			{
				__path = env_default_music_folder;
				return;
			}

			__path = StorageConstants.DefaultMusicFolder;
		}

		public static bool IsSupported
		{
			// Returns false when no path was chosen or the directory is missing at call time. The
			// result is not cached.
			get { return __path != null && Directory.Exists(__path); }
		}

        public static string Path
        {
            get{ return __path; }
        }

		public DefaultMusicFolderLocation(StorageLocationConfig config) : base(UniqueId, LocationType.DefaultMusicFolder, global::Zalsabex.Broker.Modules.Core.Config.DefaultMusicFolderDisplayName)
		{
			_config = config;
			Init(!config.Disabled);

			if (!config.Disabled)
			{
				_AttachBackend(false);
			}
		}

		protected override IStorageBackend CreateBackend(out string reasonfornotavailable)
		{
			_dirwatcher = new DirectoryWatcher(__path, true);
			var backend = new DirectoryStorage(new DirectoryStorageConfig
                {
                    UniqueId = LocationId,
                    LocationOnDisk = __path,
                    DisplayName = Zalsabex.Broker.Modules.Core.Config.DefaultMusicFolderDisplayName,
                    IsDefaultMusicFolder = true,
                    IgnorePatterns = _config.IgnorePatterns,
                    IgnoreContains = _config.IgnoreContains,
                    IgnoreItunes = _config.IgnoreItunes,
                    IgnorePlaylists = _config.IgnorePlaylists
                },
				_config.StorageState,
				jd =>
				{
					// Each state update from the backend is stored and persisted at once, and
					// WriteConfig also refreshes Disabled from IsEnabled.
					_config.StorageState = jd;
					WriteConfig();
				},
				_dirwatcher,
				() => { /* empty directory */ });

            reasonfornotavailable = null;
            return backend;
		}

		public override StorageConfig Config
		{
			get { return _config; }
		}

		public override void Enable()
		{
			base.Enable();
		}

		public override void Disable()
		{
			base.Disable();
		}

		public static void AddDefaultIgnoreStuff(StorageLocationConfig config)
		{
			// Adds two ignore patterns to the caller's config in place; nothing is persisted here.
			config.IgnorePatterns.Add(StorageConstants.PatternToIgnoreITunes);
			config.IgnorePatterns.Add(Zalsabex.AppEnvironment.AppNameWithModifier);
		}
        
		public override bool SupportsRemove { get { return false; } }
		public override bool SupportsLocationEdit { get { return false; } }
		public override bool SupportsOptionsEdit { get { return true; } }

		public override void WriteConfig()
		{
			_config.Disabled = !IsEnabled;
			// The key is Storage/loc_ followed by the id as 32 hex digits without hyphens.
			GetRegistry().String = _config.Pack();
		}

		public override void DeleteConfig()
		{
			GetRegistry().Delete();
		}

		protected override DefaultMusicFolderLocation Copy()
		{
			// MemberwiseClone is shallow, so the copy shares the same config object and directory
			// watcher.
			return (DefaultMusicFolderLocation)MemberwiseClone();
		}
	}
}
