/*
 * Exposes a playlist's improvement helper to script: its four improvers, badge count and loading
 * state as properties, plus a call that marks all improvements seen. has_improvements reports
 * whether any improver is present with at least one suggested change. Missing improvers count as
 * zero, so a helper with only, say, MatchUnavailable at 3 reports true, and one whose counts are
 * all 0 reports false.
 */
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models
{
	[Zendazo.Extension(typeof(PlaylistImproverHelper))]
	[Zendazo.ExposeProperty("notification_badge_count", "NotificationBadgeCount")]
	[Zendazo.ExposeProperty("match_unavailable", "MatchUnavailable")]
	[Zendazo.ExposeProperty("upgrade_quality", "UpgradeQuality")]
	[Zendazo.ExposeProperty("remove_duplicates", "RemoveDuplicates")]
	[Zendazo.ExposeProperty("match_to_library", "MatchToLibrary")]
	[Zendazo.ExposeProperty("is_loading", "IsLoading")]
    public static class brooexposure_BROKERPlaylistImproverHelper
    {
		public static void method_mark_as_seen(PlaylistImproverHelper improverHelper)
		{
			improverHelper.MarkAllImprovementsSeen();
		}

        public static bool property_get_has_improvements(PlaylistImproverHelper helper)
        {
            // No improvers at all means no improvements.
            if (
                helper.MatchUnavailable == null && 
                helper.UpgradeQuality == null &&
                helper.RemoveDuplicates == null &&
                helper.MatchToLibrary == null)
                {
                    return false;
                }

            // Any single improver with a positive count is enough; null improvers count as zero.
            if (
                (helper.MatchUnavailable?.ImproveCount ?? 0) > 0 ||
                (helper.UpgradeQuality?.ImproveCount ?? 0) > 0 ||
                (helper.RemoveDuplicates?.ImproveCount ?? 0) > 0 ||
                (helper.MatchToLibrary?.ImproveCount ?? 0) > 0
            )
            {
                return true;
            }

            return false;
        }
	}
}
