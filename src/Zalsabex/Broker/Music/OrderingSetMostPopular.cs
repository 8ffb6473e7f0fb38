/*
 * Defines four comparers through one builder chain. Two rank tracks or albums by popularity,
 * counting a missing popularity as 0, and register the matching fallback comparer. The other two
 * give a seeded shuffled order by mixing each item's hash code with the environment's random seed,
 * break ties on the hash of the track or album id, and carry the IPositionStableOnMutation marker.
 */
using System.Linq;
using System.Linq.Expressions;
using Zalsabex.Core.OrderedCache;
using Eldelin.Broker.Music;

namespace Zalsabex.Broker.Music
{
	internal class TrackMostPopularOrdering : MutationAwareOrdering<ISortableTrack>
	{
		public TrackMostPopularOrdering(SortEnv env, bool asc) : base(env, asc,
			ComparerBuilderFactory<ISortableTrack>.For<LibraryTrack>(
				track => track.Popularity ?? 0d, !asc)
			.Fallback(env.TrackFallbackComparer).Compile())
		{
		}
	}

	internal class TrackHashCodeOrdering : MutationAwareOrdering<ISortableTrack>, IPositionStableOnMutation
	{
		public TrackHashCodeOrdering(SortEnv env, bool asc) : base(env, asc, Build(env, asc))
		{
		}

		static MutationAwareComparer<ISortableTrack> Build(SortEnv env, bool asc)
		{
			var seed = env.RandomSeed;
			// XOR with a fixed seed maps distinct hashes to distinct keys, so only the seed
			// changes the order: with seed 3, hashes 5 and 6 become keys 6 and 5 and swap places.
			return ComparerBuilderFactory<ISortableTrack>.For<LibraryTrack>(
				track => track.GetHashCode() ^ seed, !asc)
				.ThenBy(track => track.TrackId.GetHashCode(), !asc)
				.Compile();
		}
	}

	internal class AlbumMostPopularOrdering : MutationAwareOrdering<ISortableAlbum>
	{
		public AlbumMostPopularOrdering(SortEnv env, bool asc) : base(env, asc,
			ComparerBuilderFactory<ISortableAlbum>.For<LibraryAlbum>(
				album => album.Popularity ?? 0d, !asc)
			.Fallback(env.AlbumFallbackComparer).Compile())
		{
		}
	}

	internal class AlbumHashCodeOrdering : MutationAwareOrdering<ISortableAlbum>, IPositionStableOnMutation
	{
		public AlbumHashCodeOrdering(SortEnv env, bool asc) : base(env, asc, Build(env, asc))
		{
		}

		static MutationAwareComparer<ISortableAlbum> Build(SortEnv env, bool asc)
		{
			var seed = env.RandomSeed;
			return ComparerBuilderFactory<ISortableAlbum>.For<LibraryAlbum>(
				album => album.GetHashCode() ^ seed, !asc)
				.ThenBy(album => album.AlbumId.GetHashCode(), !asc)
				.Compile();
		}
	}
}
