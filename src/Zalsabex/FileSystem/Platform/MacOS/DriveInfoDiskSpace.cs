/*
 * Supplies disk-space handling for macOS, adding nothing to its shared base class.
 */
using Base;
using Zalsabex.FileSystem.Platform.Shared;

namespace Zalsabex.FileSystem.Platform.MacOS
{
	public sealed class DriveInfoDiskSpace : DriveInfoDiskSpaceBase
	{
	}
}
