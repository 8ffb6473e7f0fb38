/*
 * Static factories turn library API objects (tracks, works, performers, genres, labels, tags and
 * albums) into flat search documents. They copy ids as strings along with titles and names, and
 * fold optional popularity values into a single Popularity number. When classical composers are
 * involved, catalog numbers are pulled from titles by the shared CatalogNumberParser instance,
 * with the composer names passed as context. The album document type is declared alongside the
 * factories. Its equality compares every field, and list fields are compared in order, so the
 * album factories sort their lists.
 */
using System.Collections.Generic;
using System.Linq;
using PetitSearch;
using Zalsabex.Broker.Api;
using Zalsabex.Search;

namespace Zalsabex.Broker.Music
{
	/// <summary>
	/// Builder for <see cref="LibraryTrackDocument"/> using base API types.
	/// These documents default to <see cref="Favorite"/> Any/False.
	///
	/// Note that while track documents do track the popularity of artists for display
	/// purposes, the scoring model uses perfomer searches separately to score tracks
	/// using the performer's popularity.
	/// </summary>
	public static class LibraryTrackDocumentFactory
	{
		/// <summary>
		/// Create a library track document.
		///
		/// Note that track documents are used for autocomplete searching and thus currently passed
		/// only popularity info, but not composerness (and thus no composer popularity) or location
		/// info needed for scoring.  Score only really based on album document text.
		/// </summary>
		public static LibraryTrackDocument Create(TrackLite track, IList<string> secondaryPerformers = null, IList<string> classicalComposers = null, bool isIdentified = false, bool isFavorite = false, double albumPopularity = 0.0, double[] performerPopularities = null)
		{
			// Parsing runs only when at least one composer name is given. A null or empty composer
			// list yields no catalog numbers, even if the title contains one.
			string[] catalogNumbers = (classicalComposers == null || !classicalComposers.Any()) ? [] : CatalogNumberParser.Instance.Parse(track.Title, new CatalogNumberParseContext { ComposerNames = classicalComposers }).Select(x => x.NormalizedForm).ToArray();
			// Averages the performer popularities, and an empty or null array gives 0. For
			// example, [0.4, 0.8] gives 0.6.
			var popPerf = (performerPopularities != null && performerPopularities.Length > 0) ? (performerPopularities?.Average()).GetValueOrDefault() : 0.0;
			// Every list field gets an empty array rather than null. Popularity weights performers
			// double: a null track popularity (0) plus an album popularity of 0.5 plus 2 × 0.6
			// gives 1.7.
			return new LibraryTrackDocument {
				TrackId = track.TrackId.ToString(),
				Title = track.Title,
				AlbumTitle = track.Album?.Title,
				WorkTitle = track.Performance?.Work?.Title,
				AlbumPerformedBy = track.Album != null ? [ track.Album.PerformedBy ] : [],
				SecondaryPerformers = secondaryPerformers ?? [],
				CatalogNumbers = catalogNumbers ?? [],
				ClassicalComposers = classicalComposers ?? [],
				UnidentifiedBoost = isIdentified ? 0.0 : 1.0,
				FavoriteBoost = isFavorite ? 1.0 : 0.0,
				Popularity = track.Popularity.GetValueOrDefault() + albumPopularity + (popPerf * 2),
			};
		}
	}

	public static class LibraryWorkDocumentFactory
	{
		public static LibraryWorkDocument Create(LibraryWork work)
		{
			var title = work.Title;
			// This is a lazy query that is enumerated again at each use: once by the parser
			// context and once for Composers.
			var composers = work.Composers.Select(x => x.Name);

			// Catalog numbers exist only when some composer is classical. Parsed forms are joined
			// with the work's stored ones, which are built as SystemName followed directly by
			// Number with no separator, and duplicates are dropped.
			string[] catalogNumbers = (!work.Composers.Any(x => x.IsClassicalComposer)) ? [] : CatalogNumberParser.Instance.Parse(title, new CatalogNumberParseContext { ComposerNames = [.. composers] }).Select(x => x.NormalizedForm).Concat(work.CatalogNumbers.Select(x => x.SystemName + x.Number)).Distinct().ToArray();
			// Only classical composers count. The nullable Average skips null popularities and
			// returns null when none remain, which becomes 0.
			var popPerf = work.Composers.Where(c => c.IsClassicalComposer).Average(x => x.ComposerPopularity).GetValueOrDefault();

			// Popularity is the work's own value plus the classical composer average plus a fixed
			// 0.1. For example, 0.3 + 0.5 + 0.1 = 0.9.
			return new LibraryWorkDocument {
				WorkId = work.WorkId.ToString(),
				Title = title,
				CatalogNumbers = catalogNumbers,
				Composers = [.. composers],
				LibraryWork = work,
				Popularity = work.Popularity.GetValueOrDefault() + popPerf + 0.1,
			};
		}

