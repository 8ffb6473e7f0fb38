/*
 * Reports whether a CIFS mount is available, why not, and its directory.
 */
namespace Zalsabex
{
	public class CIFSMountData
	{
		public bool IsAvailable { get; internal set; }
		public string ReasonForNotAvailable { get; internal set; }
		public string MountDir { get; internal set; }
	}
}
