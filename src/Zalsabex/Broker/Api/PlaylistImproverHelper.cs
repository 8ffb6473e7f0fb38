/*
 * Bundles the four playlist improvers with a badge count, a loading flag and a sequence number,
 * and raises Changed on updates. Refresh takes a reason string.
 */
using System;
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
	[ByRef]
	public interface PlaylistImproverHelper
	{
		int NotificationBadgeCount  { get; }
		PlaylistImprover MatchUnavailable { get; }
		PlaylistImprover UpgradeQuality { get; }
		PlaylistImprover RemoveDuplicates { get; }
		PlaylistImprover MatchToLibrary { get; }
		bool IsLoading				{ get; }
		int SequenceNumber          { get; }

		void MarkAllImprovementsSeen();
		void Refresh(string reason);

		event Action<PlaylistImproverHelper> Changed;
	}
}
