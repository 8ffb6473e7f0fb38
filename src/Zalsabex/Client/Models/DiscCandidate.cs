using System.Linq;
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models
{
	/// <summary>
	/// One disc's identification candidate, for the replacement-album picker. A null
	/// Album is the special "back home" choice of returning to the session's own album.
	/// </summary>
	public class DiscCandidate
	{
		private readonly DiscIdentifySession _session;
		private readonly AlbumLite _album;

		/// <summary>
		/// Pass null as album for the "back home" choice; every property then reads from the
		/// session's own disc album.
		/// </summary>
		public DiscCandidate(DiscIdentifySession session, AlbumLite album)
		{
			_session = session;
			_album = album;
		}

		internal AlbumLite Album { get { return _album; } }

		public bool property_is_set
		{
			get { return _album == null; }
		}

		public string property_title
		{
			get { return _album != null ? brooexposure_BROKERAlbumLite.property_get_title(_album) : _session.Disc.Album.property_title.property_value_final; }
		}

		public string property_artist
		{
			// Own-album text has its service links taken out so it reads like the candidate
			// artists.
			get { return _album != null ? brooexposure_BROKERAlbumLite.property_get_performed_by(_album) : ServiceLinkHelper.RemoveLinks(_session.Disc.Album.property_performed_by.property_value_final); }
		}

		public int? property_year
		{
			get { return _album != null ? brooexposure_BROKERAlbumLite.property_get_release_year(_album) : _session.Disc.Album.ReleaseYear; }
		}

		public object property_imageobj
		{
			get { return _album != null ? brooexposure_BROKERAlbumLite.property_get_imageobj(_album) : _session.Disc.Album.ImageObj; }
		}

		public bool property_has_image
		{
			get { return property_imageobj != null; }
		}

		/// <summary>Soft warning: another disc in this album already claims the target.</summary>
		public bool property_is_linked_elsewhere
		{
			get
			{
				// The back-home choice links to the session's own album and never raises the
				// warning.
				if (_album == null)
					return false;
				// Ids are compared in the same form the discs use, the Zalsabex id when there is
				// one, so the check lines up with property_member_album_id.
				long id = DiscEditUnit.LinkIdOf(_album);
				// The session's own disc is skipped, so relinking a disc to its current target is
				// not flagged.
				return _session.Disc.Album.property_discs.Any(d => d != _session.Disc && d.property_member_album_id == id);
			}
		}
	}
}
