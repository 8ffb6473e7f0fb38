/*
 * Defines the document shapes that the PetitSearch library indexes for a music library, along with
 * two containers that gather search results per kind. Each document holds text fields to match on
 * and may hold a back-reference to its library object, which is excluded from JSON. Numeric
 * properties marked with Feature are exposed to the search library as signals. Performer, work and
 * track documents compare by value over their fields, while genre, label and tag documents keep
 * reference equality. The result containers pair each kind with a SearchResult and summarize hit
 * counts in ToString.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using System.Linq;
using PetitSearch;
using Zalsabex.ServiceProxies.MetadataService2;
using Zalsabex.Metadata;

namespace Zalsabex.Broker.Music
{
    using Label = Zalsabex.Broker.Music.LibraryLabel;
    using Tag = Zalsabex.Broker.Music.LibraryTag;
	/// <summary>
	/// Serves as the indexed form of a performer, with AlsoKnownAs holding alternate names to match
	/// against.
	/// </summary>
	public class LibraryPerformerDocument
	{
		public string PerformerId { get; set; }
		public string Name { get; set; }
		public IEnumerable<string> AlsoKnownAs { get; set; }

		/// <summary>
		/// The back-reference stays out of serialization and also out of Equals and GetHashCode, so
		/// two documents that differ only in this object compare equal.
		/// </summary>
		[JsonIgnore]
		public LibraryPerformer LibraryPerformer { get; set; }

		/// <summary>
		/// These two popularity values are the only Feature-marked properties on this type, and
		/// both are declared with importance 0.5.
		/// </summary>
		[Feature(importance: 0.5)]
		public double PerformerPopularity { get; set; }

		[Feature(importance: 0.5)]
		public double ComposerPopularity { get; set; }

		/// <summary>
		/// Each list element is XOR-folded into the hash, so element order does not matter, and
		/// duplicates cancel: ["a","a"] contributes 0. Equal sequences still hash alike, which
		/// keeps this consistent with Equals. Elements must be non-null because GetHashCode is
		/// called on each one.
		/// </summary>
		public override int GetHashCode()
		{
			return (PerformerId != null ? PerformerId.GetHashCode() : 0) ^
                (Name != null ? Name.GetHashCode() : 0) ^
                (AlsoKnownAs != null ? AlsoKnownAs.Aggregate(0, (h, x) => x.GetHashCode() ^ h) : 0) ^
                PerformerPopularity.GetHashCode() ^
                ComposerPopularity.GetHashCode();
		}

		/// <summary>
		/// Sequences match only if both are null, or if both are non-null with the same elements in
		/// the same order. A null list therefore differs from an empty one.
		/// </summary>
		public override bool Equals(object obj)
		{
			var other = obj as LibraryPerformerDocument;
            if (other != null)
            {
                return PerformerId == other.PerformerId &&
                    Name == other.Name &&
                    ((AlsoKnownAs == null && other.AlsoKnownAs == null) || (AlsoKnownAs != null && other.AlsoKnownAs != null && AlsoKnownAs.SequenceEqual(other.AlsoKnownAs))) &&
                PerformerPopularity == other.PerformerPopularity &&
                ComposerPopularity == other.ComposerPopularity;
            }
            return false;
		}
	}

	/// <summary>
	/// Serves as the indexed form of a musical work, searchable by title, catalog numbers and
	/// composer names.
	/// </summary>
	public class LibraryWorkDocument
	{
		public string WorkId { get; set; }
		public string Title { get; set; }
		public IEnumerable<string> CatalogNumbers { get; set; }
		public IEnumerable<string> Composers { get; set; }

		[JsonIgnore]
		public LibraryWork LibraryWork { get; set; }

		[Feature(importance: 0.5)]
		public double Popularity { get; set; }

		/// <summary>
		/// Uses the same order-insensitive XOR folding as the performer hash, across both string
		/// lists.
		/// </summary>
		public override int GetHashCode()
		{
			return (WorkId != null ? WorkId.GetHashCode() : 0) ^
                (Title != null ? Title.GetHashCode() : 0) ^
                (CatalogNumbers != null ? CatalogNumbers.Aggregate(0, (h, x) => x.GetHashCode() ^ h) : 0) ^
                (Composers != null ? Composers.Aggregate(0, (h, x) => x.GetHashCode() ^ h) : 0) ^
                Popularity.GetHashCode();
		}
	
		public override bool Equals(object obj)
		{
			var other = obj as LibraryWorkDocument;
            if (other != null)
            {
                return WorkId == other.WorkId &&
                    Title == other.Title &&
                    ((CatalogNumbers == null && other.CatalogNumbers == null) || (CatalogNumbers != null && other.CatalogNumbers != null && CatalogNumbers.SequenceEqual(other.CatalogNumbers))) &&
                    ((Composers == null && other.Composers == null) || (Composers != null && other.Composers != null && Composers.SequenceEqual(other.Composers))) &&
                    Popularity == other.Popularity;
            }
            return false;
		}
	}

	/// <summary>
	/// Unlike the performer and work documents, this type carries no back-reference. Its three
	/// Feature properties use the attribute's default importance.
	/// </summary>
	public class LibraryTrackDocument
	{
		public IEnumerable<string> CatalogNumbers { get; set; }
		public string TrackId { get; set; }
		public string Title { get; set; }
		public string AlbumTitle { get; set; }
		public string WorkTitle { get; set; }
		public string[] AlbumPerformedBy { get; set; }
		public IEnumerable<string> SecondaryPerformers { get; set; }
		public IEnumerable<string> ClassicalComposers { get; set; }

		[Feature] public double Popularity { get; set; }

		[Feature] public double UnidentifiedBoost { get; set; }

		[Feature] public double FavoriteBoost { get; set; }

		/// <summary>
		/// The hash covers the ID, the three titles, the three name lists and the three numeric
		/// features.
		/// </summary>
		public override int GetHashCode()
		{
			return (TrackId != null ? TrackId.GetHashCode() : 0) ^
                (Title != null ? Title.GetHashCode() : 0) ^
                (AlbumTitle != null ? AlbumTitle.GetHashCode() : 0) ^
                (WorkTitle != null ? WorkTitle.GetHashCode() : 0) ^
                (AlbumPerformedBy != null ? AlbumPerformedBy.Aggregate(0, (h, x) => x.GetHashCode() ^ h) : 0) ^
                (SecondaryPerformers != null ? SecondaryPerformers.Aggregate(0, (h, x) => x.GetHashCode() ^ h) : 0) ^
                (ClassicalComposers != null ? ClassicalComposers.Aggregate(0, (h, x) => x.GetHashCode() ^ h) : 0) ^
                Popularity.GetHashCode() ^
                UnidentifiedBoost.GetHashCode() ^
                FavoriteBoost.GetHashCode();
		}
	
		/// <summary>
		/// Equality compares the ID, the titles, the three name lists in order and the three
		/// numeric features, using the same null-or-SequenceEqual rule as the other documents.
		/// </summary>
		public override bool Equals(object obj)
		{
			var other = obj as LibraryTrackDocument;
            if (other != null)
            {
                return TrackId == other.TrackId &&
                    Title == other.Title &&
                    AlbumTitle == other.AlbumTitle &&
                    WorkTitle == other.WorkTitle &&
                    ((AlbumPerformedBy == null && other.AlbumPerformedBy == null) || (AlbumPerformedBy != null && other.AlbumPerformedBy != null && AlbumPerformedBy.SequenceEqual(other.AlbumPerformedBy))) &&
                    ((SecondaryPerformers == null && other.SecondaryPerformers == null) || (SecondaryPerformers != null && other.SecondaryPerformers != null && SecondaryPerformers.SequenceEqual(other.SecondaryPerformers))) &&
                    ((ClassicalComposers == null && other.ClassicalComposers == null) || (ClassicalComposers != null && other.ClassicalComposers != null && ClassicalComposers.SequenceEqual(other.ClassicalComposers))) &&
                    Popularity == other.Popularity &&
                    UnidentifiedBoost == other.UnidentifiedBoost &&
                    FavoriteBoost == other.FavoriteBoost;
            }
            return false;
		}
	}

	/// <summary>
	/// Genre, label and tag documents do not override Equals or GetHashCode, so two instances with
	/// the same Id are still distinct.
	/// </summary>
	public class LibraryGenreDocument
	{
		public string Id { get; set; }
		public string Name { get; set; }

		[JsonIgnore]
		public LibraryGenre LibraryGenre { get; set; }
	}

	public class LibraryLabelDocument
	{
		public string Id { get; set; }
		public string Name { get; set; }

		[JsonIgnore]
		public Label Label { get; set; }
	}

	public class LibraryTagDocument
	{
		public string Id { get; set; }
		public string Name { get; set; }

		[JsonIgnore]
		public Tag Tag { get; set; }
	}


	/// <summary>
	/// A result object for voice searches
	/// </summary>
	public class LibraryVoiceSearchResults
	{
		public SearchResult<LibraryAlbumDocument> Albums { get; set; }
		public SearchResult<LibraryTrackDocument> Tracks { get; set; }
		public SearchResult<LibraryPerformerDocument> Artists { get; set; }
		public SearchResult<LibraryGenreDocument> Genres { get; set; }

		/// <summary>
		/// A null result prints as an empty count. With only Tracks set to 3 hits, the output
		/// begins "Album Count , Track Count 3".
		/// </summary>
		public override string ToString()
		{
			return
				$"Album Count {Albums?.Hits.Count}, " +
				$"Track Count {Tracks?.Hits.Count}, " +
				$"Artist Count {Artists?.Hits.Count}, " +
				$"Genre Count {Genres?.Hits.Count}";
		}
	}

	/// <summary>
	/// Extends the voice result set with works, composers and labels. Performers and composers
	/// share LibraryPerformerDocument and are kept apart only by which property holds them.
	/// </summary>
	public class LibrarySearchResults
	{
		public SearchResult<LibraryAlbumDocument> Albums { get; set; }
		public SearchResult<LibraryTrackDocument> Tracks { get; set; }
		public SearchResult<LibraryWorkDocument> Works { get; set; }
		public SearchResult<LibraryPerformerDocument> Performers { get; set; }
		public SearchResult<LibraryPerformerDocument> Composers { get; set; }
		public SearchResult<LibraryGenreDocument> Genres { get; set; }
		public SearchResult<LibraryLabelDocument> Labels { get; set; }

		/// <summary>
		/// As in the voice results, any property left null prints an empty count instead of
		/// throwing.
		/// </summary>
		public override string ToString()
		{
			return
				$"Album Count {Albums?.Hits.Count}, " +
				$"Track Count {Tracks?.Hits.Count}, " +
				$"Work Count {Works?.Hits.Count}, " +
				$"Performer Count {Performers?.Hits.Count}, " +
				$"Composer Count {Composers?.Hits.Count}, " +
				$"Genre Count {Genres?.Hits.Count}, Label Count {Labels?.Hits.Count}" ;
		}
	}
}
