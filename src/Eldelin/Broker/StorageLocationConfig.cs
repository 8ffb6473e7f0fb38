/*
 * Holds the settings for each storage location and moves them between live objects, a JSON string
 * and older binary formats. StorageLocationConfig is built either from a StorageCreate request or
 * from a file-browser entry with defaults. ToJSON and Pack serialize it, and Unpack rebuilds it,
 * mapping absent keys back to the same defaults so fields written only when set survive a round
 * trip. MigrateIfNeeded upgrades an older ConfigVersion after loading. LocationUtils reads and
 * writes the legacy Base64 records passed through EncryptedAccountHelper, whose first integer must
 * be 1, and maps each LocationType to a LocationCategory.
 */
using System.Linq;
using Base;
using Eldelin.Broker.Api;
using Eldelin.Storage;
using Eldelin.Concurrency;
using Zalsabex.JSONExtensions;

namespace Eldelin.Broker
{
	/// <summary>
	/// Fixed location GUIDs kept as static readonly values, so they are parsed once and every
	/// caller shares the same values.
	/// </summary>
	public static class Locations
	{
		public static readonly System.Guid Internet = new System.Guid("E268F098-04C4-4e65-AF3F-38BA3C3FCECB");
		
		public static readonly System.Guid MetadataService = new System.Guid("13769258-b70b-4243-b1d6-bd46e8257ba8");
		public static readonly System.Guid Tidal = new System.Guid("a2bc918b-81fb-abc3-f24b-19bcfed910a2");
		public static readonly System.Guid Qobuz = new System.Guid("F4845D8F-2574-4AFE-9FBF-0A3BA8F37867");
		public static readonly System.Guid Offline = new System.Guid("f1e4b43f-f643-47ba-b875-fd93b32a6006");
		public static readonly System.Guid KKBox = new System.Guid("f8ba66a1-ca5b-4e11-b861-a8f903266a9d");
		public static readonly System.Guid Zenvenex = new System.Guid("e88f3584-9212-4e78-a35a-b0851706e20a");
	}

    /// <summary>
    /// Settings for one storage location; through the StorageConfig interface its Location is the
    /// same entry, typed as FileSystemEntry.
    /// </summary>
    public class StorageLocationConfig : SharedObject<StorageLocationConfig, MiscThread>, StorageConfig
    {
        FileBrowser.Entry _location;
        /// <summary>
        /// Version stamped by both constructors; MigrateIfNeeded moves older configs toward it.
        /// </summary>
        public static int LATEST_VERSION = 3;
        /// <summary>
        /// Used by the entry-based constructor and by Unpack when the JSON has no rescandelay key.
        /// </summary>
        public static int DEFAULT_RESCAN_DELAY = 4;
        
        FileSystemEntry StorageConfig.Location { get { return _location; } }
        
        public FileBrowser.Entry Location { get { return _location; } set { _location = value; } }
        public bool Disabled { get; set; }
        public System.Guid LocationId { get; private set; }
        public JDictionary StorageState { get; set; }
        public System.Collections.Generic.IList<string> IgnorePatterns { get; set; }
        public System.Collections.Generic.IList<string> IgnoreContains { get; set; }
        public bool IgnoreItunes { get; set; }
        public bool IgnorePlaylists { get; set; }
        public int ConfigVersion { get; set; }
        public int RescanDelay { get; set; }
        public bool RespectBgWorkSchedule { get; set;}

        /// <summary>
        /// The cast throws InvalidCastException when config.Location is not a FileBrowser.Entry.
        /// IgnoreContains starts empty because the request carries no such list.
        /// </summary>
        public StorageLocationConfig(System.Guid locationid, StorageCreate config)
        {
            _location = (FileBrowser.Entry) config.Location;
            IgnorePatterns = config.IgnorePatterns;
            IgnoreContains = new System.Collections.Generic.List<string>();
            IgnoreItunes = config.IgnoreItunes; 
            IgnorePlaylists = config.IgnorePlaylists;
            ConfigVersion = LATEST_VERSION;
            RescanDelay = config.RescanDelay;
            RespectBgWorkSchedule = config.RespectBgWorkSchedule;
            LocationId = locationid;
        }

