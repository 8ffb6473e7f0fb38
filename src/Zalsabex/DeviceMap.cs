/*
 * Describes this device and its neighboring devices as JSON and reports both to the device map
 * service. InitInstance builds the shared instance, merging the caller's info with machine facts
 * from CreateDefaultPushInfo, and passes the cached self description to ZalsabexPush. Both change
 * methods edit state under one lock, rebuild the cached JSON and call UpdateDeviceMap.
 * UpdateDeviceMap debounces bursts of changes, so only the last one sends the current device and
 * neighborhood.
 */
using Zalsabex.ServiceProxies.DeviceMapService;
using Eldelin;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Collections.Generic;
using Zalsabex;
using Zalsabex.BitsManagement;

namespace Zalsabex {
	public class DeviceMap {
		/// <summary>
		/// FullId joins type and id with a slash, e.g. type "remote" and id "42" give "remote/42".
		/// Neighbor lists match and replace entries by this value.
		/// </summary>
		public class Device {
			public string Type { get; set; }
			public string Id { get; set; }
			public Base.JDictionary Information { get; set; }
			public string FullId => $"{Type}/{Id}";
		}

		private static readonly TimeSpan DebounceInterval = TimeSpan.FromSeconds(10);
		private Proxy _proxy = new Proxy(null);
		private List<Device> _neighborhoodinfo = new List<Device>();
		private object _lock = new object();
		private Base.JDictionary _cache_myinfo;
		private Base.JList _cache_neighbors;
		private bool _defaults_loaded = false;
		/// <summary>
		/// Incremented on every UpdateDeviceMap call. A pending timer sends only if its captured
		/// value is still the latest.
		/// </summary>
		private int _debounce_seq;

		private Device _myinfo;

		public static DeviceMap Instance;

		public static void InitInstance(string type, string id, Base.JDictionary info)
		{
			Instance = new DeviceMap(type, id, info);
			ZalsabexPush.InitInstanceInternal(type, id, Instance._cache_myinfo.ToOneLine());
		}

		private DeviceMap(string type, string id, Base.JDictionary info)
		{
			_myinfo = new Device { Type = type, Id = id, Information = info };
			Bits.SetMyInfo("pushid", _myinfo.FullId);
			// Defaults fill only keys the caller did not supply and skip null values, so the
			// caller's info wins on a clash.
			if(!_defaults_loaded) {
				foreach(var kvp in CreateDefaultPushInfo()) {
					if(kvp.Value != null && !_myinfo.Information.ContainsKey(kvp.Key)) {
						_myinfo.Information[kvp.Key] = kvp.Value;
					}
				}
				_defaults_loaded = true;
				_cache_myinfo = new Base.JDictionary { { "id", _myinfo.FullId }, { "info", _myinfo.Information ?? new Base.JDictionary() } };
			}
		}

		public string UploadId {
			get {
				return _myinfo.FullId.Replace("/", "_");
			}
		}

		public string FullId {
			get {
				return _myinfo.FullId;
			}
		}

		public void ChangeMyInfo(string key, object val)
		{
			lock(_lock)
			{
				// A null value deletes the key instead of storing null.
				if(val == null) {
					_myinfo.Information.Remove(key);
				}
				else {
					_myinfo.Information[key] = val;
				}
				_cache_myinfo = new Base.JDictionary { { "id", _myinfo.FullId }, { "info", _myinfo.Information ?? new Base.JDictionary() } };
				UpdateDeviceMap();
			}
		}

		public void ChangeNeighborhood(IList<Device> additems = null, HashSet<string> removeitems = null, string removeprefix = null, Device additem = null, string removeitem = null)
		{
			lock(_lock)
			{
				// Filters apply to the old list in a fixed order: prefix removal, set removal,
				// bulk add, single add, single removal. So removeitem wins over an additem with
				// the same id.
				IEnumerable<Device> tmpnewlist = _neighborhoodinfo;
				if(removeprefix != null) {
					tmpnewlist = tmpnewlist.Where(x => !x.FullId.StartsWith(removeprefix, StringComparison.Ordinal));
				}
				if(removeitems != null) {
					tmpnewlist = tmpnewlist.Where(x => !removeitems.Contains(x.FullId));
				}
				if(additems != null) {
					// Existing entries whose id appears in additems are dropped before those items
					// are appended, so adding replaces an entry instead of duplicating it.
					tmpnewlist = tmpnewlist.Where(x => !additems.Any(y => y.FullId == x.FullId)).Concat(additems);
				}

				if(additem != null) {
					// clear out existing device with the same id -- device id assignment happens quickly and the race can exclude it incorrectly otherwise
					tmpnewlist = tmpnewlist.Where(x => x.FullId != additem.FullId).Concat(new Device[] { additem });
				}
				if(removeitem != null) {
					tmpnewlist = tmpnewlist.Where(x => removeitem != x.FullId);
				}

				_neighborhoodinfo = tmpnewlist.ToList(); // close out the lazy evaluation

				// An empty neighborhood sets the cache to null, which UpdateDeviceMap sends as an
				// empty list.
				if(_neighborhoodinfo.Count == 0) {
					_cache_neighbors = null;
				}
				else {
					_cache_neighbors = new Base.JList(_neighborhoodinfo.Select(n => new Base.JDictionary { { "id", n.FullId }, { "info", n.Information ?? new Base.JDictionary() } }));
				}
				UpdateDeviceMap();
			}
		}

