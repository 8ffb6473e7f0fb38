/*
 * Hold an ordered set of album or track versions in a SharedList and expose the same list through
 * the Zalsabex Api interfaces. The internal property gives the SharedList, while the explicit
 * interface property hands out the same object as a DataList, so both views see the same contents.
 * ToString joins each entry's text with " | ".
 */
using System.Collections.Generic;
using System.Linq;
using Zalsabex.Broker.Api;
using Zalsabex.Broker;

namespace Eldelin.Broker
{
	public class AlbumLiteVersions : Zalsabex.Broker.Api.AlbumLiteVersions
	{
		readonly SharedList<AlbumLite, MediaThread> _albums = new SharedList<AlbumLite, MediaThread>();

		internal object Owner;

		public AlbumLiteVersions()
		{
		}

		/// <summary>
		/// Fills the list from the given sequence in its enumeration order.
		/// </summary>
		public AlbumLiteVersions(IEnumerable<AlbumLite> als)
		{
			_albums.AddAll(als);
		}

		internal SharedList<AlbumLite, MediaThread> Albums
		{
			get { return _albums; }
		}
		/// <summary>
		/// Returns the very same list object as the internal property rather than a copy.
		/// </summary>
		DataList<AlbumLite> Zalsabex.Broker.Api.AlbumLiteVersions.Albums
		{
			get { return _albums; }
		}

		public override string ToString()
		{
			return string.Join(" | ", _albums.Select(x => x.ToString()));
		}
	}

	public class TrackLiteVersions : Zalsabex.Broker.Api.TrackLiteVersions
	{
		readonly SharedList<TrackLite, MediaThread> _tracks = new SharedList<TrackLite, MediaThread>();

		public TrackLiteVersions()
		{
		}

		public TrackLiteVersions(IEnumerable<TrackLite> als)
		{
			_tracks.AddAll(als);
		}

		internal SharedList<TrackLite, MediaThread> Tracks
		{
			get { return _tracks; }
		}
		DataList<TrackLite> Zalsabex.Broker.Api.TrackLiteVersions.Tracks
		{
			get { return _tracks; }
		}

		public override string ToString()
		{
			return string.Join(" | ", _tracks.Select(x => x.ToString()));
		}
	}
}
