/*
 * Lets callers change which library items are explicitly tied to a broker tag, one kind of item
 * per call. Every add_ and remove_ method builds a fresh EditTagParameters whose EditExplicitTag
 * carries exactly one Add or Remove list. Each then hands that object and the tag to the library's
 * EditTag through the shared RootBase.Instance.Broker. The callback passed to EditTag ignores its
 * result, so none of these methods tell the caller whether the edit succeeded. The bookmark method
 * only turns the tag's identifier into text.
 */
namespace Eldelin.Client.Models;

using Zendazo;
using Zalsabex.Broker.Api;
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// The attributes tie these static methods to TagBase and pair the names tag_id and broker with its
/// TagId and Broker properties.
/// </summary>
[Zendazo.Extension(typeof(Zalsabex.Broker.Api.TagBase))]
[Zendazo.ExposeProperty("tag_id",            "TagId")]
[Zendazo.ExposeProperty("broker",            "Broker")]
public static class brooexposure_BROKERTagBase
{
	/// <summary>
	/// Entries whose TagId equals the target's are dropped before the cast to TagBase, so a tag is
	/// never added to itself. For example, adding tags with ids 3, 7 and 9 to tag 7 sends only 3
	/// and 9. A list holding only the tag itself still sends an edit, with an empty AddTags.
	/// </summary>
	public static void method_add_tags(Zalsabex.Broker.Api.TagBase tag,IList<Zalsabex.Broker.Api.TagLite> l)
	{
		RootBase.Instance.Broker.Library.EditTag(tag,
			new EditTagParameters
			{
				EditExplicitTag = new EditExplicitTagParameters { AddTags = l.Where(x=>((Zalsabex.Broker.Api.TagBase)x).TagId != tag.TagId).Select(x => (Zalsabex.Broker.Api.TagBase)x).ToList() }
			},
			(res => {}));
	}

	/// <summary>
	/// ToList copies the entries at call time, so later changes to l do not alter the request. A
	/// null l makes ToList throw ArgumentNullException before EditTag is reached. The other add and
	/// remove methods below follow the same pattern.
	/// </summary>
	public static void method_add_tracks(Zalsabex.Broker.Api.TagBase tag,IList<Zalsabex.Broker.Api.TrackBase> l)
	{
		RootBase.Instance.Broker.Library.EditTag(tag,
			new EditTagParameters
			{
				EditExplicitTag = new EditExplicitTagParameters { AddTracks = l.ToList() }
			},
			(res => {}));
	}

	public static void method_add_albums(Zalsabex.Broker.Api.TagBase tag,IList<Zalsabex.Broker.Api.AlbumBase> l)
	{
		RootBase.Instance.Broker.Library.EditTag(tag,
			new EditTagParameters
			{
				EditExplicitTag = new EditExplicitTagParameters { AddAlbums = l.ToList() }
			},
			(res => {}));
	}

	public static void method_add_performers(Zalsabex.Broker.Api.TagBase tag,IList<Zalsabex.Broker.Api.PerformerBase> l)
	{
		RootBase.Instance.Broker.Library.EditTag(tag,
			new EditTagParameters
			{
				EditExplicitTag = new EditExplicitTagParameters { AddPerformers = l.ToList() }
			},
			(res => {}));
	}

	/// <summary>
	/// Composers are passed as PerformerBase just like performers; only the AddComposers field,
	/// rather than AddPerformers, tells them apart.
	/// </summary>
	public static void method_add_composers(Zalsabex.Broker.Api.TagBase tag,IList<Zalsabex.Broker.Api.PerformerBase> l)
	{
		RootBase.Instance.Broker.Library.EditTag(tag,
			new EditTagParameters
			{
				EditExplicitTag = new EditExplicitTagParameters { AddComposers = l.ToList() }
			},
			(res => {}));
	}

	public static void method_add_works(Zalsabex.Broker.Api.TagBase tag,IList<Zalsabex.Broker.Api.WorkBase> l)
	{
		RootBase.Instance.Broker.Library.EditTag(tag,
			new EditTagParameters
			{
				EditExplicitTag = new EditExplicitTagParameters { AddWorks = l.ToList() }
			},
			(res => {}));
	}

	public static void method_add_genres(Zalsabex.Broker.Api.TagBase tag,IList<Zalsabex.Broker.Api.GenreLite> l)
	{
		RootBase.Instance.Broker.Library.EditTag(tag,
			new EditTagParameters
			{
				EditExplicitTag = new EditExplicitTagParameters { AddGenres = l.ToList() }
			},
			(res => {}));
	}

