/*
 * Tracks which playlist folder the client is browsing and passes folder and playlist edits to the
 * broker's playlist library, reporting each outcome as a status string to an optional callback.
 * All navigation goes through Cd. Cd sets the current folder, records an error key when the
 * library is missing, the folder is null, or a streaming-service folder's login has not succeeded,
 * and then notifies the root. While an error is recorded, Children and Playlists return empty
 * lists. On construction the browser subscribes to the root's broker-change event, and Discard
 * removes that subscription.
 */
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models;

/// <summary>
/// Keeps track of the current directory
/// </summary>
public class PlaylistBrowser
{
	private readonly RootBase _root;
	private PlaylistFolder? _current_folder;
	private string? _errorloading;
	private bool _loading_dir;
	private bool _isdiscarded;

	/// <summary>
	/// When the library is not loaded and no folder is current, both ids are null, so this still
	/// reports true.
	/// </summary>
	public bool AtRoot => RootDirectory?.PlaylistFolderId == _current_folder?.PlaylistFolderId;
	/// <summary>
	/// Returns false whenever no folder is current, even if the root is also missing.
	/// </summary>
	public bool IsParentRoot => _current_folder != null && RootDirectory?.PlaylistFolderId == _current_folder.Parent?.PlaylistFolderId;
	/// <summary>
	/// Reports true while the library's root is unavailable and while CdByFolderId waits for its
	/// fetch.
	/// </summary>
	public bool IsLoading => RootDirectory == null || _loading_dir;
	public string? ErrorLoading => _errorloading;
	public PlaylistFolder? CurrentDirectory => _current_folder;
	public PlaylistFolder? RootDirectory => _root.Broker?.Library?.Playlists?.RootFolder;

	/// <summary>
	/// An error hides the contents of the current folder. For example, a Tidal folder opened while
	/// logged out yields an empty list rather than that folder's children.
	/// </summary>
	public DataList<PlaylistFolder> Children => _current_folder == null || _errorloading != null ? EmptyDataList<PlaylistFolder>.Instance : _current_folder.Children;
	public DataList<Playlist> Playlists => _current_folder == null || _errorloading != null ? EmptyDataList<Playlist>.Instance : _current_folder.Playlists;

	public PlaylistBrowser(RootBase root)
	{
		_root = root;
		_root.BrokerChanged += ev_brokerchanged;
	}

	private void ev_brokerchanged(Broker.Api.Broker oldbroker, Broker.Api.Broker newbroker)
	{
		// Sets the folder directly instead of calling Cd, so _errorloading keeps its previous
		// value until the next Cd or Refresh.
		_current_folder = RootDirectory;
		_root.NotifyChanged(this);
	}

	public void Discard()
	{
		// Makes repeated calls harmless, so the handler is removed only once.
		if (_isdiscarded)
			return;
		_isdiscarded = true;
		_root.BrokerChanged -= ev_brokerchanged;
	}

	public void NewFolder(string name, PlaylistFolder parent, Action<string, PlaylistFolder?>? cb)
	{
		// The folder type and the name are checked before the broker is called, so rejected
		// requests invoke the callback right away with a status key and no folder.
		if (!parent.IsZalsabexFolder)
		{
			Base.Log.WriteWarning($"attempting to create a new folder in a non-zalsabex folder");
			cb?.Invoke("CantCreateFolderHere", null);
			return;
		}
		if (string.IsNullOrWhiteSpace(name))
		{
			cb?.Invoke("InvalidName", null);
			return;
		}
		// The created folder reaches the callback only on success; on failure the callback gets
		// the status with null.
		_root.Broker.Library.Playlists.NewFolder(name, parent.PlaylistFolderId, result=>
		{
			if (cb == null) return;
			if (result.IsSuccess)
				cb(result.Status, result.Value);
			else
				cb(result.Status, null);
		});
	}
	
	public void RenameFolder(string name, PlaylistFolder folder, Action<string>? cb)
	{
		if (!folder.IsZalsabexFolder)
		{	
			Base.Log.WriteWarning($"attempting to rename a non-zalsabex folder");
			cb?.Invoke("CantRenameThisFolder");
			return;
		}
		if (string.IsNullOrWhiteSpace(name))
		{
			cb?.Invoke("InvalidName");
			return;
		}
		_root.Broker.Library.Playlists.RenameFolder(folder.PlaylistFolderId, name, result=>
		{
			if (cb == null) return;
			if (result.IsSuccess)
				cb(result.Status);
			else
				cb(result.Status);
		});
	}

	public void DeleteFolder(PlaylistFolder folder, Action<string>? cb)
	{
		_root.Broker.Library.Playlists.DeleteFolder(folder.PlaylistFolderId, result=>
		{
			if (cb == null) return;
			if (result.IsSuccess)
				cb(result.Status);
			else
				cb(result.Status);
		});
	}
	
	public void MoveFolder(PlaylistFolder folder, PlaylistFolder newparent, Action<string>? cb)
	{
		_root.Broker.Library.Playlists.MoveFolder(folder.PlaylistFolderId, newparent.PlaylistFolderId, result=>
		{
			if (cb == null) return;
			if (result.IsSuccess)
				cb(result.Status);
			else
				cb(result.Status);
		});
	}

	public void MovePlaylist(Playlist playlist, PlaylistFolder newparent, Action<string>? cb)
	{
		_root.Broker.Library.Playlists.MovePlaylist(playlist, newparent.PlaylistFolderId, result=>
		{
			if (cb == null) return;
			if (result.IsSuccess)
				cb(result.Status);
			else
				cb(result.Status);
		});
	}

