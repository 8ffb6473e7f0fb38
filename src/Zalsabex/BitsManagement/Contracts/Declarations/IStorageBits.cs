/*
 * Declares storage settings for each service: the {service} placeholder in the group path, with
 * Values listing tidal, qobuz and kkbox, gives one copy of every member per service. Some members
 * are read by only one service, as their texts say, yet they are declared for all three.
 */
namespace Zalsabex.BitsManagement.Contracts.Declarations;

[BitGroup("zalsabex.broker.storage.{service}", Values = new[] { "tidal", "qobuz", "kkbox" })]
public interface IStorageBits : ITypedBitGroup
{
	[Bit("Max # of pending \"high priority\" HTTP requests")]
	int MaxPendingHttpRequestsHigh { get => 8; }

	[Bit("Number of \"low priority\" HTTP requests that TIDAL storage backend may have in flight at once (unlikely that we will touch this value)")]
	int MaxPendingHttpRequestsLow { get => 2; }

	// Clamp keeps the interval between 1 hour and 87600 hours, which is 3650 days or about ten
	// years; the default of 72 hours is three days.
	[Bit("Refresh interval for TIDAL Storage in hours")]
	[Unit("hours")]
	[Clamp(1, 87600)]
	int MetadataRefreshIntervalHours { get => 72; }

	[Bit("If set to true, completely disables updating Qobuz library sync.")]
	bool DisableLibrarySync { get => false; }

	[Bit("[INFERRED] Qobuz only: during a sync, skip the poll that fetches the user's own and subscribed playlists. Playlists named in the Qobuz library change stream still sync. For TIDAL nothing reads this path. For KKBOX it only writes a 'playlist sync disabled' banner to the log and changes nothing.")]
	bool DisablePlaylistSync { get => false; }

	[Bit("The smallest on-disk library, in files, to which the ratio arm of the full-resync collapse guard applies. On a full resync, a library at least this large that would shrink below its size divided by the collapse denominator is treated as truncated remote data, and the resync is aborted without changing the cached library or deleting anything. The guard is a backstop, not a truncation detector. A collapse to zero is always caught, whatever this value is. Qobuz skips the ratio arm, because its own completeness gate is the authority there.")]
	int FullResyncCollapseMin { get => 100; }

	// Example: a library of 1000 files with denominator 10 is aborted when fewer than 100 items
	// arrive; a library of 99 files is below the collapse minimum of 100, so only the drop-to-zero
	// check applies.
	[Bit("Sets how far a full resync may shrink a library before the ratio arm of the collapse guard treats it as truncated remote data and aborts it. The resync is aborted when the incoming item count is below the existing file count divided by this value, for libraries at least as large as the collapse minimum. A value of 0 or less is the ops kill-switch: it turns off the ratio arm only, and the collapse-to-zero check stays on. Qobuz skips the ratio arm, because its own completeness gate is the authority there.")]
	int FullResyncCollapseDenominator { get => 10; }
}
