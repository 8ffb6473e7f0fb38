/*
 * Declares the two tolerances a full resync of this service's favorites is checked against, one
 * for albums and one for tracks, each defaulting to 16.
 */
namespace Zalsabex.BitsManagement.Contracts.Declarations;

[BitGroup("zalsabex.broker.storage.qobuz")]
public interface IQobuzStorageBits : ITypedBitGroup
{
	/// <summary>
	/// Example: if the service reports 500 favorite albums, a rebuild with 484 is committed, a
	/// shortfall of 16, and one with 483 is discarded, a shortfall of 17; a lower value means more
	/// discards and full retries.
	/// </summary>
	[Bit("How many favorite albums a Qobuz full resync may fall short of Qobuz's own favorites total before the rebuild is treated as truncated. A truncated rebuild is discarded instead of committed, so a truncated stream cannot delete favorites by absence. The slack absorbs a shortfall that is not truncation: lag between the two Qobuz endpoints and hosts, and favorites the user added or removed during the rebuild. Every full resync logs the real shortfall, so measure the healthy-sync delta before you tighten this. A discarded rebuild is retried with a backoff, so a value that is too low keeps re-streaming the whole library.")]
	int FullResyncAlbumShortfallSlack { get => 16; }

	[Bit("The same allowance as the album slack, for favorite tracks: how far the number of favorite tracks seen in the resync stream may fall below Qobuz's own total before the full resync is discarded instead of committed. Tracks are counted from the stream, not from the resolved library, so favorites whose media cannot be resolved do not look like truncation. Albums and tracks are checked independently, so a library with no favorite albums is still protected.")]
	int FullResyncTrackShortfallSlack { get => 16; }
}
