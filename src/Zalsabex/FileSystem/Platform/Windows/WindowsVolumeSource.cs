using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace Zalsabex.FileSystem.Platform.Windows
{
	public sealed class WindowsVolumeSource : IVolumeSource
	{
		Timer _timer;

		/// <summary>
		/// The root of every volume that is ready.
		/// </summary>
		public IList<string> ScanVolumes()
		{
			var ret = new List<string>();
			foreach (var drive in DriveInfo.GetDrives())
			{
				if (drive.IsReady)
					ret.Add(drive.RootDirectory.FullName);
			}
			return ret;
		}

		/// <summary>
		/// No mount events reach this process, so the subscriber is asked to rescan every five
		/// seconds.
		/// </summary>
		public void Subscribe(Action<string> mounted, Action<string> unmounted, Action rescan)
		{
			if (_timer is null)
			{
				_timer = new Timer(_ =>
				{
					try
					{
						rescan();
					}
					catch (Exception exc)
					{
						Base.Log.WriteError("[volumesource] exception in periodic volume scan: " + exc);
					}
				}, null, TimeSpan.Zero, TimeSpan.FromSeconds(5));
			}
		}
	}
}