		/// <summary>
		/// Create a library work document from a WorkLite.
		/// </summary>
		public static LibraryWorkDocument Create(WorkLite work)
		{
			// Unlike the LibraryWork overload, this one does no title parsing, adds no composer
			// popularity and adds no 0.1. LibraryWork is set only when the argument's runtime type
			// is LibraryWork, and is null otherwise.
			return new LibraryWorkDocument {
				WorkId = work.WorkId.ToString(),
				Title = work.Title,
				CatalogNumbers = [.. work.CatalogNumbers.Select(x => x.SystemName + x.Number)],
				Composers = [.. work.Composers.Select(x => x.Name)],
				LibraryWork = work as LibraryWork,
				Popularity = work.Popularity.GetValueOrDefault(),
			};
		}
	}

	public static class LibraryPerformerDocumentFactory
	{
		public static LibraryPerformerDocument Create(PerformerLite performer, IEnumerable<string> alsoKnownAs = null)
		{
			// A null LocalizedName or list gives an empty sequence, so only the also-known-as
			// names are used.
			var primaryNameList = performer.LocalizedName?.List?.Select(ln => ln.Text) ?? [];
			// Empty and null names are removed and exact duplicates collapse. For example,
			// localized ["Bach", ""] with alsoKnownAs ["Bach", "J.S."] gives ["Bach", "J.S."].
			var names = primaryNameList.Concat(alsoKnownAs ?? []).Where(x => !string.IsNullOrEmpty(x)).Distinct().ToArray();

			// Popularities that are null become 0. LibraryPerformer is null unless the argument is
			// a LibraryPerformer at runtime.
			return new LibraryPerformerDocument {
				PerformerId = performer.PerformerId.ToString(),
				Name = performer.Name,
				AlsoKnownAs = [.. names],
				LibraryPerformer = performer as LibraryPerformer,
				PerformerPopularity = performer.PerformerPopularity.GetValueOrDefault(),
				ComposerPopularity = performer.ComposerPopularity.GetValueOrDefault(),
			};
		}

		/// <summary>
		/// A null Composerness counts as 0. An individual qualifies only through
		/// IsComposerInteresting, while other types also qualify above 0.6.
		/// </summary>
		private static bool IsComposer(LibraryPerformer performer) => (performer.Type != PerformerType.Individual && performer.Composerness.GetValueOrDefault() > 0.6) || performer.IsComposerInteresting;

		/// <summary>
		/// This threshold overlaps the composer rule: a non-individual with Composerness 0.7
		/// satisfies both.
		/// </summary>
		private static bool IsPerformer(LibraryPerformer performer) => performer.Composerness.GetValueOrDefault() < 0.8 && !performer.IsClassicalComposer;
	}

	public static class LibraryGenreDocumentFactory
	{
		public static LibraryGenreDocument Create(LibraryGenre genre)
		{
			// The genre name is used as the Id, so genres with equal names produce the same Id.
			return new LibraryGenreDocument {
				Id = genre.Name,
				Name = genre.Name,
				LibraryGenre = genre,
			};
		}

		public static LibraryGenreDocument Create(GenreLite genre)
		{
			return new LibraryGenreDocument {
				Id = genre.Name,
				Name = genre.Name,
				LibraryGenre = genre as LibraryGenre,
			};
		}
	}

	public static class LibraryLabelDocumentFactory
	{
		/// <summary>
		/// The label name serves as the Id. Label is null unless the argument is a LibraryLabel at
		/// runtime.
		/// </summary>
		public static LibraryLabelDocument Create(LabelLite label)
		{
			return new LibraryLabelDocument {
				Id = label.Name,
				Name = label.Name,
				Label = label as LibraryLabel
			};
		}
	}

	public static class LibraryTagDocumentFactory
	{
		public static LibraryTagDocument Create(TagLite tag)
		{
			return new LibraryTagDocument {
				Id = tag.TagId.ToString(),
				Name = tag.Name,
				Tag = tag as LibraryTag
			};
		}
	}

