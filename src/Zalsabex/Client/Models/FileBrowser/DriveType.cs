/*
 * Lists the kinds of drive that a file browser Drive is tagged with.
 */
namespace Zalsabex.Client.Models.FileBrowser
{
	public enum DriveType
	{
		Local,
		Remote,
		Dropbox,
		Share,
	}
}
