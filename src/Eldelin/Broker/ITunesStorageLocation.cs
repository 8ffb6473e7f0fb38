/*
 * Wraps an iTunes library file as a storage location that keeps its own enabled and availability
 * flags instead of the base class's. Create builds an instance and reads a per-location "disabled"
 * registry entry. An absent or blank entry means enabled, and the backend is created at once; a
 * valid packed value starts the location disabled with the stored name. Enable and Disable create
 * or dispose the backend, raise availability and change notifications, and save the disabled flag.
 * Availability events from the backend are posted back, and they attach or detach the backend only
 * when the state or the reason changes.
 */
using System;
using Base;
using Eldelin.Broker.Api;
using Eldelin.Storage;
using ITunesStorageConfig = Eldelin.Broker.Api.ITunesStorageConfig;

namespace Eldelin.Broker
{
	public class ITunesStorageLocation : StorageLocation<ITunesStorageLocation>
	{
		private readonly ITunesStorageConfig _config;
		/// <summary>
		/// These three flags, not base state, decide IsOnline, IsEnabled and OfflineReason.
		/// </summary>
		private bool _isenabled;
		private bool _isavailable;
		private string _offlinereason;

		//for default iTunes location
		//config param is actually storage reference, might be empty and needs updating from
		//storageservice prefs
		private ITunesStorageLocation(Guid locationid, ITunesStorageConfig config)
			: base(locationid, LocationType.ITunes, "ITunes Library")
		{
			_config = config;
			// For the well-known default id, the standard library path replaces whatever path the
			// config held.
			if (locationid == DefaultITunesStorageLocation.ITunesStorageUniqueId)
			{
				_config.Path = ITunesStorage.GetStandardITunesLibraryPath();
			}
		}

		protected override IStorageBackend CreateBackend(out string reasonfornotavailable)
		{
			var storage = new ITunesStorage(new Eldelin.Storage.ITunesStorageConfig
			                                	{
			                                		UniqueId = LocationId,
			                                		LibraryPath = _config.Path,
			                                		DisplayName = Modules.Core.Config.ITunesStorageDisplayName
			                                	});
			storage.AvailabilityChanged += ev_availabilitychanged;

			// Availability and reason are taken from the backend at creation; later changes arrive
			// through ev_availabilitychanged.
			_isavailable = storage.IsAvailable;
			reasonfornotavailable = storage.ReasonForNotAvailable;
			_offlinereason = reasonfornotavailable;
			return storage;
		}

		public string ITunesPath { get { return _config.Path; } }

		public override bool SupportsLocationEdit { get { return false; } }
		public override bool SupportsOptionsEdit { get { return false; } }

		public override bool SupportsEnableDisable { get { return true; } }
		public override bool IsOnline { get { return Read(self => self._isenabled && self._backend != null && self._isavailable); } }
		public override bool IsEnabled { get { return Read(self => self._isenabled); } }
		/// <summary>
		/// While disabled, the disabled reason takes precedence over any backend offline reason.
		/// </summary>
		public override string OfflineReason { get { return Read(self => !self._isenabled ? Modules.Core.Config.DisabledStorageOfflineReason : self._offlinereason); } }

		public override StorageConfig Config { get { return null; } }

		public override void Enable()
		{
			// Repeated calls do nothing; Disable has the same guard.
			if (_isenabled) return;

			WriteBarrier(false);

			_isenabled = true;
			string reasonfornotavailable;
			_backend = CreateBackend(out reasonfornotavailable);

			Log.WriteDebug("[broker/locations/itunes] isonline?: {0}", _isenabled && _backend != null && _isavailable);

			// The backend is kept even when unavailable and is signalled as detached until an
			// availability event reports it available.
			if (_isavailable) { OnAttachBackend(_backend); }
			else { OnDetachBackend(_backend); }

			OnAvailabilityChanged();
			OnChanged();

			SaveDisabledSetting(false);
		}

		public override void Disable()
		{
			if (!_isenabled) return;

			WriteBarrier(false);

			_isenabled = false;

			// The availability notification is raised after the flag is cleared but before the
			// backend is detached and disposed.
			OnAvailabilityChanged();
			OnDetachBackend(_backend);
			_backend.Dispose();
			_backend = null;

			OnChanged();

			SaveDisabledSetting(true);
		}

		protected void InitDisabled(LocationType type, string name)
		{
			_isenabled = false;
			SetName(name);
		}

		protected void InitEnabled()
		{
			_isenabled = true;
			string reasonfornotavailable;
			_backend = CreateBackend(out reasonfornotavailable);

			Log.WriteDebug("[broker/locations/itunes] isonline?: {0}", _isenabled && _backend != null && _isavailable);

			if (_isavailable) { OnAttachBackend(_backend); }
			else { OnDetachBackend(_backend); }

			OnAvailabilityChanged();
			OnChanged();
		}

		static private ITunesStorageConfig _UnpackConfig(string settings)
		{
			string path;
			if (!LocationUtils.UnpackLegacyITunesConfig(settings, out path))
			{
				throw new FormatException("[broker/locations] invalid itunes configuraiton");
			}

			return new ITunesStorageConfig { Path = path };
		}

		public Guid GetLocationId(ITunesStorageConfig config)
		{
			return LocationId;
		}
        /// <summary>
        /// Throws FormatException when the legacy packed string cannot be unpacked.
        /// </summary>
        public static Location Create(Guid locationid, string config)
		{
			return Create(_UnpackConfig(config), locationid);
		}

		public static Location Create(ITunesStorageConfig config, Guid locationid)
		{
			var val = GetDisabledRegistry(locationid).String;
			string name;
			LocationType type;
			var ret = new ITunesStorageLocation(locationid, config);
			// Blank means enabled; a value that does not unpack is an error rather than a fallback
			// to enabled.
			if (string.IsNullOrWhiteSpace(val))
			{
				ret.InitEnabled();
			}
			else if (LocationUtils.UnpackLegacyITunesDisabledConfig(val, out type, out name))
			{
				ret.InitDisabled(type, name);
			}
			else
			{
				throw new Exception("[broker/locations] failed to init itunes location");
			}
			return ret;
		}

		static private EldelinRegistry GetDisabledRegistry(Guid locationid)
		{
			return EldelinRegistry.Get("Storage", "location_itunes_" + locationid.ToString("n") + "_disabled");
		}
		protected void SaveDisabledSetting(bool value)
		{
			if (value)
			{
				// Stores type and name, so a disabled location can be recreated without building a
				// backend.
				GetDisabledRegistry(LocationId).String = LocationUtils.PackLegacyITunesDisabledConfig(Type, Name);
			}
			else
			{
				GetDisabledRegistry(LocationId).Delete();
			}
		}

		static private EldelinRegistry GetRegistry(Guid locationid)
		{
			return EldelinRegistry.Get("Storage", "location_itunes_" + locationid.ToString("n"));
		}

		public override bool SupportsRemove { get { return true; } }

		public override void DeleteConfig()
		{
			GetRegistry(LocationId).Delete();
			GetDisabledRegistry(LocationId).Delete();
		}
		public override void WriteConfig()
		{
			// Only the path is saved here; the disabled state lives under its own key, and
			// DeleteConfig removes both keys.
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
				// Duplicate events with the same state and reason are dropped before any write or
				// notification.
				if (_isavailable == isavailable && _offlinereason == reasonfornotavailable)
					return;

				WriteBarrier(false);

				_isavailable = isavailable;
				_offlinereason = reasonfornotavailable;
				OnChanged();

				if (_isavailable) { OnAttachBackend(backend); }
				else { OnDetachBackend(backend); }
			});
		}
	}
}
