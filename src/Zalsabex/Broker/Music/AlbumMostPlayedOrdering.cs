/*
 * Orders library albums by the play count GetPlayCount reports for the sort environment, with the
 * inverse of asc as the direction flag, then registers the album fallback comparer.
 */
using System.Linq.Expressions;
using Zalsabex.Core.OrderedCache;
using Eldelin.Broker.Music;

namespace Zalsabex.Broker.Music
{
	internal class AlbumMostPlayedOrdering : MutationAwareOrdering<ISortableAlbum>
	{
		public AlbumMostPlayedOrdering(SortEnv env, bool asc) : base(env, asc,
			ComparerBuilderFactory<ISortableAlbum>.For<LibraryAlbum>(
				album => album.GetPlayCount(env), !asc)
			.Fallback(env.AlbumFallbackComparer).Compile())
		{
		}
	}
}
