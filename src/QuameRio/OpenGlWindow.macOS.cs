/*
 * Turns AppKit window and application notifications into display-link control on the view and into
 * engine events. It also holds the terminate handshake, window appearance switching, and the
 * run-loop pumping the engine calls between frames.
 */
using AppKit;
using Foundation;

namespace QuameRio;

using Base;

public partial class OpenGlWindow
{
	[Export("windowDidDeminiaturize:")]
	public void
	WindowDidDeminiaturize (NSNotification notification)
	{
		// The display link is resumed on deminiaturize and unhide and paused on miniaturize and
		// hide, and each of these raises VisibleChanged.
		openGLView.ResumeDisplayLink();
		VisibleChanged?.Invoke();
	}
	// --------------------------------------------------------
	[Export("windowDidMiniaturize:")]
	public void
	WindowDidMiniaturize (NSNotification notification)
	{
		openGLView.PauseDisplayLink();
		VisibleChanged?.Invoke();
	}
	// --------------------------------------------------------
	[Export("windowDidMove:")]
	public void
	WindowDidMove (NSNotification notification)
	{
		LocationChanged?.Invoke();
	}
	// --------------------------------------------------------
	[Export("windowDidResize:")]
	public void
	WindowDidResize (NSNotification notification)
	{
	}
	// --------------------------------------------------------
	[Export("windowDidChangeBackingProperties:")]
	public void
	WindowDidChangeBackingProperties (NSNotification notification)
	{
		// A backing change, such as moving to a screen with another scale, invalidates the cached
		// Padding. SizeChanged is then raised later on the engine's DeviceTarget.
		_paddingdirty = true;
		openGLView.SurfaceMayHaveChanged ("backing properties");
		_engine.DeviceTarget.Post (() => SizeChanged?.Invoke ());
	}
	// --------------------------------------------------------
	[Export("windowDidChangeOcclusionState:")]
	public void
	WindowDidChangeOcclusionState (NSNotification notification)
	{
        // Only becoming visible is reported; becoming occluded is ignored.
        if (window.OcclusionState.HasFlag (NSWindowOcclusionState.Visible)) {
		    openGLView.SurfaceMayHaveChanged ("visible");
        }
	}
	// --------------------------------------------------------
    [Export("windowDidChangeScreen:")]
	public void DidChangeScreen (NSNotification notification)
    {
        Log.WriteTrace ($"windowDidChangeScreen: {notification.Object}");
        openGLView.DidChangeScreen (((NSWindow)notification.Object).Screen);
    }
	// --------------------------------------------------------
	[Export("applicationDidFinishLaunching:")]
	public void
	ApplicationDidFinishLaunching (NSNotification aNotification)
	{
	}
	// --------------------------------------------------------
	[Export("applicationShouldTerminate:")]
	public override NSApplicationTerminateReply
	ApplicationShouldTerminate (NSApplication sender)
	{
		// _terminating is set only by ForceClose. Any other termination request is cancelled and
		// routed through Close, whose vetoable sequence ends the process itself if it is allowed.
		if(_terminating)
		{
			return NSApplicationTerminateReply.Now;
		}
		else
		{
			Close();
			return NSApplicationTerminateReply.Cancel;
		}
	}
	// --------------------------------------------------------
	[Export("applicationDidHide:")]
	public void
	ApplicationDidHide (NSNotification aNotification)
	{
		openGLView.PauseDisplayLink();
		VisibleChanged?.Invoke();
	}
	// --------------------------------------------------------
	[Export("applicationWillUnhide:")]
	public void
	ApplicationWillUnhide (NSNotification aNotification)
	{
		openGLView.ResumeDisplayLink();
		VisibleChanged?.Invoke();
	}

    // --------------------------------------------------------
    // --------------------------------------------------------

    public void 
    SetChromeDark (bool dark)
    {
        // Appearance is applied on the main thread; calls from other threads queue the change
        // instead.
        if (NSThread.IsMain) {
            __Set();
        } else { 
            BeginInvokeOnMainThread (__Set);
        }

        void __Set ()
        {
            NSWindow nsw = this.window;
            if (nsw == null) return; // ObjC dealloc'd the window before the global queue delegate ran. This happens at app shutdown
            // The window follows dark or light, but the content view is pinned to light Aqua in
            // both cases, so only the window chrome changes.
            NSAppearance nsa = NSAppearance.GetAppearance (dark ? NSAppearance.NameDarkAqua : NSAppearance.NameAqua);
            if (nsa != null) {
                nsw.Appearance = nsa;
            }
            NSView view = nsw.ContentView;
            NSAppearance nsalight = NSAppearance.GetAppearance (NSAppearance.NameAqua);
            if (view != null && nsalight != null) {
                view.Appearance = nsalight;
            }
        }
    }

    // --------------------------------------------------------
    public void
    DrainEventLoopOrWait (double timeout)
    {
        // Spinning stays raised for the whole pump and is cleared at the end.
        openGLView.Spinning = true;

        //
        // manually apply any pending FPC messages
        // this is necessary to make sure implicit animations in the background get closed.
        //
        ObjC.Runtime.SpinEventLoop ();

        //
        // apply any queued display changes
        //
        var drain = 0;
        while (true) {
            // Zero-second runs that stop after one source are repeated until a pass handles
            // nothing, counting how many sources ran.
            var status = CoreFoundation.CFRunLoop.Main.RunInMode (CoreFoundation.CFRunLoop.ModeDefault, 0, true);
            if (status == CoreFoundation.CFRunLoopExitReason.HandledSource) {
                drain++;
            } else {
                break;
            }
        }

        //
        // run loop, allowing vblank interrupts
        // otherwise not guaranteed to return
        //
        if (drain == 0 && !openGLView.IsVblankReady) {
            // Blocks for up to timeout seconds only when nothing was drained and no vblank is
            // ready. The run returns early once one source is handled.
            CoreFoundation.CFRunLoop.Main.RunInMode (CoreFoundation.CFRunLoop.ModeDefault, timeout, true);
        }
        openGLView.Spinning = false;
    }

    public void 
    ObtainUiThreadScheduling ()
    {
        // Raises the calling thread's priority and quality of service before the native call, so
        // the call affects whichever thread invokes it.
        NSThread.Priority = 1.0;
        NSThread.Current.QualityOfService = NSQualityOfService.UserInteractive;

        zalsabex_darwin_obtain_ui_thread_scheduling ();
    }
}
