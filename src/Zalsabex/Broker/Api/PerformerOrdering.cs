/*
 * Sort orders for performer lists; the explicit values skip 1.
 */
namespace Zalsabex.Broker.Api
{
	public enum PerformerOrdering
	{
		Name = 0,
		MainAlbumCount = 2,
		InterestingWorkCount = 3,
		MostPlayed = 4,
		ComposerMostPlayed = 5,
		PerformerMostPopular = 6,
		ComposerMostPopular = 7
	}
}
