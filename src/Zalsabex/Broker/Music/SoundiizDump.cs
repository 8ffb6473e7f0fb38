/*
 * Writes tracks, albums or performers as semicolon-separated CSV text and passes the UTF-8 bytes
 * of that text to a callback. Each method builds the whole text in memory: a header row first,
 * then one row per item in enumeration order. For library tracks and albums, the ISRC or UPC is
 * looked up in the library database. For metadata items it is read from the object itself. If
 * neither source gives a value, the column is an empty string.
 */
namespace Zalsabex.Broker.Music
{
	using Base;
	using Zalsabex.Broker.Api;
	using Zalsabex.Broker.Metadata;
	using Zalsabex.Logging;
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using System.Text;

	public static class SoundiizDump
	{
		/// <summary>
		/// Debug logger for the per-row trace messages written by the track and album dumps.
		/// </summary>
		public static Logger Log = new Logger(null, "exportdebug", Zalsabex.BitsManagement.Bits.Gate(new string[] { "zalsabex.broker.export.debug" }), new string[] { "export", "core", "soundiiz" }, null, false);
		/// <summary>
		/// Column headers; each dump method writes its row arrays in this same column order.
		/// </summary>
		private static readonly string[] _tracks_header = { "title", "artist", "album", "isrc" };
		private static readonly string[] _albums_header = { "title", "artist", "upc" };
		private static readonly string[] _performers_header = { "name" };

		public static void DumpTracks(Library library, IEnumerable<TrackLite> tracks, Callback<byte[]> cb)
		{
			using var stringwriter = new StringWriter();

			using var csvwriter = new CSVWriter(stringwriter, ';');
			csvwriter.WriteLine(_tracks_header);

			foreach (var track in tracks)
			{
				// Null entries in the sequence are skipped, so they produce no row.
				if (track == null)
				{
					continue;
				}

				Log.WriteDebug("[export/soundiiz] write track: {0}", track);

				// The artist column starts as the album's performer text with links stripped. For
				// various-artists or soundtrack albums it becomes the track's main performers
				// joined with ", " (for example "A, B"). If the track has no main-performer
				// credits, the album value is kept.
				var pb = LibraryUtils.StripLinks(track.Album.PerformedBy);
				if (track.Album.IsVariousArtists || Zalsabex.Munge.IsPerformerNameSoundtrack(pb))
				{
					var credits = string.Join(", ", track.Credits.Where(x => x.Type == CreditType.MainPerformer).Select(x => x.Performer.Name));
					if (!string.IsNullOrWhiteSpace(credits))
					{
						pb = credits;
					}
				}

				// Library tracks take their ISRC from the library database by TrackId, and
				// metadata tracks carry it directly. Any other type, or a missing database entry,
				// leaves the column empty.
				string isrc = null;
				if (track is LibraryTrack libraryTrack)
				{
					if (library.Database.TryGetValue(track.TrackId, out TrackLiteData soundiizTrack))
					{
						isrc = soundiizTrack.Isrc;
					}
				}
				else
				{
					if (track is MetadataTrackLite metadataTrack)
					{
						isrc = metadataTrack.Isrc;
					}
				}

				csvwriter.WriteLine(new string[]
				{
					track.Title,
					pb,
					track.Album.Title,
					isrc ?? ""
				});
			}

			// The callback runs once, after every row is written and before the writers are
			// disposed at the end of the method.
			cb(Encoding.UTF8.GetBytes(stringwriter.ToString()));
		}

		public static void DumpAlbums(Library library, IEnumerable<AlbumLite> albums, Callback<byte[]> cb)
		{
			using var stringwriter = new StringWriter();

			using var csvwriter = new CSVWriter(stringwriter, ';');
			csvwriter.WriteLine(_albums_header);

			foreach (var album in albums)
			{
				Log.WriteDebug("[export/soundiiz] write album: {0}", album);
				// Same lookup rule as the track ISRC: library albums are looked up by AlbumId,
				// metadata albums supply ProductCode, and anything else writes an empty column.
				string upc = null;
				if (album is LibraryAlbum libraryAlbum)
				{
					if (library.Database.TryGetValue(libraryAlbum.AlbumId, out AlbumLiteData soundiizAlbum))
					{
						upc = soundiizAlbum.ProductCode;
					}
				}
				else
				{
					if (album is MetadataAlbumLite metadataAlbum)
					{
						upc = metadataAlbum.ProductCode;
					}
				}

				csvwriter.WriteLine(new string[]
				{
					album.Title,
					LibraryUtils.StripLinks(album.PerformedBy),
					upc ?? ""
				});
			}

			cb(Encoding.UTF8.GetBytes(stringwriter.ToString()));
		}

		public static void DumpPerformers(Library library, IEnumerable<PerformerLite> performers, Callback<byte[]> cb)
		{
			using var stringWriter = new StringWriter();

			using var csvWriter = new CSVWriter(stringWriter, ';');
			csvWriter.WriteLine(_performers_header);

			foreach (var performer in performers)
			{
				csvWriter.WriteLine(new string[]
				{
					performer.Name 
				});
			}

			cb(Encoding.UTF8.GetBytes(stringWriter.ToString()));
		}
		
	}

}