	public static class LibraryAlbumDocumentFactory
	{
		public static LibraryAlbumDocument Create(LibraryAlbum album)
		{
		      // Collects composers from all tracks with duplicates removed, and the result decides
		      // which branch below runs.
		      var composers = album.Tracks.SelectMany(x => x.Composers).Distinct().ToArray();

		      var doc = new LibraryAlbumDocument {
				AlbumId = album.AlbumId.ToString(),
				ZalsabexAlbumId = album.ZalsabexAlbumId,
				Title = album.Title,
				Version = album.Version,
				UndefinedBoost = album.IsIdentified ? 0.0 : 1.0,
				PerformedBy = album.PerformedBy,
				Popularity = album.Popularity.GetValueOrDefault(),
				FavoriteBoost = album.GetIsFavoriteAnyProfile() ? 1.0 : 0.0,
				ListeningTimeSeconds = album.GetTotalSecondsPlayed(),
				};
			// The classical branch fills composers, catalog numbers, track performers and credits.
			// The other branch leaves ClassicalComposers and Credits null.
			if (composers.Any(x => x.IsClassicalComposer))
			{
				// Names are sorted so that documents built from the same album compare equal,
				// since Equals compares lists in order.
				var names = composers.Select(x => x.Name).Distinct().Select(x => x).OrderBy(x => x).ToArray();

				doc.CatalogNumbers = CatalogNumberParser.Instance.Parse(album.Title, new CatalogNumberParseContext { ComposerNames = [.. names] })
						.Select(x => x.NormalizedForm)
						.OrderBy(x => x)
						.ToArray();

				doc.ClassicalComposers = (names.ToArray());
				var trackPerformerNames = album.Tracks.SelectMany(x => x.Performers.Select(y => y.Name)).ToList();
				// Merges album main performers, every track performer and localized performed-by
				// names into one sorted list.
				doc.MainPerformers = (album.MainPerformers.Select(x => x.Name).Union(trackPerformerNames)
										.Union(album.LocalizedPerformedBy?.List?.Select(x => x.Text) ?? [])
										.Distinct().Select(x => x).OrderBy(x => x)).ToArray();

				// Gathers engineer and producer names from both track credits and album credits,
				// then removes duplicates and sorts them.
				var creditNames = album.Tracks.SelectMany(t => t.Credits
						.Where(x => x.Type == CreditType.Engineer || x.Type == CreditType.Producer)
						.Select(c => c.Performer.Name))
						.Union(
							album.Credits.Where(x => x.Type == CreditType.Engineer || x.Type == CreditType.Producer).Select(x => x.Performer.Name)
						)
						.Distinct()
						.Select(x => x)
						.OrderBy(x => x)
						.ToList();

				doc.Credits = [.. creditNames];
			}
			else
			{
				// Track performers are left out here, and the union with localized names also
				// removes duplicates.
				doc.MainPerformers = album.MainPerformers.Select(x => x.Name).Union(album.LocalizedPerformedBy?.List?.Select(x => x.Text) ?? []).Select(x => x).OrderBy(x => x).ToArray();
				doc.CatalogNumbers = [];
			}

			return doc;
		}

		/// <summary>
		/// The caller supplies flags, listening time and lists instead of having them derived.
		/// AlbumId is null when LibraryAlbumId is null. Composers and catalog numbers are sorted,
		/// but credits keep the caller's order.
		/// </summary>
		public static LibraryAlbumDocument Create(AlbumLite album, bool isIdentified = false, bool isFavorite = false, long listeningTimeSeconds = 0L, IEnumerable<string> classicalComposers = null, IEnumerable<string> catalogNumbers = null, IEnumerable<string> credits = null)
		{
			var doc = new LibraryAlbumDocument {
				AlbumId = album.LibraryAlbumId?.ToString(),
				ZalsabexAlbumId = album.ZalsabexAlbumId,
				Title = album.Title,
				Version = album.Version,
				UndefinedBoost = isIdentified ? 0.0 : 1.0,
				PerformedBy = album.PerformedBy,
				Popularity = album.Popularity.GetValueOrDefault(),
				FavoriteBoost = isFavorite ? 1.0 : 0.0,
				ListeningTimeSeconds = listeningTimeSeconds,
				ClassicalComposers = classicalComposers?.OrderBy(x => x).ToArray() ?? [],
				CatalogNumbers = catalogNumbers?.OrderBy(x => x).ToArray() ?? [],
				Credits = credits != null ? [.. credits] : [],
			};

			// With null or empty MainPerformers the list stays empty, even if localized
			// performed-by names exist.
			if (album.MainPerformers != null && album.MainPerformers.Count > 0)
			{
				doc.MainPerformers = album.MainPerformers.Select(x => x.Name).Union(album.LocalizedPerformedBy?.List?.Select(x => x.Text) ?? []).Distinct().Select(x => x).OrderBy(x => x).ToArray();
			}
			else
			{
				doc.MainPerformers = [];
			}

			return doc;
		}
	}

