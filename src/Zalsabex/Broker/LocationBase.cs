/*
 * Supplies the common base for broker locations. It fixes the id and type at construction and
 * leaves name, online state, offline reason, config and the three edit or remove flags to
 * subclasses. It gives defaults for every optional capability: false, null, an empty array, or
 * NotSupportedException for ForceScan, Enable, Disable and DeleteConfig. Display strings are built
 * from Name and Config through fixed chains of fallbacks. Changes go out on two channels: Changed,
 * raised by OnChanged through FireEvent, and AvailabilityChanged, a plain event raised by
 * OnAvailabilityChanged.
 */
using System;
using System.Text;
using Zalsabex.Concurrency;
using Eldelin;
using Zalsabex.Storage;
using Zalsabex.Broker.FileBrowser;
using Zalsabex.Broker.Api;
using Zalsabex.Logging;
using Location = Eldelin.Broker.Location;
using DriveType = Zalsabex.Broker.Api.DriveType;

namespace Zalsabex.Broker
{
    /// <summary>
    /// The constraint makes T the concrete subclass itself. That is the type handed to SharedObject
    /// and returned by each subclass's Copy.
    /// </summary>
    public abstract class LocationBase<T> : SharedObject<T,MiscThread>, Broker.Api.Location, Location where T: LocationBase<T>
    {
        private Guid _locationid;
        private LocationType _type;

        public abstract bool SupportsRemove { get; }
        public abstract bool SupportsLocationEdit { get; }
        public abstract bool SupportsOptionsEdit { get; }

        public abstract StorageConfig Config { get; }

        public abstract bool IsOnline { get; }
        public abstract string Name { get; }
        public abstract string OfflineReason { get; }

        public LocationBase(Guid locationid, LocationType type)
        {
            _locationid = locationid;
            _type = type;
        }

        public Guid LocationId
        {
            get { return _locationid; }
        }

        public LocationType Type
        {
            get { return _type; }
        }

        public LocationCategory Category
        {
            // Not stored: derived from the type on every read.
            get { return LocationUtils.TypeToCategory(_type); }
        }

        public virtual ImportLocationInfo ImportInfo
        {
            get { return null; }
        }
        public virtual bool SupportsEnableDisable { get { return false; } }
        public virtual bool SupportsForceScan { get { return false; } }
        public virtual bool SupportsRealTimeWatching { get { return false; } }
        public virtual bool SupportsImport { get { return false; } }
        public virtual int? MusicFileCount { get { return null; } }
        public virtual bool IsEnabled { get { return true; } }
        /// <summary>
        /// A fresh empty array is returned on each call.
        /// </summary>
        public virtual string[] IgnorePatterns { get { return new string[] { }; } }
        public virtual bool IgnoreItunes { get { return false; } }
        public virtual bool IgnorePlaylists { get { return false; } }

        /// <summary>
        /// Both slash styles are accepted, so DisplayPath splits the same way whichever separator
        /// it uses.
        /// </summary>
        private static readonly char[] _pathseparators = new char[] { '/', '\\' };

        public virtual string DisplayName 
        {
            get
            {
                // Fallback order is a non-empty Name, then the config location name unless it is
                // just a root "/" or "\", then the drive subtitle, else "". Backslashes are
                // trimmed from both ends, so with Name null, location "\" and subtitle "Music\"
                // the result is "Music".
                string name = "";
                if (!String.IsNullOrEmpty(Name))
                {
                    name = Name;
                }
                else if (Config?.Location?.Name != null && Config.Location.Name != "/" && Config.Location.Name != @"\")
                {
                    name = Config.Location.Name;
                }
                else if(Config?.Location?.Drive?.Subtitle != null) {
                    name = Config.Location.Drive.Subtitle;
                }

                return name.Trim('\\');
            }
        }

        public virtual string FocusDisplayName
        {
            get
            {
                // Streaming-service types get fixed labels before any config or name is looked at.
                if (Type == LocationType.Qobuz)
                {
                    return "Qobuz Library";
                }
                if (Type == LocationType.Tidal)
                {
                    return "TIDAL Library";
                }

                if (Config?.Location == null)
                {
                    // when a location is being setup (like in the service location adding modal), we don't want to
                    // do anything with Config.Location and want to use Name
                    var name = Name ?? "";
                    // Capitalises only the first character, so "music" becomes "Music" and an
                    // empty or null name becomes "Untitled".
                    return name.Length > 0 ? char.ToUpper(name[0]) + name.Substring(1) : "Untitled";
                }

                var path = Config.Location.DisplayPath ?? "";
                // Examples: "D:\Media\Music" splits into three parts and gives ".../Music",
                // "Music" gives "Music", and "/" or "" gives no parts and falls through to the
                // drive labels.
                var parts = path.Split(_pathseparators, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length > 1)
                {
                    return ".../" + parts[parts.Length - 1];
                }
                if (parts.Length == 1)
                {
                    return parts[0];
                }

                var drive = Config.Location.Drive;

                if (drive != null)
                {
                    if (drive.Type == DriveType.Share)
                    {
                        // Share drives always show both labels joined with a backslash, even if
                        // one of them is empty.
                        return drive.Title + "\\" + drive.Subtitle;
                    }
                    if (!String.IsNullOrEmpty(drive.Title))
                    {
                        return drive.Title;
                    }
                    if (!String.IsNullOrEmpty(drive.Subtitle))
                    {
                        return drive.Subtitle;
                    }
                }

                // Reached when the path has no parts and there is no drive, or it is not a share
                // and both of its labels are empty.
                return "Untitled";
            }
        }

        /// <summary>
        /// The base ignores the count; StorageLocation overrides this to store it.
        /// </summary>
        public virtual void SetMusicFileCount(int? count)
        {
        }

        public virtual void ForceScan()
        {
            throw new NotSupportedException();
        }

        //
        // enable/disable
        //

        public virtual void Enable() { throw new NotSupportedException(); }
        public virtual void Disable() { throw new NotSupportedException(); }
        public virtual void Shutdown() { }

        public virtual void DeleteConfig() { throw new NotSupportedException(); }
        public virtual void WriteConfig() { }

        //
        // Storage location service
        //
        public virtual bool IsScanning { get { return false; } }
        public virtual int? ScannedFileCount { get { return null; } }
        public virtual DateTime? LastScanTime { get { return null; } }

        //
        // bits
        //

        private static Event<Action<Broker.Api.Location>> ChangedEvent = new Event<Action<Broker.Api.Location>>();

        protected void OnChanged()
        {
            FireEvent(ChangedEvent, (h) => h(this));
        }
        public event Action<Broker.Api.Location> Changed
        {
            add { AddHandler(ChangedEvent, value); }
            remove { RemoveHandler(ChangedEvent, value); }
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            // Produces "Type:Name=…", then ":Location=…" only when a config location exists, then
            // ":Id=…". Log lines in the storage classes embed this string.
            sb.AppendFormat("{0}:Name={1}", Type, Name);
            if (Config != null && Config.Location != null)
            {
                sb.AppendFormat(":Location={0}", Config.Location);
            }
            sb.AppendFormat(":Id={0}", LocationId);
            return sb.ToString();
        }

        #region Availability

        public event Action<Location> AvailabilityChanged;

        /// <summary>
        /// Raised directly with a null check rather than through FireEvent as Changed is.
        /// </summary>
        protected virtual void OnAvailabilityChanged()
        {
            if (AvailabilityChanged != null)
            {
                AvailabilityChanged(this);
            }
        }
        #endregion
    }
}