	public static void method_add_playlists(Zalsabex.Broker.Api.TagBase tag,IList<Zalsabex.Broker.Api.Playlist> l)
	{
		RootBase.Instance.Broker.Library.EditTag(tag,
			new EditTagParameters
			{
				EditExplicitTag = new EditExplicitTagParameters { AddPlaylists = l.ToList() }
			},
			(res => {}));
	}

	/// <summary>
	/// Unlike method_add_tags, no entry matching the target's TagId is filtered out here; each
	/// TagLite is converted to TagBase and all of them go into RemoveTags.
	/// </summary>
	public static void method_remove_tags(Zalsabex.Broker.Api.TagBase tag,IList<Zalsabex.Broker.Api.TagLite> l)
	{
		RootBase.Instance.Broker.Library.EditTag(tag,
			new EditTagParameters
			{
				EditExplicitTag = new EditExplicitTagParameters { RemoveTags = l.Select(x => (Zalsabex.Broker.Api.TagBase)x).ToList() }
			},
			(res => {}));
	}

	public static void method_remove_tracks(Zalsabex.Broker.Api.TagBase tag,IList<Zalsabex.Broker.Api.TrackBase> l)
	{
		RootBase.Instance.Broker.Library.EditTag(tag,
			new EditTagParameters
			{
				EditExplicitTag = new EditExplicitTagParameters { RemoveTracks = l.ToList() }
			},
			(res => {}));
	}

	public static void method_remove_albums(Zalsabex.Broker.Api.TagBase tag,IList<Zalsabex.Broker.Api.AlbumBase> l)
	{
		RootBase.Instance.Broker.Library.EditTag(tag,
			new EditTagParameters
			{
				EditExplicitTag = new EditExplicitTagParameters { RemoveAlbums = l.ToList() }
			},
			(res => {}));
	}

	public static void method_remove_performers(Zalsabex.Broker.Api.TagBase tag,IList<Zalsabex.Broker.Api.PerformerBase> l)
	{
		RootBase.Instance.Broker.Library.EditTag(tag,
			new EditTagParameters
			{
				EditExplicitTag = new EditExplicitTagParameters { RemovePerformers = l.ToList() }
			},
			(res => {}));
	}

	/// <summary>
	/// Mirrors method_add_composers: PerformerBase entries go into RemoveComposers, not
	/// RemovePerformers.
	/// </summary>
	public static void method_remove_composers(Zalsabex.Broker.Api.TagBase tag,IList<Zalsabex.Broker.Api.PerformerBase> l)
	{
		RootBase.Instance.Broker.Library.EditTag(tag,
			new EditTagParameters
			{
				EditExplicitTag = new EditExplicitTagParameters { RemoveComposers = l.ToList() }
			},
			(res => {}));
	}

	public static void method_remove_works(Zalsabex.Broker.Api.TagBase tag,IList<Zalsabex.Broker.Api.WorkBase> l)
	{
		RootBase.Instance.Broker.Library.EditTag(tag,
			new EditTagParameters
			{
				EditExplicitTag = new EditExplicitTagParameters { RemoveWorks = l.ToList() }
			},
			(res => {}));
	}

	public static void method_remove_genres(Zalsabex.Broker.Api.TagBase tag,IList<Zalsabex.Broker.Api.GenreLite> l)
	{
		RootBase.Instance.Broker.Library.EditTag(tag,
			new EditTagParameters
			{
				EditExplicitTag = new EditExplicitTagParameters { RemoveGenres = l.ToList() }
			},
			(res => {}));
	}

	public static void method_remove_playlists(Zalsabex.Broker.Api.TagBase tag,IList<Zalsabex.Broker.Api.Playlist> l)
	{
		RootBase.Instance.Broker.Library.EditTag(tag,
			new EditTagParameters
			{
				EditExplicitTag = new EditExplicitTagParameters { RemovePlaylists = l.ToList() }
			},
			(res => {}));
	}

	/// <summary>
	/// Calls cb directly, before returning, with the string form of TagId as the bookmark id;
	/// nothing is looked up or stored, and the broker is not contacted.
	/// </summary>
	public static void method_generate_bookmark_id (Zalsabex.Broker.Api.TagBase o,Action<string> cb)
	{
		cb (o.TagId.ToString ());
}
}
