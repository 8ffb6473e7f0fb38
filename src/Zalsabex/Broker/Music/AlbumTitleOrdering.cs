using Zalsabex.Core.OrderedCache;
using Eldelin.Broker.Music;

namespace Zalsabex.Broker.Music
{
	internal class AlbumTitleOrdering : MutationAwareOrdering<ISortableAlbum>
	{
		/// <summary>
		/// Sorts by the localized title key with the title comparison of the env's language.
		/// </summary>
		public AlbumTitleOrdering(SortEnv env, bool asc) : base(env, asc,
			ComparerBuilderFactory<ISortableAlbum>.For<LibraryAlbum>()
			.ThenByString(album => album.GetLocalizedSortKey(env), env.LanguageTitleStringCompare, descending: !asc, nullLast: true)
			.Fallback(env.AlbumFallbackComparer).Compile())
		{
		}
	}
}
