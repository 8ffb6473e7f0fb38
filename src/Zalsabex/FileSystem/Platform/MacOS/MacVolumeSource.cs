using System;
using System.Threading;
using Foundation;
using ObjCRuntime;
using AppKit;
using Base;
using Zalsabex.BitsManagement;
using Zalsabex.Logging;
using Zalsabex.FileSystem.Platform.Shared;

namespace Zalsabex.FileSystem.Platform.MacOS
{
	/// <summary>
	/// Reports volume mounts and unmounts from workspace notifications, plus a rescan every five
	/// seconds.
	/// </summary>
	public sealed class MacVolumeSource : DriveVolumeSourceBase
	{
		// There's no way to call Dispose on this at present, but we never need to: once we're subscribed, we're
		// running forever.
		VolumeWatcherHelper _helper;
		public override void Subscribe(Action<string> mounted, Action<string> unmounted, Action rescan)
		{
			// Only the first Subscribe call takes effect; later callbacks are ignored.
			if (_helper is null)
			{
				// Hook up the machinery to watch for USB sticks being inserted/removed, volumes with Network storage etc.
				// The framework uses class-registration, hence the wrapping class.
				_helper = new VolumeWatcherHelper(mounted, unmounted, rescan);
			}
		}

		/// <summary>
		/// Register exposes the class to the Objective-C runtime so the notification centre can
		/// call its exported selectors.
		/// </summary>
		[Register]
		public class VolumeWatcherHelper : NSObject
		{
			readonly Action<string> _mounted;
			readonly Action<string> _unmounted;
			private Timer _timer;

			public VolumeWatcherHelper(Action<string> mounted, Action<string> unmounted, Action rescan)
			{
				_mounted = mounted;
				_unmounted = unmounted;

				// The rescan runs at once and then every five seconds on a pool thread; exceptions
				// are logged so the timer keeps firing.
				_timer = new Timer((_) =>
				{
					try
					{
						rescan();
					}
					catch (Exception exc)
					{
						_logger.WriteException("exception in periodic volume scan", exc);
					}
				},
				null,
				TimeSpan.Zero,
				TimeSpan.FromSeconds(5));

				// Observers are registered on the shared workspace notification centre from the main thread
				MainThreadPoster.Post(() => {
					using (new NSAutoreleasePool())
					{
						var center = NSWorkspace.SharedWorkspace.NotificationCenter;

						center.AddObserver(
							this,
							new Selector("ev_VolumeDidMount:"),
							new NSString("NSWorkspaceDidMountNotification"),
							null);

						center.AddObserver(
							this,
							new Selector("ev_VolumeDidUnmount:"),
							new NSString("NSWorkspaceDidUnmountNotification"),
			#pragma warning disable BI1241 // The calling order is deterministic: NSWorkspace::RequestUnmountAndEject uses
										  // the same main thread and queue as the important notifications we're listening to
										  // here.
									null);
			#pragma warning restore BI1241
					}
				});
			}

			/// <summary>
			/// The Export name must match the Selector string passed to AddObserver, or
			/// notifications will not reach this method.
			/// </summary>
			[Export("ev_VolumeDidMount:")]
			[Preserve]
			public void ev_VolumeDidMount(NSNotification n)
			{
				using (new NSAutoreleasePool())
				{
					// NSDevicePath in UserInfo holds the volume's mount path, which is passed to
					// the callback.
					var volumePathString = (NSString)n.UserInfo.ObjectForKey((NSString)"NSDevicePath");
					var volume = (string)volumePathString;
					_mounted(volume);
				}
			}

			[Export("ev_VolumeDidUnmount:")]
			[Preserve]
			public void ev_VolumeDidUnmount(NSNotification n)
			{
				using (new NSAutoreleasePool())
				{
					var volumePathString = (NSString)n.UserInfo.ObjectForKey((NSString)"NSDevicePath");
					var volume = (string)volumePathString;
					_unmounted(volume);
				}
			}

			static readonly Logger _logger = new Logger("volumewatcher", "volumewatcherdebug", Bits.Gate("zalsabex.broker.storage.volume_watcher_debug"));
		}
	}
}
