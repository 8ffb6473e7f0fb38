/*
 * Exposes an iTunes library as a storage location that keeps its own enabled, available and
 * offline-reason flags instead of a mutable config. Create reads a legacy disabled-flag registry
 * key and chooses between InitEnabled and InitDisabled. InitEnabled builds an ITunesStorage
 * backend and attaches or detaches it according to its availability. Enable and Disable repeat
 * that work at runtime behind WriteBarrier and persist the flag, while backend availability events
 * are posted back and applied the same way.
 */
using System;
using Base;
using Zalsabex.Storage;
using Zalsabex.Broker.Api;
using Eldelin;
using ITunesStorageConfig = Zalsabex.Broker.Api.ITunesStorageConfig;
using Location = Eldelin.Broker.Location;

namespace Zalsabex.Broker
{
	public class ITunesStorageLocation : StorageLocation<ITunesStorageLocation>
	{
		#region Unpacking
		/// <summary>
		/// Parses the legacy settings string into a config holding only the library path; input
		/// that cannot be parsed throws FormatException.
		/// </summary>
		private static ITunesStorageConfig _UnpackConfig(string settings)
		{
            string oldpath;
            if (!LocationUtils.UnpackLegacyITunesConfig(settings, out oldpath))
                throw new FormatException("[broker/locations] invalid itunes configuraiton");
            
            return new ITunesStorageConfig
            {
                Path = oldpath
            };
		}

        public Guid GetLocationId(ITunesStorageConfig config)
        {
            return LocationId;
        }
		#endregion

		private readonly ITunesStorageConfig _config;
		private bool _isenabled;
		private bool _isavailable;
		private string _offlinereason;

        private ITunesStorageLocation(Guid locationid, ITunesStorageConfig config) : base(locationid, LocationType.ITunes, "ITunes Library")
		{
			_config = config;
            // For the default iTunes id, the given path is replaced by the standard library path.
            if (locationid == DefaultITunesStorageLocation.ITunesStorageUniqueId)
                _config.Path = ITunesStorage.GetStandardITunesLibraryPath();
        }
						
		protected override IStorageBackend CreateBackend(out string reasonfornotavailable)
		{
			var itunes = new ITunesStorage(new Zalsabex.Storage.ITunesStorageConfig
                                {
                                     UniqueId = LocationId,
                                     LibraryPath = _config.Path,
                                     DisplayName = Zalsabex.Broker.Modules.Core.Config.ITunesStorageDisplayName
                                });

			// Availability and reason are sampled once at creation; later changes arrive through
			// ev_availabilitychanged.
			itunes.AvailabilityChanged += ev_availabilitychanged;

            _isavailable = itunes.IsAvailable;
            reasonfornotavailable = itunes.ReasonForNotAvailable;
            _offlinereason = reasonfornotavailable;

            return itunes;
		}

		public string ITunesPath
		{ get { return _config.Path; } }

		public override bool SupportsLocationEdit { get { return false; } }
		public override bool SupportsOptionsEdit { get { return false; } }
		public override bool SupportsEnableDisable { get { return true; } }

		public override bool IsOnline
		{
			get
			{
				// The location is online only when it is enabled, a backend exists, and the
				// backend last reported itself available.
				return Read(
					self => self._isenabled && self._backend != null &&
							self._isavailable);
			}
		}

		public override bool IsEnabled
		{
			get { return Read(self => self._isenabled); }
		}
		public override string OfflineReason
		{
			// A disabled location reports the fixed disabled reason instead of the last backend
			// reason.
			get { return Read(self => self._isenabled ? self._offlinereason : global::Zalsabex.Broker.Modules.Core.Config.DisabledStorageOfflineReason); }
		}

		public override StorageConfig Config
		{
			get { return null; }
		}

		public override void Enable()
		{
			// Does nothing when already enabled, and Disable likewise does nothing when already
			// disabled.
			if (_isenabled)
				return;

			WriteBarrier(false);

			_isenabled = true;
			string reasonnotavail;
			_backend = CreateBackend(out reasonnotavail);

			Log.WriteDebug("[broker/locations/itunes] isonline?: {0}", _isenabled && _backend != null && _isavailable);
			// The backend is kept even while unavailable; it is attached or detached according to
			// its reported availability.
			if (_isavailable)
				OnAttachBackend(_backend);
			else
				OnDetachBackend(_backend);

			OnAvailabilityChanged();
			OnChanged();
			SaveDisabledSetting(false);
		}

