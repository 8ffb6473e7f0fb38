/*
 * Lets templates view a FolderItem as a track, folder, auxiliary file or skipped file. Each getter
 * is a plain as-cast that returns null when the item is not of that type, so templates can branch
 * on which getter yields a value.
 */
using QuameRio;
using Zendazo;
using Zalsabex.Broker.Api;

namespace Zalsabex.Client
{
	[Extension(typeof(FolderItem))]
	[ExposeProperty("path_name", "PathName")]
	[ExposeProperty("file_size", "FileSize")]
	[ExposeProperty("track_count", "TrackCount")]
	[ExposeProperty("modification_time", "ModificationTime")]
	[ExposeProperty("added_time", "AddedTime")]
	[ExposeProperty("content_location", "ContentLocation")]
	public static class brooexposure_BROKERFolderItem
	{
		public static TrackLite property_get_as_track(FolderItem o)
		{
			return o as TrackLite;
		}

		public static Folder property_get_as_folder(FolderItem o)
		{
			return o as Folder;
		}

		public static AuxFile property_get_as_auxfile(FolderItem o)
		{
			return o as AuxFile;
		}

		public static SkippedFileFolderItem property_get_as_skippedfile(FolderItem o)
		{
			return o as SkippedFileFolderItem;
		}
	}
}
