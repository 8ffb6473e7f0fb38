/*
 * Exposes a last sync time converted to local time, or null while a sync is working or when none
 * is recorded.
 */
using Base;
using Zendazo;
using Zalsabex.Broker.Api;

namespace Zalsabex.Client {
[Extension(typeof(ServiceLibrarySyncStatus))]
public static class brooexposure_BROKERServiceLibrarySyncStatus {
	public static NullDateTime property_get_last_sync_time(Zalsabex.Broker.Api.ServiceLibrarySyncStatus o) {
		return (o.LastSyncTime == null || o.IsWorking) ? null : new NullDateTime(o.LastSyncTime.Value.ToLocalTime());
	}
} // static class

} // namespace
