using Zalsabex.Core.OrderedCache;
using Eldelin.Broker.Music;

namespace Zalsabex.Broker.Music
{
	internal class AlbumMainPerformerOrdering : MutationAwareOrdering<ISortableAlbum>
	{
		/// <summary>
		/// Sorts by the performed-by key, then by year, the album keys that
		/// TrackAlbumMainPerformerOrdering sorts tracks by.
		/// </summary>
		public AlbumMainPerformerOrdering(SortEnv env, bool asc) : base(env, asc,
			ComparerBuilderFactory<ISortableAlbum>.For<LibraryAlbum>()
			.ThenByString(album => album.GetPerformedBySortKey(env), env.LanguageStringCompare, descending: !asc, nullLast: true)
			.ThenBy(album => album.GetDate(env).HasValue ? album.GetDate(env).Year : (int?)null, descending: !asc, nullLast: asc)
			.Fallback(env.AlbumFallbackComparer).Compile())
		{
		}
	}
}
