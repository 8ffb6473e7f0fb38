/*
 * Holds a lookup from metadata album id to album, which Fill rebuilds from a list of openable
 * albums and readers query by id. Fill skips null entries and entries with no album, and later
 * duplicates of a key overwrite earlier ones. It notifies the root only on the first fill or when
 * the contents change, and the ready flag then stays true.
 */
using System.Collections.Generic;
using System.Linq;
using RC = Zalsabex.Client.RootBase;
using B = Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models;

public class DiscOpenableAlbums
{
// Public things:

	public bool property_ready
	{
		get;
		private set;
	}
	public bool method_contains(long id)
	{
		return _albums.ContainsKey(id);
	}
	public B.AlbumLite method_album(long id)
	{
		B.AlbumLite album;
		if (!_albums.TryGetValue(id, out album))
		{
			return null;
		}
		return album;
	}

// Internal things: 

	internal void Fill(IList<B.OpenableAlbum> found)
	{
		Dictionary<long,B.AlbumLite> dictionary=new Dictionary<long, B.AlbumLite>();
		if (found!=null)
		{
			foreach (var oa in found)
			{
				if (oa?.Album!=null)
				{
					dictionary[oa.MetadataAlbumId]=oa.Album;
				}
			}
		}
		// The comparison uses keys and AlbumId only, so a new album object with the same id does
		// not trigger a refresh or a notification.
		if (property_ready && dictionary.Count==_albums.Count && dictionary.All(kv=>_albums.TryGetValue(kv.Key,out var v1) && v1.AlbumId==kv.Value.AlbumId))
		{
			return;
		}
		_albums.Clear();
		foreach (var kv in dictionary)
		{
			_albums[kv.Key]=kv.Value;
		}
		property_ready=true;
		RootBase.Instance.NotifyChanged(this);
	}

// private

	private readonly Dictionary<long,B.AlbumLite> _albums = new Dictionary<long, B.AlbumLite>();

// Standard empty singleton:

	public static readonly DiscOpenableAlbums Empty = new DiscOpenableAlbums();

} // class DiscOpenableAlbums
