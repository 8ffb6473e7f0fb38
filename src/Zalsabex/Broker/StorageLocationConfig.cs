/*
 * Holds the settings of one storage location and converts them to and from a JSON string. A config
 * is built either from a StorageCreate request or from a location Entry with default settings.
 * Unpack uses the Entry constructor and then overwrites each field from the JSON, while Pack
 * writes only fields that are true, non-empty or non-null. MigrateIfNeeded then raises an older
 * ConfigVersion, and Clone and Copy give shallow copies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.FileBrowser;
using Zalsabex.Concurrency;
using Zalsabex.Storage;

namespace Zalsabex.Broker
{
    public class StorageLocationConfig : SharedObject<StorageLocationConfig, MiscThread>, StorageConfig
    {
        /// <summary>
        /// Both constructors write this version, and MigrateIfNeeded targets it. Unpack keeps
        /// whatever version the JSON holds, or 0 when the key is absent.
        /// </summary>
        public static int LATEST_VERSION = 3;
        public static int DEFAULT_RESCAN_DELAY = 4; // start w/ 4 secs of silence before we rescan to give file-copies a chance to settle

        private Entry _location;

        Api.FileSystemEntry StorageConfig.Location => _location;

        public Entry Location { get => _location; set => _location = value; }
        public bool Disabled { get; set; }
        public Guid LocationId { get; private set; }
        public Base.JDictionary StorageState { get; set; }
        public IList<string> IgnorePatterns { get; set; }
        public IList<string> IgnoreContains { get; set; }
        public bool IgnoreItunes { get; set; }
        public bool IgnorePlaylists { get; set; }
        public int ConfigVersion { get; set; }
        public int RescanDelay { get; set; }
        public bool RespectBgWorkSchedule { get; set; }

        public StorageLocationConfig(Guid locationid, StorageCreate config)
        {
            // The cast throws InvalidCastException unless config.Location is an Entry.
            _location = (Entry)config.Location;

            // The list is taken by reference, so later changes to the request's IgnorePatterns
            // show up in this config too.
            IgnorePatterns = config.IgnorePatterns;
            IgnoreContains = new List<string>();
            IgnoreItunes = config.IgnoreItunes;
            IgnorePlaylists = config.IgnorePlaylists;
            ConfigVersion = LATEST_VERSION;
            RescanDelay = config.RescanDelay;
            RespectBgWorkSchedule = config.RespectBgWorkSchedule;
            LocationId = locationid;
        }

        public StorageLocationConfig(Guid locationid, Entry location)
        {
            _location = location;

            // ToList gives this config its own list, so editing IgnorePatterns never alters
            // StorageConstants.DefaultIgnorePatterns.
            IgnorePatterns = StorageConstants.DefaultIgnorePatterns.ToList();
            IgnoreContains = new List<string>();
            IgnoreItunes = true;
            IgnorePlaylists = false;
            ConfigVersion = LATEST_VERSION;
            RescanDelay = DEFAULT_RESCAN_DELAY;
            RespectBgWorkSchedule = false;
            LocationId = locationid;
        }

        public Base.JDictionary ToJSON()
        {
            var json = new Base.JDictionary
            {
                ["id"] = LocationId,
                ["version"] = ConfigVersion,
                ["rescandelay"] = RescanDelay,
            };

            // False flags, a null state or location, and empty lists are left out; Unpack reads
            // each missing flag back as false. Both ignore lists must be non-null here, because
            // their Count is read unconditionally.
            if (Disabled) json["disabled"] = Disabled;
            if (StorageState != null) json["state"] = StorageState;
            if (Location != null) json["location"] = Location.ToJSON();
            if (IgnoreItunes) json["ignoreitunes"] = IgnoreItunes;
            if (IgnorePlaylists) json["ignoreplaylists"] = IgnorePlaylists;
            if (IgnorePatterns.Count > 0) json["ignorepatterns"] = new Base.JList(IgnorePatterns);
            if (IgnoreContains.Count > 0) json["ignorecontains"] = new Base.JList(IgnoreContains);
            if (RespectBgWorkSchedule) json["respectbgworkschedule"] = RespectBgWorkSchedule;

            return json;
        }

        public string Pack()
        {
            return ToJSON().ToString();
        }

        /// <summary>
        /// Returns null, after logging the error, for blank input and for any parse failure,
        /// including top-level JSON that is not an object.
        /// </summary>
        public static StorageLocationConfig Unpack(State state, string configin)
        {
            if (String.IsNullOrWhiteSpace(configin)) return null;

            try
            {
                var configjson = (Base.JDictionary)Base.JSON.JsonDecode(configin);
                var locationjson = Zalsabex.JSONExtensions.Extensions.GetOptObject(configjson, "location") as Base.JDictionary;

                var config = new StorageLocationConfig(Zalsabex.JSONExtensions.Extensions.GetGuid(configjson, "id"), locationjson != null ? state.FileBrowser.EntryFromJSON(locationjson) : null);

                config.Disabled = (Zalsabex.JSONExtensions.Extensions.GetOptBool(configjson, "disabled") ?? false);
                config.StorageState = Zalsabex.JSONExtensions.Extensions.GetOptObject(configjson, "state") as Base.JDictionary;
                // A missing ignoreitunes reads as false, even though the Entry constructor
                // defaults it to true. This matches ToJSON, which omits the key only when the
                // value is false.
                config.IgnoreItunes = (Zalsabex.JSONExtensions.Extensions.GetOptBool(configjson, "ignoreitunes") ?? false);
                config.IgnorePlaylists = (Zalsabex.JSONExtensions.Extensions.GetOptBool(configjson, "ignoreplaylists") ?? false);
                config.IgnorePatterns = Zalsabex.JSONExtensions.Extensions.GetStringList(configjson, "ignorepatterns");
                config.IgnoreContains = Zalsabex.JSONExtensions.Extensions.GetStringList(configjson, "ignorecontains");
                config.ConfigVersion = (Zalsabex.JSONExtensions.Extensions.GetOptInt(configjson, "version") ?? 0);
                // An absent rescandelay falls back to 4 seconds, the same as the constructor
                // default.
                config.RescanDelay = Zalsabex.JSONExtensions.Extensions.GetOptInt(configjson, "rescandelay") ?? DEFAULT_RESCAN_DELAY;
                config.RespectBgWorkSchedule = Zalsabex.JSONExtensions.Extensions.GetOptBool(configjson, "respectbgworkschedule") ?? false;

                return config;
            }
            catch (Exception ex)
            {
                Base.Log.WriteError("[broker/locations] failed to parse storage config: {0}: {1}", configin, ex);
                return null;
            }
        }

        /// <summary>
        /// MemberwiseClone is shallow: the copy shares the Location entry, both ignore lists and
        /// StorageState with this instance, so mutating any of them affects both.
        /// </summary>
        public StorageLocationConfig Clone()
        {
            return (StorageLocationConfig)MemberwiseClone();
        }

        protected override StorageLocationConfig Copy()
        {
            return (StorageLocationConfig)MemberwiseClone();
        }

        /// <summary>
        /// Returns true only when a field changed. A version 2 config gets RespectBgWorkSchedule
        /// set to false and version 3, and returns true. Version 3 returns false at once. Any other
        /// version, such as 0 from a config without a version key, also returns false and stays as
        /// it was.
        /// </summary>
        public bool MigrateIfNeeded()
        {
            if (ConfigVersion == LATEST_VERSION) return false;

            bool configUpdated = false;

            if (ConfigVersion == 2 && LATEST_VERSION >= 3)
            {
                Base.Log.WriteInfo($"[broker/locations] Migrating storage location {LocationId} from version 2 to 3");
                RespectBgWorkSchedule = false;
                ConfigVersion = 3;
                configUpdated = true;
            }

            return configUpdated;
        }
    }
}
