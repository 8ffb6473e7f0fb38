using Zalsabex.Core.OrderedCache;
using Eldelin.Broker.Music;

namespace Zalsabex.Broker.Music
{
	internal class AlbumDateOrdering : MutationAwareOrdering<ISortableAlbum>
	{
		/// <summary>
		/// Albums without a date go last when ascending and first when descending, as the album
		/// date of TrackAlbumDateOrdering does.
		/// </summary>
		public AlbumDateOrdering(SortEnv env, bool asc) : base(env, asc,
			ComparerBuilderFactory<ISortableAlbum>.For<LibraryAlbum>()
			.ThenBy(album => album.GetDate(env).HasValue ? SortEnv.NullDateToInt(album.GetDate(env)) : (int?)null, descending: !asc, nullLast: asc)
			.Fallback(env.AlbumFallbackComparer).Compile())
		{
		}
	}
}
