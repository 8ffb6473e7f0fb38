/*
 * Attaches extra members to PlaylistFolder through Zendazo extension attributes and exposes the
 * listed folder properties under snake_case names. The static helpers each take the folder as
 * their first argument. Some walk the parent chain upward, and others walk the children
 * breadth-first. Three helpers sort folder types into zalsabex, restricted and service groups. The
 * display rule checks login status on the global RootBase.Instance broker.
 */
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models;

[Zendazo.Extension(typeof(PlaylistFolder))]
[Zendazo.ExposeProperty("playlist_folder_id", nameof(PlaylistFolder.PlaylistFolderId))]
[Zendazo.ExposeProperty("is_deleted", nameof(PlaylistFolder.IsDeleted))]
[Zendazo.ExposeProperty("folder_type", nameof(PlaylistFolder.FolderType))]
[Zendazo.ExposeProperty("name", nameof(PlaylistFolder.Name))]
[Zendazo.ExposeProperty("parent", nameof(PlaylistFolder.Parent))]
[Zendazo.ExposeProperty("children", nameof(PlaylistFolder.Children))]
[Zendazo.ExposeProperty("playlists", nameof(PlaylistFolder.Playlists))]
[Zendazo.ExposeProperty("total_playlist_count", nameof(PlaylistFolder.TotalPlaylistCount))]
public static class brooexposure_BROKERPlaylistFolder
{
	public static DateTime property_get_modification_time(PlaylistFolder folder)
	{
		// Callers always get a DateTime: a folder without a modification time reports a fixed
		// fallback date instead of null.
		if (!folder.ModificationTime.HasValue)
			return new DateTime(2015, 5, 12);
		return folder.ModificationTime.Value;
	}

	public static bool method_is_descendant_of(PlaylistFolder folder, PlaylistFolder parent)
	{
		// The walk starts at the parent and compares ids, so a folder is never its own descendant.
		// With A→B→C, (C, A) is true and (A, A) is false.
		for (var node = folder.Parent; node != null; node = node.Parent)
		{
			if (node.PlaylistFolderId == parent.PlaylistFolderId)
				return true;
		}
		return false;
	}

	/// <summary>
	/// Returned list always contains the root directory among other sub-folders
	/// </summary>
	public static List<PlaylistFolder> method_get_path_folders(PlaylistFolder folder)
	{
		var path = new List<PlaylistFolder>();
		// Walks up from the folder itself and then reverses, so the order runs from top to bottom.
		// Y under root→X gives [root, X, Y].
		for (var node = folder; node != null; node = node.Parent)
			path.Add(node);
		path.Reverse();
		return path;
	}

	public static List<PlaylistFolder> method_get_all_sub_folders(PlaylistFolder folder)
	{
		// Breadth-first, so results come level by level. The starting folder is left out by a
		// reference check.
		var queue = new Queue<PlaylistFolder>([folder]);
		var result = new List<PlaylistFolder>();
		while (queue.Count > 0)
		{
			var f = queue.Dequeue();
			if (f != folder)
				result.Add(f);
			foreach (var child in f.Children)
				queue.Enqueue(child);
		}
		return result;
	}	
	public static List<Playlist> method_get_all_sub_playlists(PlaylistFolder folder)
	{
		// Unlike the sub-folder walk, this one includes the starting folder's own playlists, which
		// come first.
		var queue = new Queue<PlaylistFolder>([folder]);
		var result = new List<Playlist>();
		while (queue.Count > 0)
		{
			var f = queue.Dequeue();
			result.AddRange(f.Playlists);
			foreach (var child in f.Children)
				queue.Enqueue(child);
		}
		return result;
	}

	public static bool property_get_is_zalsabex_folder(PlaylistFolder folder)
	{
		return folder.FolderType == PlaylistFolderType.Profile ||
					 folder.FolderType == PlaylistFolderType.Custom ||
					 folder.FolderType == PlaylistFolderType.Imported;
	}
	
	public static bool property_get_is_restricted_folder(PlaylistFolder folder)
	{
		return folder.FolderType == PlaylistFolderType.ZalsabexArtistView ||
					 folder.FolderType == PlaylistFolderType.Mixes;
	}
	
	public static bool property_get_is_service_folder(PlaylistFolder folder)
	{
		return folder.FolderType == PlaylistFolderType.Tidal ||
					 folder.FolderType == PlaylistFolderType.Qobuz ||
					 folder.FolderType == PlaylistFolderType.KKBox;
	}

	/// <summary>
	/// Service folders show only while logged in to that service; ZalsabexArtistView and Mixes only
	/// when they hold playlists; all other types always show.
	/// </summary>
	public static bool property_get_should_display_folder(PlaylistFolder folder)
	{
		switch (folder.FolderType)
		{
			case PlaylistFolderType.Tidal:
				// Reads login state from the global RootBase.Instance, not from a root passed in,
				// so the answer changes as logins change.
				return RootBase.Instance.Broker.Tidal.LoginStatus == LoginStatus.LoginSucceeded;
			case PlaylistFolderType.Qobuz:
				return RootBase.Instance.Broker.Qobuz.LoginStatus == LoginStatus.LoginSucceeded;
			case PlaylistFolderType.KKBox:
				return RootBase.Instance.Broker.KKBox.LoginStatus == LoginStatus.LoginSucceeded;
			case PlaylistFolderType.ZalsabexArtistView:
			case PlaylistFolderType.Mixes:
				return folder.Playlists.Count > 0;
		}
		return true;
	}

	public static bool property_get_is_root(PlaylistFolder folder)
	{
		// Root is decided by having no parent, not by matching the library's root folder id.
		return folder.Parent == null;
	}
}
