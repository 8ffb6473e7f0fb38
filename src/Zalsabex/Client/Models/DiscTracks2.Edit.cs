using System.Linq;
using System.Runtime;
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models
{
	public class DiscEditUnit
	{
		private readonly AlbumEdit _album;
		private readonly int _medianumber;
		private readonly int _trackcount;
		private readonly int _lengthseconds;
		private StringEditUnit _e_title;
		private DateEditUnit _e_release_date;
		private ImageEditUnit _e_artwork;
		private long? _member_albumid;
		private DiscLinkSource? _link_source;
		private bool _link_had_edit;

		// Stored data of the identified member album.
		private string _stored_title;
		private string _stored_artist;
		private int? _stored_year;
		private Image _image;

		// Identification.
		private LinkEdit _linkedit;
		private AlbumLite _link_album;
		private DiscIdentifySession _identify;
		private LinkEdit _cp_linkedit;
		private AlbumLite _cp_link_album;

		internal AlbumEdit Album
		{
			get { return _album; }
		}

		// Read-through of the owning album's loaded id.
		internal long AlbumId
		{
			get { return _album.LoadedAlbumId; }
		}

		/// <summary>
		/// The counts, length and image are copied once at build time and never change; only title,
		/// date, artwork and identification can be edited.
		/// </summary>
		public DiscEditUnit(DiscEditInfo e, AlbumEdit album)
		{
			_album = album;
			_medianumber = e.MediaNumber;
			_trackcount = e.TrackCount;
			_lengthseconds = e.LengthSeconds;
			_image = e.Image;
			_e_title = new StringEditUnit(e.Title);
			_e_release_date = new DateEditUnit(e.ReleaseDate);
			_e_artwork = new ImageEditUnit(true, e.Artwork);
			// Any change to a tag unit notifies both this disc and its album, so album-level views
			// that sum up the discs stay current.
			_e_title.Changed = _Notify;
			_e_release_date.Changed = _Notify;
			_e_artwork.Changed = _Notify;
			_member_albumid = e.MemberAlbumId;
			_link_source = e.LinkSource;
			_link_had_edit = e.HasLinkEdit;
			_stored_title = e.MemberAlbumTitle;
			_stored_artist = ServiceLinkHelper.RemoveLinks(e.MemberAlbumArtist);
			_stored_year = e.MemberAlbumYear;
		}

		private void _Notify()
		{
			RootBase.Instance.NotifyChanged(this);
			RootBase.Instance.NotifyChanged(_album);
		}

		#region property_media_number
		public int property_media_number
		{
			get
			{
				return _medianumber;
			}
		}
		#endregion

		#region property_track_count
		public int property_track_count
		{
			get
			{
				return _trackcount;
			}
		}
		#endregion

		#region property_length_seconds
		public int property_length_seconds
		{
			get
			{
				return _lengthseconds;
			}
		}
		#endregion

		#region property_disc_count
		public int property_disc_count
		{
			get
			{
				return _album.property_disc_count;
			}
		}
		#endregion

		#region property_album_title
		public string property_album_title
		{
			get
			{
				return _album.property_title.property_value_final;
			}
		}
		#endregion

		#region property_title
		public StringEditUnit property_title
		{
			get { return _e_title; }
		}
		#endregion

		#region property_release_date
		public DateEditUnit property_release_date
		{
			get { return _e_release_date; }
		}
		#endregion

		#region property_artwork
		public ImageEditUnit property_artwork
		{
			get { return _e_artwork; }
		}
		#endregion

		public bool property_changed
		{
			get
			{
				// A pending identification change counts as a change even when no tag unit
				// changed.
				return _e_title.property_changed || _e_release_date.property_changed || _e_artwork.property_changed || _linkedit != LinkEdit.None;
			}
		}

		public bool property_is_valid
		{
			get
			{
				return _e_title.property_is_valid && _e_release_date.property_is_valid && _e_artwork.property_is_valid;
			}
		}

		/// <summary>A new local artwork import, not yet uploaded; null otherwise.</summary>
		internal FakeBrokerImage PendingArtwork
		{
			// Only a chosen edit that is a local FakeBrokerImage counts; an edit already on the
			// server gives null here.
			get { return _e_artwork.property_changed && _e_artwork.property_preference == EditUnitChoice.Edit ? (object)_e_artwork.property_value_edit as FakeBrokerImage : null; }
		}

		// Whether the stored identification was made by a user edit.
		private bool _stored_is_mine
		{
			// A stored link counts as the user's when the server reported a link edit or the link
			// came from a user edit session.
			get { return _link_had_edit || _link_source == DiscLinkSource.UserIdentified; }
		}

		internal static long LinkIdOf(AlbumLite album)
		{
			// The Zalsabex album id wins over the plain album id when both exist.
			return album.ZalsabexAlbumId ?? album.AlbumId;
		}

		#region property_member_album_id
		/// <summary>The member albumid this disc links to after save: the identified
		/// target, none, or the stored identification.</summary>
		public long? property_member_album_id
		{
			get
			{
				// Deny and Revert both give null here, though ToEdit sends them to the server as
				// different link edits.
				switch (_linkedit)
				{
				case LinkEdit.Identify: return LinkIdOf(_link_album);
				case LinkEdit.Deny:
				case LinkEdit.Revert: return null;
				default: return _member_albumid;
				}
			}
		}
		#endregion property_member_album_id

		public bool property_is_identified
		{
			get { return property_member_album_id.HasValue; }
		}

		public bool property_link_changed
		{
			get { return _linkedit != LinkEdit.None; }
		}

		public bool property_link_is_mine
		{
			get
			{
				switch (_linkedit)
				{
				case LinkEdit.Identify:
				case LinkEdit.Deny: return true;
				case LinkEdit.Revert: return false;
				// With no pending change, ownership comes from the stored link, not from this
				// session.
				default: return _stored_is_mine;
				}
			}
		}

		// The effective data of the disc's linked member album — the candidate when one
		// is pending, the stored identification otherwise. Null when there is neither.
		public string property_linked_title
		{
			get
			{
				if (_linkedit == LinkEdit.Identify) return brooexposure_BROKERAlbumLite.property_get_title(_link_album);
				// Stored data is shown only while no change is pending; a Deny or Revert hides it
				// even though it is still stored.
				if (_linkedit == LinkEdit.None && _member_albumid != null) return _stored_title;
				return null;
			}
		}

		public string property_linked_artist
		{
			get
			{
				if (_linkedit == LinkEdit.Identify) return brooexposure_BROKERAlbumLite.property_get_performed_by(_link_album);
				if (_linkedit == LinkEdit.None && _member_albumid != null) return _stored_artist;
				return null;
			}
		}

		public int? property_linked_year
		{
			get
			{
				if (_linkedit == LinkEdit.Identify) return brooexposure_BROKERAlbumLite.property_get_release_year(_link_album);
				if (_linkedit == LinkEdit.None && _member_albumid != null) return _stored_year;
				return null;
			}
		}

		public object property_linked_imageobj
		{
			get
			{
				if (_linkedit == LinkEdit.Identify) return brooexposure_BROKERAlbumLite.property_get_imageobj(_link_album);
				// For the stored link the image comes from the artwork's meta value, not from a
				// stored copy.
				if (_linkedit == LinkEdit.None && _member_albumid != null) return _e_artwork.property_value_meta;
				return null;
			}
		}

		public bool property_has_linked_image
		{
			get { return property_linked_imageobj != null; }
		}

		public object property_imageobj
		{
			get
			{
				// A changed artwork comes first, then a pending candidate's art, then the disc's
				// own image.
				if (_e_artwork.property_changed)
					return _e_artwork.property_value_final;
				// A pending replacement shows its own art even before it becomes the link.
				if (_linkedit == LinkEdit.Identify)
					return brooexposure_BROKERAlbumLite.property_get_imageobj(_link_album);
				return _image;
			}
		}

		public bool property_has_image
		{
			get { return property_imageobj != null; }
		}

		/// <summary>What this disc displays: its own title edit, the data of its linked
		/// member album, or its stored metadata.</summary>
		public string property_display_title
		{
			get
			{
				// A typed title that is blank shows nothing; it does not fall back to the linked
				// title.
				if (_e_title.property_preference == EditUnitChoice.Edit)
					return string.IsNullOrWhiteSpace(_e_title.property_value_edit) ? null : _e_title.property_value_edit;
				// A linked title overrides the stored tag only when the link is the user's own.
				if (property_link_is_mine && property_linked_title != null)
					return property_linked_title;
				return _e_title.property_has_final ? _e_title.property_value_final : null;
			}
		}

		public int? property_display_year
		{
			get
			{
				if (_e_release_date.property_preference == EditUnitChoice.Edit)
					return _e_release_date.property_value_edit?.Year > 0 ? _e_release_date.property_value_edit.Year : (int?)null;
				if (property_link_is_mine && property_linked_year != null)
					return property_linked_year;
				var year = _e_release_date.property_has_final ? _e_release_date.property_value_final : null;
				return year != null && year.Year > 0 ? year.Year : (int?)null;
			}
		}

		/// <summary>Filter key: disc number and the titles from every source.</summary>
		internal string FilterKey
		{
			get
			{
				// Every source is joined in lower case, so a filter finds a disc by any of its
				// titles; null parts become empty text.
				return $"{_medianumber} {property_display_title} {property_linked_title} {_e_title.property_value_file}".ToLowerInvariant();
			}
		}

		#region Identification

		// Editing is split in two:
		//   * identification — which member album this disc is;
		//   * tags — the title, release date and artwork of the disc itself.

		private enum LinkEdit
		{
			None, // no change pending; the stored identification (if any) stands
			Identify, // re-identification pending — _link_album
			Deny, // unlink pending
			Revert // stored user identification reverted
		}

		public DiscIdentifySession property_identify_session
		{
			// Created on first use and kept, so one disc always has one session.
			get { return _identify ?? (_identify = new DiscIdentifySession(this)); }
		}

		/// <summary>Identify this disc as another catalog album; <see cref="property_member_album_id"/>
		/// then resolves to the picked album.</summary>
		public void method_identify_as(AlbumLite album)
		{
			// Null is ignored rather than read as an unlink; use method_clear_identification for
			// that.
			if (album == null)
				return;
			_linkedit = LinkEdit.Identify;
			_link_album = album;
			// A typed title or year would hide the picked album's data in the display, so it is
			// dropped back to the default source.
			_DropTypedTitleAndYear();
			_Notify();
		}

		/// <summary>Clear this disc's identification outright: it gets denied on save.</summary>
		public void method_clear_identification()
		{
			_linkedit = LinkEdit.Deny;
			_link_album = null;
			_Notify();
		}

		// Picking an identification drops a typed title or year back to its default source.
		private void _DropTypedTitleAndYear()
		{
			if (_e_title.property_preference == EditUnitChoice.Edit)
				_e_title.property_preference = _DefaultTitleChoice;
			if (_e_release_date.property_preference == EditUnitChoice.Edit)
				_e_release_date.property_preference = _DefaultYearChoice;
		}

		// The default preference: the meta value when there is one, the file value otherwise.
		private EditUnitChoice _DefaultTitleChoice => _e_title.property_has_meta ? EditUnitChoice.Meta : EditUnitChoice.File;
		private EditUnitChoice _DefaultYearChoice => _e_release_date.property_has_meta ? EditUnitChoice.Meta : EditUnitChoice.File;

		#endregion Identification

		public void method_revert_title()
		{
			_e_title.property_preference = _DefaultTitleChoice;
			// Reverting the title reverts the identification too: a stored user
			// identification is reverted on save, a pending change is dropped.
			if (_linkedit != LinkEdit.None || _stored_is_mine) // an id change to revert
			{
				// A stored user link must be reverted on the server; otherwise dropping the
				// pending change is enough.
				_linkedit = _stored_is_mine ? LinkEdit.Revert : LinkEdit.None;
				_link_album = null;
			}
			_Notify();
		}

		public void method_revert_artwork()
		{
			_e_artwork.property_preference = EditUnitChoice.Base;
			_Notify();
		}

		public void method_revert_year()
		{
			_e_release_date.property_preference = _DefaultYearChoice;
			_Notify();
		}

		public void method_revert()
		{
			_e_title.method_revert();
			_e_release_date.method_revert();
			_e_artwork.method_revert();
			// A full revert drops pending link changes but never sends a Revert for a stored user
			// link, unlike method_revert_title.
			_linkedit = LinkEdit.None;
			_link_album = null;
			_Notify();
		}

		/// <summary>
		/// Each method_begin overwrites the one checkpoint; method_cancel goes back to the last
		/// method_begin.
		/// </summary>
		public void method_begin()
		{
			_e_title.Checkpoint();
			_e_release_date.Checkpoint();
			_e_artwork.Checkpoint();
			_cp_linkedit = _linkedit;
			_cp_link_album = _link_album;
		}

		public void method_cancel()
		{
			_e_title.RestoreCheckpoint();
			_e_release_date.RestoreCheckpoint();
			_e_artwork.RestoreCheckpoint();
			_linkedit = _cp_linkedit;
			_link_album = _cp_link_album;
			_Notify();
		}

		/// <summary>Serialize the staged state into a <see cref="DiscEdit"/> for inclusion
		/// in a <see cref="LibraryEdit"/>.</summary>
		public DiscEdit ToEdit()
		{
			// The media number is how the server matches this edit to a disc.
			var de = new DiscEdit() { MediaNumber = _medianumber };

			_e_title.Save(de.Title);
			_e_release_date.Save(de.ReleaseDate);
			_e_artwork.Save(de.Image);

			// The identification, when changed.
			switch (_linkedit)
			{
			case LinkEdit.Identify:
				de.LinkEdit = DiscLinkEdit.Identify;
				de.MemberAlbumId = LinkIdOf(_link_album);
				break;
			case LinkEdit.Deny:
				de.LinkEdit = DiscLinkEdit.Deny;
				break;
			case LinkEdit.Revert:
				de.LinkEdit = DiscLinkEdit.Revert;
				break;
			}

			return de;
		}
	}
}
