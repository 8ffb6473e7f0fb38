/*
 * Maps broker identity, settings, state and service objects to exposed names. It adds members that
 * report whether the broker is local or remote, accept or decline a SQLite migration, and send
 * this machine's time zone to a remote broker. The migration calls finish asynchronously and pass
 * the result status to the caller as its string name.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Base;
using Zendazo;
using Zalsabex.Broker.Api;

namespace Zalsabex.Client {
[ExposeProperty("firmware_display_version", "FirmwareDisplayVersion")]
[ExposeProperty("roonos_display_version", "ZalsabexOSDisplayVersion")]
[ExposeProperty("vendor_software_display_version", "VendorSoftwareDisplayVersion")]
[ExposeProperty("hardware_serial_number", "HardwareSerialNumber")]
[ExposeProperty("hardware_vendor", "HardwareVendor")]
[ExposeProperty("hardware_model", "HardwareModel")]
[ExposeProperty("client_data", "ClientData")]
[ExposeProperty("is_64_bit", "Is64Bit")]
[ExposeProperty("platform", "Platform")]
[ExposeProperty("settings", "Settings")]
[ExposeProperty("broker_id", "BrokerId")]
[ExposeProperty("machine_id", "MachineId")]
[ExposeProperty("name", "Name")]
[ExposeProperty("load_status", "LoadStatus")]
[ExposeProperty("bgwork", "BackgroundWork")]
[ExposeProperty("tidal", "Tidal")]
[ExposeProperty("qobuz", "Qobuz")]
[ExposeProperty("kkbox", "KKBox")]
[ExposeProperty("zenvenex", "Zenvenex")]
[ExposeProperty("dropbox", "Dropbox")]
[ExposeProperty("songkick", "Songkick")]
[ExposeProperty("library", "Library")]
[ExposeProperty("locations", "Locations")]
[ExposeProperty("accounts", "Accounts")]
[ExposeProperty("app_type", "AppType")]
[ExposeProperty("mobile", "Mobile")]
[ExposeProperty("transport", "Transport")]
[ExposeProperty("updates", "Updates")]
[ExposeProperty("backups", "Backups")]
[ExposeProperty("radio", "Radio")]
[ExposeProperty("roonapi", "ZalsabexApi")]
[ExposeProperty("sharing", "Sharing")]
[ExposeMethod("relaunch", "Relaunch")]
[ExposeMethod("exit", "Exit")]
[ExposeMethod("gc_collect", "GCCollect")]
[Extension(typeof(Zalsabex.Broker.Api.Broker))]
public static class brooexposure_BROKERBroker {
	public static bool property_get_is_local(Zalsabex.Broker.Api.Broker broker) { return broker.IsLocal(); }
	public static bool property_get_is_remote(Zalsabex.Broker.Api.Broker broker) { return broker.IsRemote(); }
	// Forwards the callback and hands it the result status as its string name; decline does the
	// same.
	public static void method_accept_sqlite_migration(Zalsabex.Broker.Api.Broker broker, Action<string> cb) { broker.AcceptSqliteMigration(result => {cb(result.Status.ToString()); } ); }
	public static void method_decline_sqlite_migration(Zalsabex.Broker.Api.Broker broker, Action<string> cb) { broker.DeclineSqliteMigration(result => {cb(result.Status.ToString()); } ); }
	public static void method_set_remote_local_timezone(Zalsabex.Broker.Api.Broker broker) {
        // A broker without support gets nothing: no log lines and no call.
        if(!broker.RemoteLocalTimeZoneSupported) return;
		var localtime = DateTime.Now;
		// "o" is the round-trip format, which for a local DateTime ends with the UTC offset.
		var isoTime = localtime.ToString("o");
		// Local time minus UTC, in minutes: a clock two hours ahead of UTC gives about 120, and
		// one an hour behind gives about -60.
		var utcOffsetMin = (localtime - DateTime.UtcNow).TotalMinutes;
		Log.WriteInfo("sending local time zone to remote broker:");
		Log.WriteInfo($"   datetime={localtime}");
		Log.WriteInfo("   iso=" + isoTime);
		Log.WriteInfo($"   offset from utc minutes={utcOffsetMin}");
		broker.SetRemoteLocalTimeZone(isoTime, utcOffsetMin);
	}
} // static class

} // namespace
