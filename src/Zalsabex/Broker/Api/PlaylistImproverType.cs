/*
 * The four improver kinds, one for each improver property on the helper.
 */
namespace Zalsabex.Broker.Api
{
	public enum PlaylistImproverType
	{
		MatchUnavailable,
		UpgradeQuality,
		RemoveDuplicates,
		MatchToLibrary
	}
}
