/*
 * Kinds of link between two performers, grouped as similarity, group membership, influence and
 * collaboration, performed works, and family, with explicit values 0 through 21.
 */
namespace Zalsabex.Broker.Api
{
	public enum PerformerRelationshipType
	{
		ArtistSimilarTo = 0,
		ComposerSimiliarTo = 1,
		SoundsSimilar = 2,

		//Groups
		MemberOf = 3,
		Founder = 4,

		//Performers
		Influenced = 5,
		Followed = 6,
		CollaboratorWith = 7,
		IsAssociatedWith = 8,
		Conducted = 9,
		StudiedWith = 10,

		//Performed works
		ArtistPerformedWorksBy = 11,
		ArtistHasPerformedSongsBy = 12,
		ArtistWorksPerformedBy = 13,
		AlsoPerformedAs = 14,

		//Family
		RelativeOf = 15,
		SiblingOf = 16,
		ChildOf = 17,
		ParentOf = 18,
		GrandchildOf = 19,
		GrandparentOf = 20,
		MarriedTo = 21
	}
}
