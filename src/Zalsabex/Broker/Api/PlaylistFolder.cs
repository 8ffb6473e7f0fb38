/*
 * Node in a playlist folder tree. Each folder links to its Parent and lists child folders and
 * playlists, and it carries a type, a deletion flag, a total playlist count and a modification
 * time. Changed fires when the folder updates.
 */
using System;
using Base;
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
		[ByRef]
		public partial interface PlaylistFolder
		{
			Sooid PlaylistFolderId	           { get; }
			string Name				           { get; }
			PlaylistFolderType FolderType      { get; }
			bool IsDeleted			           { get; }
			
			PlaylistFolder Parent              { get; }
			DataList<PlaylistFolder> Children  { get; }
			DataList<Playlist> Playlists       { get; }
			int TotalPlaylistCount             { get; }

			DateTime? ModificationTime         { get; }
			
			bool IsZalsabexFolder                  { get; }

			event Action<PlaylistFolder> Changed;
		};
}