		public void UpdateDeviceMap()
		{
			// E.g. calls at 0, 3 and 5 seconds schedule three timers. Only the timer set at 5
			// seconds sends, at 15 seconds, and it reads the caches as they are at that moment.
			int debounce_seq = ++_debounce_seq;
			CallingThread.Current.AddOneShotTimer(DebounceInterval, async() => {
				if(debounce_seq != _debounce_seq) {
					return; // we yielded to push an update out, let whatever happened after us do it now
				}
				var req = new Base.JDictionary { { "device", _cache_myinfo }, { "neighborhood", _cache_neighbors ?? new Base.JList() } };
				var r = await _proxy.SendDeviceMap(req);
				if(r.IsSuccess) {
					Base.Log.WriteTrace($"[devicemap] device map updated");
				} else {
					Base.Log.WriteTrace($"[devicemap] error updating device map: {r.Status}");
				}
			});
		}

		private static Base.JDictionary CreateDefaultPushInfo()
		{
			// Profiling sections nest inside this outer one, which closes at the final End.
			// Without GPU reporting, the End before the screen section closes the CPU section.
			PT.Start("CreateDefaultPushInfo()");

			PT.Start("before interface address info");

			var ret = new Base.JDictionary { { "type", AppEnvironment.AppName } };
			// Image info fields are added only when that directory exists or that command-line
			// option is set. A vendor version file that fails to read or parse is skipped, and its
			// field is left out.
			if(Directory.Exists("/zalsabex/sys") || CommandLine.Get("roonbox") != null) {
				foreach(var kvp in AppEnvironment.GetImageInfoFields()) {
					ret["roonos_" + kvp.Key.ToLower()] = kvp.Value;
				}
				if(File.Exists("/zalsabex/app/Vendor/VERSION")) {
					try {
						var v = Eldelin.Version.Deserialize(File.ReadAllText("/zalsabex/app/Vendor/VERSION", Encoding.UTF8));
						ret["roonos_vendor_version"] = v.ToJSON();
					}
					catch { }
				}
			}

			ret["platform"] = AppEnvironment.Platform;
			ret["is_64_bit"] = Environment.Is64BitProcess;
			ret["os_version"] = AppEnvironment.OSVersion;

			if(AppEnvironment.IsDevEnvironment) {
				ret["is_dev"] = true;
			}

			if(!String.IsNullOrWhiteSpace(AppEnvironment.AppNameModifier)) {
				ret["app_modifier"] = AppEnvironment.AppNameModifier;
			}

			if(Eldelin.Debug.Version.MachineValue != 0) {
				ret["version"] = Eldelin.Debug.Version.ToJSON();
			}

			PT.End();
			PT.Start("get cpu infos");

			// Processor records with no known fields are dropped. Screen records below are kept as
			// they are.
			ret["cpus"] = new Base.JList(CpuInfo.GetCpuInfos().Select(x => x.ToJSON()).Where(x => x.Count > 0));

			if(PlatformToolsAccess.DeviceMapPlatform.ReportsGpus) {
				PT.End();
				PT.Start("get GPU infos");

				ret["gpus"] = new Base.JList(GpuInfo.GetGpuInfos().Select(x => x.ToJSON()).Where(x => x.Count > 0));
			}

			PT.End();
			PT.Start("get screeninfos");

			ret["screens"] = new Base.JList(ScreenInfo.GetScreenInfos().Select(x => x.ToJSON()));

			PT.End();
			PT.Start("total ram");

			ret["total_ram"] = MachineInfo.TotalRAMBytes;
			PlatformToolsAccess.DeviceMapPlatform.AddMachineInfo(ret);

			PT.End();
			PT.Start("IPAddresses.GetAll()");

			ret["local_ips"] = new Base.JList(Eldelin.IPAddresses.GetAll().Where(x => !System.Net.IPAddress.IsLoopback(x)).Select(x => x.ToString()));

			PT.End();

			PT.Start("machine id info");
			ret["machine_id"] = MachineId.GetMachineId().ToString();

			ret["machine_name"] = AppEnvironment.MachineName;
			ret["all_nic_ids"] = new Base.JList(MachineId.GetAllInterfaceIds());
			PlatformToolsAccess.DeviceMapPlatform.AddUser(ret);

			PT.End();

			PT.End();
			return ret;
		}

	}
}
