/*
 * Defines [ByVal] parameter bags for building share images of a track, an album or an artist, plus
 * the small value types they embed: quote, credit, related artist and content block. None of these
 * types has logic, a constructor or an initializer, so every IList property starts null until a
 * caller assigns it, and every consumer has to allow for that.
 */
using System.Collections.Generic;
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
	[ByVal]
	public sealed class SharingQuote
	{
		public string Quote { get; set; }
		public string Author { get; set; }
	}

	[ByVal]
	public sealed class SharingRelatedArtist
	{
		public PerformerBase Performer { get; set; }
		public string Relationship { get; set; }
	}

	[ByVal]
	public sealed class SharingArtistContent
	{
		public string Header { get; set; }
		public string Content { get; set; }
	}

	[ByVal]
	public sealed class SharingCredit
	{
		public PerformerBase Performer { get; set; }
		public string Role { get; set; }
	}

	/// <summary>
	/// Has no members, so an instance carries no data beyond its type.
	/// </summary>
	[ByVal]
	public sealed class ImageShareParameters
	{
	}

	[ByVal]
	public sealed class GenerateTrackImageParameters
	{
		/// <summary>
		/// Track holds the entity, while the strings below hold display text on their own; nothing
		/// here keeps the two consistent.
		/// </summary>
		public TrackBase Track { get; set; }
		public string ArtistName { get; set; }
		public string AlbumTitle { get; set; }
		public string TrackTitle { get; set; }
		public string Date { get; set; }
		public string Location { get; set; }
		public SharingQuote Quote { get; set; }
		public IList<SharingCredit> Credits { get; set; }
		public IList<string> Lyrics { get; set; }
		public IList<string> LanguagePreferences { get; set; }
	}

	[ByVal]
	public sealed class GenerateAlbumImageParameters
	{
		public AlbumBase Album { get; set; }
		public string ArtistName { get; set; }
		public string AlbumTitle { get; set; }
		public int? Rating { get; set; }	// Star rating of album.
		public string Date { get; set; }
		public SharingQuote Quote { get; set; }
		public IList<SharingCredit> Credits { get; set; }
		public IList<string> Genres { get; set; }
		public bool AddReview { get; set; }
		public string ReviewText { get; set; }
		public string Location { get; set; }
		public IList<string> LanguagePreferences { get; set; }
	}

	[ByVal]
	public sealed class GenerateArtistImageParameters
	{
		/// <summary>
		/// Artist and ArtistName are set independently, just like the entity and text pairs in the
		/// other parameter classes.
		/// </summary>
		public PerformerBase Artist { get; set; }
		public string ArtistName { get; set; }
		public SharingQuote Quote { get; set; }
		public IList<AlbumBase> Albums { get; set; }
		public IList<SharingRelatedArtist> Similar { get; set; }
		public IList<string> Genres { get; set; }
		public IList<SharingArtistContent> Contents { get; set; }
		public IList<string> LanguagePreferences { get; set; }
	}	
}
