/*
 * Exposes one storage location with a fixed id for the default music folder. Its path is chosen
 * once per process, from one of two environment variables or a built-in default. The constructor
 * stores the config, passes its enabled state to Init, and attaches a backend right away when
 * enabled. CreateBackend starts a directory watcher and builds a directory storage backend over
 * the same path. Storage state reported by the backend is copied into the config and saved through
 * WriteConfig to a registry entry keyed by the fixed id.
 */
using System;
using System.IO;
using Base;
using Eldelin.Broker.Api;
using Eldelin.Broker.Modules.Core;
using Eldelin.Storage;

namespace Eldelin.Broker
{
    public class DefaultMusicFolderLocation : MutableStorageLocation<DefaultMusicFolderLocation>
    {
		/// <summary>
		/// Both variables are read once, when the type initializes, so later changes to the
		/// environment are not seen.
		/// </summary>
		static private readonly string env_default_music_folder = Environment.GetEnvironmentVariable("ZALSABEX_DEFAULT_MUSIC_FOLDER_PATH");
		static private readonly string env_default_music_folder_watch = Environment.GetEnvironmentVariable("ZALSABEX_DEFAULT_MUSIC_FOLDER_WATCH_PATH");
		/// <summary>
		/// Shared by every instance and set only by the static constructor.
		/// </summary>
		private static string __path;

		public static readonly Guid UniqueId = new Guid("29bdcae6-b5fd-d666-27bf-a1f6afceabac");
		static public EldelinRegistry GetRegistry()
		{
			// The key is "loc_" plus the id in "n" format (32 hex digits, no hyphens), the same
			// scheme DirectoryStorageLocation uses per location id.
			return EldelinRegistry.Get("Storage", "loc_" + UniqueId.ToString("n"));
		}

    /// <summary>
    /// The watch-path variable wins over the folder variable, which wins over
    /// StorageConstants.DefaultMusicFolder. For example, with only the folder variable set, __path
    /// takes its value. A variable set to an empty string is still non-null and is used as it is.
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
      get
      {
        // Checked on every read, not cached, so it reflects whether the directory exists at the
        // time of the call.
        return __path != null && Directory.Exists(__path);
      }
    }

    public static string Path { get { return __path; } }

		private StorageLocationConfig _config;
		private Zalsabex.DirectoryWatcher _dirwatcher;

		public DefaultMusicFolderLocation(StorageLocationConfig config)
		: base(UniqueId, LocationType.DefaultMusicFolder, Modules.Core.Config.DefaultMusicFolderDisplayName)
		{
			_config = config;
			Init(!config.Disabled);
			if (!config.Disabled)
				_AttachBackend(false);
		}

		protected override IStorageBackend CreateBackend(out string reasonfornotavailable)
		{
			// A new watcher is created on each call and overwrites the field; the same watcher is
			// handed to the backend below.
			_dirwatcher = new Zalsabex.DirectoryWatcher(__path, true);

			reasonfornotavailable = null;
			return new Eldelin.Storage.DirectoryStorage(new DirectoryStorageConfig
			                                            	{
			                                            		UniqueId = LocationId,
			                                            		LocationOnDisk = __path,
			                                            		DisplayName = Modules.Core.Config.DefaultMusicFolderDisplayName,
			                                            		IsDefaultMusicFolder = true,
			                                            		IgnorePatterns = _config.IgnorePatterns,
			                                            		IgnoreContains = _config.IgnoreContains,
			                                            		IgnoreItunes = _config.IgnoreItunes,
			                                            		IgnorePlaylists = _config.IgnorePlaylists,
			                                            	},
			                                            _config.StorageState, (jd) =>
			                                            	{
			                                            		// The backend reports its latest storage state here;
			                                            		// it is kept in the config and saved at once. The
			                                            		// empty-directory callback after it does nothing for
			                                            		// this location, so an empty default folder stays
			                                            		// attached.
			                                            		_config.StorageState = jd;
			                                            		WriteConfig();
			                                            	}, _dirwatcher, () => { });
		}

		public override StorageConfig Config { get { return _config; } }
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
			// Do not include iTunes libraries.
			config.IgnorePatterns.Add(StorageConstants.PatternToIgnoreITunes);
			// Do not include the zalsabex state folder, ever.
			config.IgnorePatterns.Add(Utils.AppNameWithModifier);
		}

		public override bool SupportsRemove { get { return false; } }
		public override bool SupportsLocationEdit { get { return false; } }
		public override bool SupportsOptionsEdit { get { return true; } }
		public override void WriteConfig()
		{
			// Disabled is refreshed from IsEnabled before packing, so the saved config matches the
			// enabled state at the moment of writing.
			_config.Disabled = !IsEnabled;
			GetRegistry().String = _config.Pack();
		}
		public override void DeleteConfig()
		{
			GetRegistry().Delete();
		}

		protected override DefaultMusicFolderLocation Copy()
		{
			// MemberwiseClone is shallow, so the copy shares the same config object and watcher
			// with the original.
			return (DefaultMusicFolderLocation)MemberwiseClone();
		}
	}
}
