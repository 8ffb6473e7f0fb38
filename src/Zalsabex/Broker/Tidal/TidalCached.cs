/*
 * Defines the cached records for a user's TIDAL favourites and playlists and their binary form,
 * built on BinaryHelper. Each record type reads itself from a byte array at a shared position that
 * it advances, and writes the same fields in the same order to a stream. TidalCachedLibrary nests
 * them as counted sections and keys each set by its Sooid. Clone methods copy the lists and
 * dictionaries so a copy can be changed without touching the original.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Concurrent;
using System.IO;
using Base;
using LevelDb;

namespace Zalsabex.Broker.Tidal
{
	public class TidalCachedPlaylist
	{
		public TidalCachedPlaylist()
		{
			this.TrackIds = new List<Sooid>();
		}

		/// <summary>
		/// read_etag is true only for library format v3 and later; older data has no ETag field, so
		/// reading one there would consume bytes of the next record. ToBinary always writes the
		/// ETag, so its output must be read with read_etag true.
		/// </summary>
		public TidalCachedPlaylist(bool read_etag, byte[] r, ref int pos)
		{
			this.PlaylistId = BinaryHelper.ReadSooid(r, ref pos);
			this.TrackIds = BinaryHelper.ReadSooidList(r, ref pos);
			this.Created = BinaryHelper.ReadOptionalDateTime(r, ref pos);
			this.Modified = BinaryHelper.ReadOptionalDateTime(r, ref pos);
			this.ETag = read_etag ? BinaryHelper.ReadOptionalString(r, ref pos) : null;
		}

		public void ToBinary(System.IO.Stream s)
		{
			BinaryHelper.WriteSooid(this.PlaylistId, s);
			BinaryHelper.WriteSooidList(this.TrackIds, s);
			BinaryHelper.WriteOptionalDateTime(this.Created, s);
			BinaryHelper.WriteOptionalDateTime(this.Modified, s);
			BinaryHelper.WriteOptionalString(this.ETag, s);
		}

		public TidalCachedPlaylist Clone()
		{
			// MemberwiseClone would share the TrackIds list, so only that list is replaced with a
			// fresh copy, letting the clone's track list change independently.
			var r = (TidalCachedPlaylist)this.MemberwiseClone();
			r.TrackIds = this.TrackIds.ToList();
			return r;
		}

		public Sooid PlaylistId { get; set; }
		public IList<Sooid> TrackIds { get; set; }
		public DateTime? Created { get; set; }
		public DateTime? Modified { get; set; }
		public string ETag { get; set; }
	}

	public class TidalCachedTrack
	{
		/// <summary>
		/// Field order here must match the reading constructor below.
		/// </summary>
		public void ToBinary(System.IO.Stream s)
		{
			BinaryHelper.WriteSooid(TrackId, s);
			BinaryHelper.WriteOptionalDateTime(Created, s);
			BinaryHelper.WriteOptionalDateTime(Modified, s);
		}

		public TidalCachedTrack(byte[] r, ref int pos)
		{
			this.TrackId = BinaryHelper.ReadSooid(r, ref pos);
			this.Created = BinaryHelper.ReadOptionalDateTime(r, ref pos);
			this.Modified = BinaryHelper.ReadOptionalDateTime(r, ref pos);
		}

		public TidalCachedTrack()
		{
		}

		public TidalCachedTrack Clone()
		{
			return (TidalCachedTrack)this.MemberwiseClone();
		}

		public Sooid TrackId { get; set; }
		public DateTime? Created { get; set; }
		public DateTime? Modified { get; set; }
	}

	public class TidalCachedAlbum
	{
		public TidalCachedAlbum()
		{
			this.TrackIds = new List<Sooid>();
		}

		public TidalCachedAlbum(byte[] r, ref int pos)
		{
			this.AlbumId = BinaryHelper.ReadSooid(r, ref pos);
			this.TrackIds = BinaryHelper.ReadSooidList(r, ref pos);
			this.Created = BinaryHelper.ReadOptionalDateTime(r, ref pos);
			this.Modified = BinaryHelper.ReadOptionalDateTime(r, ref pos);
		}

		public void ToBinary(System.IO.Stream s)
		{
			BinaryHelper.WriteSooid(this.AlbumId, s);
			BinaryHelper.WriteSooidList(this.TrackIds, s);
			BinaryHelper.WriteOptionalDateTime(this.Created, s);
			BinaryHelper.WriteOptionalDateTime(this.Modified, s);
		}

		public TidalCachedAlbum Clone()
		{
			var r = (TidalCachedAlbum)this.MemberwiseClone();
			r.TrackIds = this.TrackIds.ToList();
			return r;
		}

		public Sooid AlbumId { get; set; }
		public IList<Sooid> TrackIds { get; set; }
		public DateTime? Created { get; set; }
		public DateTime? Modified { get; set; }
	}

	public class TidalCachedArtist
	{
		public TidalCachedArtist()
		{
			this.TrackIds = new List<Sooid>();
		}

		/// <summary>
		/// Artists carry no Modified date, unlike albums and playlists, so reader and writer both
		/// stop after Created.
		/// </summary>
		public TidalCachedArtist(byte[] r, ref int pos)
		{
			this.ArtistId = BinaryHelper.ReadSooid(r, ref pos);
			this.TrackIds = BinaryHelper.ReadSooidList(r, ref pos);
			this.Created = BinaryHelper.ReadOptionalDateTime(r, ref pos);
		}

		public void ToBinary(System.IO.Stream s)
		{
			BinaryHelper.WriteSooid(this.ArtistId, s);
			BinaryHelper.WriteSooidList(this.TrackIds, s);
			BinaryHelper.WriteOptionalDateTime(this.Created, s);
		}

		public TidalCachedArtist Clone()
		{
			var r = (TidalCachedArtist)this.MemberwiseClone();
			r.TrackIds = this.TrackIds.ToList();
			return r;
		}

		public Sooid ArtistId { get; set; }
		public IList<Sooid> TrackIds { get; set; }
		public DateTime? Created { get; set; }
	}

	class TidalCachedLibrary
	{
		/// <summary>
		/// this() runs first so the four dictionaries exist before records are added to them.
		/// Sections follow in a fixed order: six optional dates, then counted lists of albums,
		/// artists, tracks and playlists, each count read with ReadInteger before its records.
		/// </summary>
		public TidalCachedLibrary(int version, byte[] r, ref int pos) : this()
		{
			LastScanned = BinaryHelper.ReadOptionalDateTime(r, ref pos);
			UpdatedFavoriteTracks = BinaryHelper.ReadOptionalDateTime(r, ref pos);
			UpdatedFavoritePlaylists = BinaryHelper.ReadOptionalDateTime(r, ref pos);
			UpdatedFavoriteAlbums = BinaryHelper.ReadOptionalDateTime(r, ref pos);
			UpdatedFavoriteArtists = BinaryHelper.ReadOptionalDateTime(r, ref pos);
			UpdatedPlaylists = BinaryHelper.ReadOptionalDateTime(r, ref pos);

			int n = BinaryHelper.ReadInteger(r, ref pos);
			for( int i = 0; i < n; ++i )
			{
				var album = new TidalCachedAlbum(r, ref pos);
				// Records are keyed by id, so a repeated album id keeps the last record read; the
				// same holds for artists and tracks.
				this.FavoriteAlbums[album.AlbumId] = album;
			}

			
			n = BinaryHelper.ReadInteger(r, ref pos);
			for( int i = 0; i < n; ++i )
			{
				var artist = new TidalCachedArtist(r, ref pos);
				this.FavoriteArtists[artist.ArtistId] = artist;
			}

			n = BinaryHelper.ReadInteger(r, ref pos);
			for( int i = 0; i < n; ++i )
			{
				var track = new TidalCachedTrack(r, ref pos);
				this.FavoriteTracks[track.TrackId] = track;
			}

			bool read_etag = (version >= 3);

			n = BinaryHelper.ReadInteger(r, ref pos);
			for( int i = 0; i < n; ++i )
			{
				var playlist = new TidalCachedPlaylist( read_etag, r, ref pos );
				TidalCachedPlaylist existing;
				// A repeated playlist id keeps the earlier record only when it has a Modified date
				// and the new one has none or an older one. Example: existing modified at 10:00
				// and new at 09:00 keeps the existing; equal times, or an existing record without
				// Modified, let the new one replace it.
				if( this.Playlists.TryGetValue( playlist.PlaylistId, out existing ) )
				{
					if( existing.Modified != null )
					{
						if( playlist.Modified == null || existing.Modified.Value > playlist.Modified.Value )
						{
							playlist = existing;
						}
					}
				}
				this.Playlists[playlist.PlaylistId] = playlist;
			}

			// An optional second playlist section follows when at least four bytes remain, the
			// check assuming the count takes four bytes; data without it ends here. Its records
			// merge into the same dictionary under the same rule.
			if( pos + 4 <= r.Length )
			{
				n = BinaryHelper.ReadInteger(r, ref pos);
				for( int i = 0; i < n; ++i )
				{
					var playlist = new TidalCachedPlaylist( read_etag, r, ref pos );
					TidalCachedPlaylist existing;
					if( this.Playlists.TryGetValue( playlist.PlaylistId, out existing ) )
					{
						if( existing.Modified != null )
						{
							if( playlist.Modified == null || existing.Modified.Value > playlist.Modified.Value )
							{
								playlist = existing;
							}
						}
					}
					this.Playlists[playlist.PlaylistId] = playlist;
				}
			}
		}

		public void ToBinary(System.IO.Stream s)
		{
			BinaryHelper.WriteOptionalDateTime(this.LastScanned, s);
			BinaryHelper.WriteOptionalDateTime(this.UpdatedFavoriteTracks, s);
			BinaryHelper.WriteOptionalDateTime(this.UpdatedFavoritePlaylists, s);
			BinaryHelper.WriteOptionalDateTime(this.UpdatedFavoriteAlbums, s);
			BinaryHelper.WriteOptionalDateTime(this.UpdatedFavoriteArtists, s);
			BinaryHelper.WriteOptionalDateTime(this.UpdatedPlaylists, s);

			BinaryHelper.WriteInteger(this.FavoriteAlbums.Count, s);
			foreach( var a in this.FavoriteAlbums.Values )
			{
				a.ToBinary(s);
			}

			BinaryHelper.WriteInteger(this.FavoriteArtists.Count, s);
			foreach( var x in this.FavoriteArtists.Values )
			{
				x.ToBinary(s);
			}

			BinaryHelper.WriteInteger(this.FavoriteTracks.Count, s);
			foreach( var t in this.FavoriteTracks.Values )
			{
				t.ToBinary(s);
			}

			BinaryHelper.WriteInteger(this.Playlists.Count, s);
			foreach( var p in this.Playlists.Values )
			{
				p.ToBinary(s);
			}
			// The trailing playlist section is always written with a count of zero, so this method
			// never puts playlists there, yet the reader still finds the count it checks for.
			BinaryHelper.WriteInteger(0, s);
		}

		public TidalCachedLibrary()
		{
			this.FavoriteTracks = new Dictionary<Sooid, TidalCachedTrack>();
			this.FavoriteAlbums = new Dictionary<Sooid, TidalCachedAlbum>();
			this.FavoriteArtists = new Dictionary<Sooid, TidalCachedArtist>();
			this.Playlists = new Dictionary<Sooid, TidalCachedPlaylist>();
		}

		/// <summary>
		/// Init-only: LastScanned is set by the reading constructor or an object initializer and is
		/// not changed afterward.
		/// </summary>
		public DateTime? LastScanned { get; init; }
		public DateTime? UpdatedFavoriteTracks { get; set; }
		public DateTime? UpdatedFavoritePlaylists { get; set; }
		public DateTime? UpdatedFavoriteAlbums { get; set; }
		public DateTime? UpdatedFavoriteArtists { get; set; }
		public DateTime? UpdatedPlaylists { get; set; }

		public Dictionary<Sooid, TidalCachedTrack> FavoriteTracks { get; set; }
		public Dictionary<Sooid, TidalCachedAlbum> FavoriteAlbums { get; set; }
		public Dictionary<Sooid, TidalCachedArtist> FavoriteArtists { get; set; }
		public Dictionary<Sooid, TidalCachedPlaylist> Playlists { get; set; }

		public TidalCachedLibrary Clone()
		{
			var r = (TidalCachedLibrary)this.MemberwiseClone();
			// Each dictionary is rebuilt and every record cloned, so the copy shares no mutable
			// collection with the original.
			r.FavoriteTracks = this.FavoriteTracks.ToDictionary( x => x.Key, x => x.Value.Clone() );
			r.FavoriteAlbums = this.FavoriteAlbums.ToDictionary( x => x.Key, x => x.Value.Clone() );
			r.FavoriteArtists = this.FavoriteArtists.ToDictionary( x => x.Key, x => x.Value.Clone() );
			r.Playlists = this.Playlists.ToDictionary( x => x.Key, x => x.Value.Clone() );
			return r;
		}
	}
}