        /// <summary>
        /// ToList makes a fresh copy of the default ignore patterns, so edits to this config never
        /// alter the shared defaults; iTunes is ignored, playlists kept, delay 4.
        /// </summary>
        public StorageLocationConfig(System.Guid locationid, FileBrowser.Entry location)
        {
            _location = location;
            IgnorePatterns = StorageConstants.DefaultIgnorePatterns.ToList();
            IgnoreContains = new System.Collections.Generic.List<string>();
            IgnoreItunes = true;
            IgnorePlaylists = false;
            ConfigVersion = LATEST_VERSION;
            RescanDelay = DEFAULT_RESCAN_DELAY;
            RespectBgWorkSchedule = false;
            LocationId = locationid;
        }

        /// <summary>
        /// Always writes id, version and rescandelay; each flag is written only when true, and
        /// Unpack reads a missing flag back as false, e.g. Disabled=false writes no disabled key
        /// and still restores as false.
        /// </summary>
        public JDictionary ToJSON()
        {
            JDictionary json = new JDictionary
            {
                {"id", LocationId},
                {"version", ConfigVersion},
                {"rescandelay", RescanDelay},
            };

            if (Disabled)
            {
                json["disabled"] = true;
            }

            if (StorageState != null)
            {
                json["state"] = StorageState;
            }

            if (_location != null)
            {
                // The location is nested as its own JSON object, which Unpack hands to
                // state.FileBrowser.EntryFromJSON.
                json["location"] = _location.ToJSON();
            }

            if (IgnoreItunes)
            {
                json["ignoreitunes"] = true;
            }

            if (IgnorePlaylists)
            {
                json["ignoreplaylists"] = true;
            }

            if (IgnorePatterns.Count != 0)
            {
                json["ignorepatterns"] = new JList(IgnorePatterns);
            }

            if (IgnoreContains.Count != 0)
            {
                json["ignorecontains"] = new JList(IgnoreContains);
            }

            if (RespectBgWorkSchedule)
            {
                json["respectbgworkschedule"] = true;
            }

            return json;
        }

        /// <summary>
        /// String form of ToJSON, the same text Unpack parses.
        /// </summary>
        public string Pack()
        {
            return ToJSON().ToString();
        }

        /// <summary>
        /// Returns null for blank input, and also for any exception while decoding or reading keys
        /// (for example a top level that is not a JSON object, so the cast throws), after logging
        /// the text and the error.
        /// </summary>
        public static StorageLocationConfig Unpack(State state, string configin)
        {
            if (string.IsNullOrWhiteSpace(configin))
                return null;

            try
            {
                JDictionary config = (JDictionary) JSON.JsonDecode(configin);
                JDictionary locationJSON = config.GetOptObject("location") as JDictionary;

                // The object initializer runs after the constructor, so every default the
                // constructor sets except LocationId and Location is overwritten here. A missing
                // version becomes 0 and a missing rescandelay becomes 4.
                StorageLocationConfig unpack = new StorageLocationConfig(
                    config.GetGuid("id"),
                    locationJSON != null ? state.FileBrowser.EntryFromJSON(locationJSON) : null)
                {
                    Disabled = config.GetOptBool("disabled") ?? false,
                    StorageState = config.GetOptObject("state") as JDictionary,
                    IgnoreItunes = config.GetOptBool("ignoreitunes") ?? false,
                    IgnorePlaylists = config.GetOptBool("ignoreplaylists") ?? false,
                    IgnorePatterns = config.GetStringList("ignorepatterns"),
                    IgnoreContains = config.GetStringList("ignorecontains"),
                    ConfigVersion = config.GetOptInt("version") ?? 0,
                    RescanDelay = config.GetOptInt("rescandelay") ?? DEFAULT_RESCAN_DELAY,
                    RespectBgWorkSchedule = config.GetOptBool("respectbgworkschedule") ?? false,
                };

                return unpack;
            }
            catch (System.Exception ex)
            {
                Base.Log.WriteError("[broker/locations] failed to parse storage config: {0}: {1}", configin, ex);
                return null;
            }
        }