		public override void Disable()
		{
			if (!_isenabled)
				return;

			WriteBarrier(false);

			_isenabled = false;

			OnAvailabilityChanged();
			OnDetachBackend(_backend);
			_backend.Dispose();
			_backend = null;
			OnChanged();
			// Stores the type and name under the disabled key so that Create restores the location
			// as disabled after a restart.
			SaveDisabledSetting(true);
		}

		protected void InitDisabled(LocationType type, string name)
		{
			_isenabled = false;
			SetName(name);
		}

		/// <summary>
		/// Runs the same steps as Enable, without WriteBarrier or saving the disabled flag, for use
		/// during creation.
		/// </summary>
		protected void InitEnabled()
		{
			_isenabled = true;
			string reasonnotavail;
			_backend = CreateBackend(out reasonnotavail);

			Log.WriteDebug("[broker/locations/itunes] isonline?: {0}", _isenabled && _backend != null && _isavailable);
			if (_isavailable)
				OnAttachBackend(_backend);
			else
				OnDetachBackend(_backend);

			OnAvailabilityChanged();
			OnChanged();
		}

		public static Location Create(Guid locationid, string config)
		{
			return Create(_UnpackConfig(config), locationid);
		}

		public static Location Create(ITunesStorageConfig config, Guid locationid)
		{
			var disabled = GetDisabledRegistry(locationid).String;

			string name;
			LocationType unused;


			var loc = new ITunesStorageLocation(locationid, config);

			// An empty or whitespace disabled key means enabled. Any other value must unpack as a
			// legacy disabled config, or creation throws.
			if (string.IsNullOrWhiteSpace(disabled))
			{
				loc.InitEnabled();
			}
			else if (LocationUtils.UnpackLegacyITunesDisabledConfig(disabled, out unused, out name))
			{
				loc.InitDisabled(unused, name);
			}
			else
			{
				throw new Exception("[broker/locations] failed to init itunes location");
			}

			return loc;
		}

		private static EldelinRegistry GetDisabledRegistry(Guid locationid)
		{
			return EldelinRegistry.Get("Storage",
					   "location_itunes_" + locationid.ToString("n") + "_disabled");
		}

		protected void SaveDisabledSetting(bool value)
		{
			// true writes the packed type and name; false deletes the key, which Create then reads
			// as enabled.
			if (value)
				GetDisabledRegistry(LocationId).String = LocationUtils.PackLegacyITunesDisabledConfig(Type, Name);
			else
				GetDisabledRegistry(LocationId).Delete();
		}

		private static EldelinRegistry GetRegistry(Guid locationid)
		{
			return EldelinRegistry.Get("Storage",
					   "location_itunes_" + locationid.ToString("n"));
		}

		public override bool SupportsRemove { get { return true; } }

		public override void DeleteConfig()
		{
			// Removes both the path key and the disabled-flag key.
			GetRegistry(LocationId).Delete();
			GetDisabledRegistry(LocationId).Delete();
		}

		public override void WriteConfig()
		{
            GetRegistry(LocationId).String = LocationUtils.PackLegacyITunesConfig(_config.Path);
		}

		protected override ITunesStorageLocation Copy()
		{
			return (ITunesStorageLocation)MemberwiseClone();
		}

		private void ev_availabilitychanged(IStorageBackend backend, bool isavailable, string reasonfornotavailable)
		{
			Post(() =>
					{
						// After posting, a notification with the same availability and reason as
						// the current state is ignored.
						if (_isavailable == isavailable && _offlinereason == reasonfornotavailable)
							return;

						WriteBarrier(false);

						_isavailable = isavailable;
						_offlinereason = reasonfornotavailable;
                        
						OnChanged();

						if (_isavailable)
							OnAttachBackend(backend);
						else
							OnDetachBackend(backend);
					});
		}
	}

    public class DefaultITunesStorageLocation
    {
        /// <summary>
        /// Requires both the configuration flag and an installed iTunes, and is checked again on
        /// every read.
        /// </summary>
        public static bool IsSupported
        {
			get { return Zalsabex.Broker.Modules.Core.Config.ITunesSupported && ITunesStorage.IsITunesInstalled(); }
        }
        
        public readonly static Guid ITunesStorageUniqueId = new Guid("0bfc1599-dcf9-8617-34ca-0d39112c0095");
    }
}