	/// <summary>
	/// Moves the playlist to the other folder if all tracks are translatable to it, otherwise create a full copy
	/// of the playlist in the other folder and keep the old one
	/// The playlist instance passed to the callback is guaranteed to be in the new folder
	/// </summary>
	public void MovePlaylistIfTranslatableOrCopy(Playlist playlist, PlaylistFolder newparent, Action<string, Playlist?, int?>? cb)
	{
		// The copy keeps the source's profile, name and description and is created in the target
		// folder. The source's contents are then inserted into it, and the source is deleted only
		// if every track translated. For example, 3 untranslated tracks give cb(Success, copy, 3)
		// and keep both playlists, while 0 gives a delete and then cb(deleteStatus, copy, 0).
		_root.Broker.Library.Playlists.CreatePlaylistFromParameters(new PlaylistParameters { Profile = playlist.Profile, Name=playlist.Name, Description=playlist.Description, PlaylistFolderId=newparent.PlaylistFolderId}, result_pfl=>
		{
			if (!result_pfl.IsSuccess)
			{
				if (cb != null)
					cb(result_pfl.Status, null, null);
				return;
			}
			var new_playlist = result_pfl.Value;

			_root.Broker.Library.Playlists.InsertPlaylists(playlist.Profile, new_playlist, new List<Playlist>{playlist}, InsertionPoint.End, null, result2=>
			{
				if (!result2.IsSuccess)
				{
					if (cb != null)
						cb(result2.Status, null, null);
					return;
				}
				var item_count = playlist?.ItemCount ?? 0;
				if (result2.Value == null && item_count > 0)
				{
					Base.Log.WriteWarning($"[playlistbrowser] InsertPlaylists returned success with null result for non-empty playlist \"{playlist?.Name ?? "null"}\" ({playlist?.PlaylistId.ToString() ?? "null"}), item_count={item_count}");
				}
				// A null insertion result counts as zero untranslated tracks, so the original is
				// deleted in that case too.
				var untranslated_count = result2.Value?.UntranslatedTrackCount ?? 0;
				if (untranslated_count == 0)
				{
					// do the delete!
					_root.Broker.Library.Playlists.Delete(playlist!, res3=>
					{
						if (res3.IsSuccess)
						{
							if (cb != null)
								cb(res3.Status, new_playlist, untranslated_count);
						}
						else 
						{
							if (cb != null)
								cb(res3.Status, null, null);
						}
					});
				}
				else 
				{
					if (cb != null)
						cb(Base.Status.Success, new_playlist, untranslated_count);
				}
			});
		});
	}

	/// <summary>
	/// Changes the current directory
	/// </summary>
	public void Cd(PlaylistFolder? folder)
	{
		Base.Log.WriteInfo($"\"{_current_folder?.Name ?? "null"}\" cd to \"{folder?.Name ?? "null"}\"");
		_current_folder = folder;
		// The checks run in order and the first match wins. A missing library outranks a null
		// folder, and a null folder outranks the login checks. The folder becomes current even
		// when an error is set.
		if (RootDirectory == null)
			_errorloading = PlaylistBrowserError.MissingLibrary.ToString();
		else if (folder == null)
			_errorloading = PlaylistBrowserError.FolderDeleted.ToString();
		else if (folder.FolderType == PlaylistFolderType.KKBox && _root.Broker.KKBox.LoginStatus != LoginStatus.LoginSucceeded)
			_errorloading = PlaylistBrowserError.KKBoxNotLoggedIn.ToString();
		else if (folder.FolderType == PlaylistFolderType.Qobuz && _root.Broker.Qobuz.LoginStatus != LoginStatus.LoginSucceeded)
			_errorloading = PlaylistBrowserError.QobuzNotLoggedIn.ToString();
		else if (folder.FolderType == PlaylistFolderType.Tidal && _root.Broker.Tidal.LoginStatus != LoginStatus.LoginSucceeded)
			_errorloading = PlaylistBrowserError.TidalNotLoggedIn.ToString();
		else
			_errorloading = null;
		_root.NotifyChanged(this);
	}

	/// <summary>
	/// Changes the current directory to the root directory
	/// </summary>
	public void CdRoot()
	{
		Cd(RootDirectory);
	}

	/// <summary>
	/// Changes the current directory to the parent directory
	/// </summary>
	public void CdUp()
	{
		// Does nothing at the root or when no folder is current.
		if (_current_folder?.Parent == null)
			return;
		Cd(_current_folder.Parent);
	}

	public void CdByFolderId(System.Sooid folderid, Action<string> cb)
	{
		// Set and announced before the asynchronous fetch, so the UI sees IsLoading during the
		// wait.
		_loading_dir = true;
		_root.NotifyChanged(this);
		_root.Broker.Library.Playlists.GetPlaylistFolder(folderid, res=>
		{
			_loading_dir = false;
			if (!res.IsSuccess)
			{
				// On failure Cd(null) clears the current folder and records FolderDeleted (or
				// MissingLibrary when no root exists).
				Cd(null);
				cb(res.Status.ToString());
				return;
			}
			Cd(res.Value);
			cb(Base.Status.Success);
			_root.NotifyChanged(this);
		});
		
	}

	public void Refresh()
	{
		// Re-runs Cd's checks on the same folder, for example to clear a not-logged-in error after
		// a login succeeds.
		Cd(_current_folder);
	}
}
