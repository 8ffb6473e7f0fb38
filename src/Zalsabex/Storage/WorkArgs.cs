/*
 * Carries the inputs of a storage work item and gives them value equality over all seven fields,
 * with a hash code built from the same fields.
 */
namespace Zalsabex.Storage;

using System;
using System.Collections.Generic;

class WorkArgs : IWorkArgs
{
	public override bool Equals(object obj)
	{
		if (obj == null)
		{
			return false;
		}

		// Instances of subclasses pass this cast, while any other type yields false.
		WorkArgs wa = obj as WorkArgs;
		if (wa == null)
		{
			return false;
		}

		// two null fields count as equal, and a null field on one side against a non-null one on
		// the other counts as unequal.
		return (Client == null ? wa.Client == null : Client.Equals(wa.Client))
			&& (ExistingFiles == null ? wa.ExistingFiles == null : ExistingFiles.Equals(wa.ExistingFiles))
			&& UpdateStatus.Equals(wa.UpdateStatus)
			&& (Tracks == null ? wa.Tracks == null : Tracks.Equals(wa.Tracks))
			&& (Playlists == null ? wa.Playlists == null : Playlists.Equals(wa.Playlists))
			&& (TrackKeys == null ? wa.TrackKeys == null : TrackKeys.Equals(wa.TrackKeys))
			&& (PlaylistKeys == null ? wa.PlaylistKeys == null : PlaylistKeys.Equals(wa.PlaylistKeys));
	}

	public override int GetHashCode()
	{
		// Uses a 17/23 combine that skips null fields. With every reference null and UpdateStatus
		// false, h = 17*23 + 0 = 391. Equal objects have the same null fields, so they hash alike.
		int h = 17;
		if (Client != null)
		{
			h = h * 23 + Client.GetHashCode();
		}
		if (ExistingFiles != null)
		{
			h = h * 23 + ExistingFiles.GetHashCode();
		}
		h = h * 23 + UpdateStatus.GetHashCode();
		if (Tracks != null)
		{
			h = h * 23 + Tracks.GetHashCode();
		}
		if (Playlists != null)
		{
			h = h * 23 + Playlists.GetHashCode();
		}
		if (TrackKeys != null)
		{
			h = h * 23 + TrackKeys.GetHashCode();
		}
		if (PlaylistKeys != null)
		{
			h = h * 23 + PlaylistKeys.GetHashCode();
		}

		return h;
	}

	public StorageClient Client;
	public IEnumerable<ExistingMediaFile> ExistingFiles;
	public bool UpdateStatus;

	/// <summary>
	/// The list fields compare through List.Equals, which is reference equality, so two instances
	/// holding equal but separate lists are unequal.
	/// </summary>
	public List<TrackNode> Tracks;
	public List<PlaylistNode> Playlists;
	public List<Sooid> TrackKeys;
	public List<Sooid> PlaylistKeys;
}
