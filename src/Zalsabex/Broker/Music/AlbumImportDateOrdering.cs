/*
 * Orders library albums by import date, passing the inverse of asc for both ThenBy flags, then
 * registers the environment's album fallback comparer before compiling.
 */
using System.Linq;
using Zalsabex.Core.OrderedCache;
using Eldelin.Broker.Music;

namespace Zalsabex.Broker.Music
{
	internal class AlbumImportDateOrdering : MutationAwareOrdering<ISortableAlbum>
	{
		public AlbumImportDateOrdering(SortEnv env, bool asc) : base(env, asc,
			ComparerBuilderFactory<ISortableAlbum>.For<LibraryAlbum>()
			.ThenBy(album => album.ImportDate, !asc, !asc)
			.Fallback(env.AlbumFallbackComparer).Compile())
		{
		}
	}
}
