using System;
using System.IO;
using Base;

namespace Zalsabex.FileSystem.Platform.Windows
{
	/// <summary>
	/// Shares are reached by their network path, so nothing is mounted: Mount checks that the
	/// share can be read and hands the network path back as the mount directory.
	/// </summary>
	public sealed class WindowsCIFSHost : ICIFSHost
	{
		public string AnonymousUsername => "guest";

		public string MountDirectory => null;

		public Result Mount(string networkpath, string username, string password, string domain, out string mountdir)
		{
			mountdir = null;
			try
			{
				if (!Directory.Exists(networkpath))
					return new Result(Status.NotFound, "Share not found on server or username/password is required");
			}
			catch (UnauthorizedAccessException)
			{
				return new Result(Status.Unauthorized, "The user name or password is incorrect.");
			}
			mountdir = networkpath;
			return Status.Success;
		}

		/// <summary>
		/// Nothing was mounted, so nothing is detached.
		/// </summary>
		public string Detach(string networkpath, string mountdir)
		{
			return null;
		}

		/// <summary>
		/// No mount can be lost, so the sink is never called.
		/// </summary>
		public void SubscribeMountLoss(ICIFSMountLossSink sink)
		{
		}
	}
}