        /// <summary>
        /// Shallow copy: the clone shares the IgnorePatterns and IgnoreContains lists, StorageState
        /// and the Location entry, so mutating them through one copy shows in the other.
        /// </summary>
        public StorageLocationConfig Clone()
        {
            return (StorageLocationConfig) MemberwiseClone();
        }

        /// <summary>
        /// Same shallow copy as Clone, supplied for the SharedObject base class.
        /// </summary>
        protected override StorageLocationConfig Copy()
        {
            return (StorageLocationConfig)MemberwiseClone();
        }

        /// <summary>
        /// Returns true only when it changed a field. Only version 2 is upgraded (to 3, with
        /// RespectBgWorkSchedule false); a version of 0 or 1, e.g. from Unpack with no version key,
        /// returns false and stays unchanged.
        /// </summary>
        public bool MigrateIfNeeded()
        {

            // If the current version is the latest already, we're all done.
            if (ConfigVersion == LATEST_VERSION)
                return false;

            bool changed = false;

            if (ConfigVersion == 2 && LATEST_VERSION >= 3)
            {
                Log.WriteInfo($"[broker/locations] Migrating storage location {LocationId} from version 2 to 3");
                // In version 3, I'm adding the 'respect background work schedule" flag with a default of false.
                RespectBgWorkSchedule = false;
                // Stamping the new version makes a second call stop at the first check and return
                // false.
                ConfigVersion = 3;
                changed = true;
            }

            return changed;
        }
    }

    public static class LocationUtils
    {
        public static readonly System.Guid EldelinFolderUniqueId = new System.Guid("e9902fa8-54c5-44bc-acc6-9123be3ae2d8");


        /// <summary>
        /// Reads the layout PackLegacyITunesDisabledConfig writes (integer 1, integer type, string
        /// name) but keeps only the name. Returns false for null or empty text or when the leading
        /// integer is not 1; invalid Base64 makes Convert.FromBase64String throw, which is not
        /// caught here.
        /// </summary>
        public static bool UnpackDisabledConfig(string config, out string name)
        {
            name = null;
            if (string.IsNullOrEmpty(config))
                return false;
            byte[] data = EncryptedAccountHelper.Decrypt(System.Convert.FromBase64String(config));
            int offset = 0;
            if (BinaryHelper.ReadInteger(data, ref offset) != 1)
                return false;
            // The type integer is read only to move offset past it to the name.
            BinaryHelper.ReadInteger(data, ref offset);
            name = BinaryHelper.ReadString(data, ref offset);
            return true;
        }

        /// <summary>
        /// Inverse of PackLegacyITunesConfig: Base64 decode, decrypt, check the leading 1, then
        /// read the path string.
        /// </summary>
        public static bool UnpackLegacyITunesConfig(string configin, out string path)
        {
            path = null;
            if (string.IsNullOrEmpty(configin))
                return false;
            byte[] data = EncryptedAccountHelper.Decrypt(System.Convert.FromBase64String(configin));
            int offset = 0;
            if (BinaryHelper.ReadInteger(data, ref offset) != 1)
                return false;
            path = BinaryHelper.ReadString(data, ref offset);
            return true;
        }

        /// <summary>
        /// Inverse of PackLegacyITunesDisabledConfig; on a false return type stays
        /// default(LocationType) and name stays null.
        /// </summary>
        public static bool UnpackLegacyITunesDisabledConfig(string config, out LocationType type, out string name)
        {
            type = default(LocationType);
            name = null;
            if (string.IsNullOrEmpty(config))
                return false;
            byte[] data = EncryptedAccountHelper.Decrypt(System.Convert.FromBase64String(config));
            int offset = 0;
            if (BinaryHelper.ReadInteger(data, ref offset) != 1)
                return false;
            type = (LocationType)BinaryHelper.ReadInteger(data, ref offset);
            name = BinaryHelper.ReadString(data, ref offset);
            return true;
        }