	/// <summary>
	/// Used by the "repository" to query for albums for exploration.
	/// </summary>
	public class LibraryAlbumDocument
	{
		[IdField]
		public string AlbumId { get; set; }

		public long? ZalsabexAlbumId { get; set; }

		public string Title { get; set; }

		public string Version { get; set; }

		public string PerformedBy { get; set; }

		public IEnumerable<string> MainPerformers { get; set; }

		public IEnumerable<string> ClassicalComposers { get; set; }

		public IEnumerable<string> CatalogNumbers { get; set; }

		public IEnumerable<string> Credits { get; set; }

		[Feature(0.01, false, false)]
		public double Popularity { get; set; }

		[Feature(0.0, false, false)]
		public double UndefinedBoost { get; set; }

		[Feature(1.0, true, false)]
		public double ListeningTimeSeconds { get; set; }

		[Feature(0.0, false, false)]
		public double FavoriteBoost { get; set; }

		#region Equality
		public override int GetHashCode()
		{
			// XOR makes each list's hash independent of element order. A value that appears twice
			// cancels out, so ["a", "a"] hashes the same as an empty list. Equal documents still
			// hash equally.
			return
				(AlbumId != null ? AlbumId.GetHashCode() : 0) ^
				(ZalsabexAlbumId.HasValue ? ZalsabexAlbumId.GetHashCode() : 0) ^
				(Title != null ? Title.GetHashCode() : 0) ^
				(Version != null ? Version.GetHashCode() : 0) ^
				(PerformedBy != null ? PerformedBy.GetHashCode() : 0) ^
				(MainPerformers != null ? MainPerformers.Aggregate(0, (h, x) => x.GetHashCode() ^ h) : 0) ^
				(ClassicalComposers != null ? ClassicalComposers.Aggregate(0, (h, x) => x.GetHashCode() ^ h) : 0) ^
				(CatalogNumbers != null ? CatalogNumbers.Aggregate(0, (h, x) => x.GetHashCode() ^ h) : 0) ^
				(Credits != null ? Credits.Aggregate(0, (h, x) => x.GetHashCode() ^ h) : 0) ^
				Popularity.GetHashCode() ^
				UndefinedBoost.GetHashCode() ^
				ListeningTimeSeconds.GetHashCode() ^
				FavoriteBoost.GetHashCode();
		}

		public override bool Equals(object obj)
		{
			if (obj is LibraryAlbumDocument other)
			{
				return
					AlbumId == other.AlbumId &&
					ZalsabexAlbumId == other.ZalsabexAlbumId &&
					Title == other.Title &&
					Version == other.Version &&
					(PerformedBy == null && other.PerformedBy == null || (PerformedBy != null && other.PerformedBy != null && PerformedBy.SequenceEqual(other.PerformedBy))) &&
					(MainPerformers == null && other.MainPerformers == null || (MainPerformers != null && other.MainPerformers != null && MainPerformers.SequenceEqual(other.MainPerformers))) &&
					(ClassicalComposers == null && other.ClassicalComposers == null || (ClassicalComposers != null && other.ClassicalComposers != null && ClassicalComposers.SequenceEqual(other.ClassicalComposers))) &&
					(CatalogNumbers == null && other.CatalogNumbers == null || (CatalogNumbers != null && other.CatalogNumbers != null && CatalogNumbers.SequenceEqual(other.CatalogNumbers))) &&
					(Credits == null && other.Credits == null || (Credits != null && other.Credits != null && Credits.SequenceEqual(other.Credits))) &&
					Popularity == other.Popularity &&
					UndefinedBoost == other.UndefinedBoost &&
					ListeningTimeSeconds == other.ListeningTimeSeconds &&
					FavoriteBoost == other.FavoriteBoost;
			}

			// Any object that is not a LibraryAlbumDocument, including null, is unequal.
			return false;
		}
		#endregion
	}
}