        /// <summary>
        /// Writes the leading integer 1 that each Unpack method here checks for, then the path,
        /// then encrypts the bytes and encodes them as Base64.
        /// </summary>
        public static string PackLegacyITunesConfig(string path)
        {
            System.IO.MemoryStream ms = new System.IO.MemoryStream();
            BinaryHelper.WriteInteger(1, ms);
            BinaryHelper.WriteString(path, ms);
            return System.Convert.ToBase64String(EncryptedAccountHelper.Encrypt(ms.ToArray()));
        }

        public static string PackLegacyITunesDisabledConfig(LocationType type, string name)
        {
            System.IO.MemoryStream ms = new System.IO.MemoryStream();
            BinaryHelper.WriteInteger(1, ms);
            BinaryHelper.WriteInteger((int)type, ms);
            BinaryHelper.WriteString(name, ms);
            return System.Convert.ToBase64String(EncryptedAccountHelper.Encrypt(ms.ToArray()));
        }

        /// <summary>
        /// Same layout as the legacy iTunes record: integer 1, then the path string.
        /// </summary>
        public static bool UnpackLegacyDirectoryConfig(State state, string configin, out string path)
        {
            path = null;
            if (string.IsNullOrEmpty(configin))
                return false;
            byte[] data = EncryptedAccountHelper.Decrypt(System.Convert.FromBase64String(configin));
            int offset = 0;
            if (BinaryHelper.ReadInteger(data, ref offset) != 1)
                return false;
            path = BinaryHelper.ReadString(data, ref offset);
            return true;
        }

        /// <summary>
        /// Reads a required server string, then share, username and password through
        /// ReadOptionalString, and builds a config with entry-constructor defaults around
        /// state.FileBrowser.EntryFromCIFS; the disabled flag comes from the caller because the
        /// record holds none.
        /// </summary>
        public static bool UnpackLegacyCIFSConfig(State state, System.Guid locationid, string configin, bool disabled, out StorageLocationConfig config)
        {
            config = null;
            if (string.IsNullOrEmpty(configin))
                return false;
            byte[] data = EncryptedAccountHelper.Decrypt(System.Convert.FromBase64String(configin));
            int offset = 0;
            if (BinaryHelper.ReadInteger(data, ref offset) != 1)
                return false;
            string server = BinaryHelper.ReadString(data, ref offset);
            string share = BinaryHelper.ReadOptionalString(data, ref offset);
            string username = BinaryHelper.ReadOptionalString(data, ref offset);
            string password = BinaryHelper.ReadOptionalString(data, ref offset);
            config = new StorageLocationConfig(locationid, state.FileBrowser.EntryFromCIFS(server, share, username, password));
            config.Disabled = disabled;
            return true;
        }

		/// <summary>
		/// Every type not listed, including any enum value added later, throws
		/// InvalidOperationException instead of falling into a category.
		/// </summary>
		public static LocationCategory TypeToCategory(LocationType type)
		{
			switch (type)
			{
				case LocationType.Directory:
				case LocationType.CIFSPrivate:
				case LocationType.NFS:
				case LocationType.UPnP:
					return LocationCategory.Network;

				case LocationType.ITunes:
					return LocationCategory.ITunes;

				case LocationType.UPnPService:
				case LocationType.ElginRadio:
				case LocationType.SiriusXM:
				case LocationType.Jamendo:
					return LocationCategory.ServiceOld;

				case LocationType.EldelinFolder:
				case LocationType.EldelinZalsabex:
				case LocationType.EldelinTrial:
					return LocationCategory.Service;

				default:
					throw new System.InvalidOperationException("Unrecognized Api.LocationType Value: " + type.ToString());
			}
		}
    }
}
