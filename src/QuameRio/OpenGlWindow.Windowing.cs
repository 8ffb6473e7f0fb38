/*
 * Maps window-level state and commands onto the NSWindow and the application's activation policy:
 * size, position, cursor, full screen, minimize and visibility. Mouse events subscribe straight
 * through to openGLView. Most state-changing commands first ask HiddenWindow.ShouldRefuse and do
 * nothing on refusal. Padding and ScaleFactor are cached in fields that other partial files
 * invalidate or refresh. _firstDisplay makes the first BringToFront force a render.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using AppKit;
using ObjCRuntime;
using OSXUtils;

namespace QuameRio;

public partial class OpenGlWindow
{
    // --------------------------------------------------------
	public void
	SetStatusBarStyle (string style)
	{
	}

    #pragma warning disable 67
    public event System.Action SizeChanged;
    public event ThreadStart LocationChanged;
    public event ThreadStart VisibleChanged;
    #pragma warning restore 67
    public Base.DeviceClass DeviceClass {
        get {
            // Computed once from the command-line arguments and then cached in _isphone. A
            // "-phone" argument anywhere selects Phone.
            if (_isphone == null) _isphone = ((IList<string>)Zalsabex.CommandLine.Args).IndexOf("-phone") != -1;
            return _isphone==true ? Base.DeviceClass.Phone : Base.DeviceClass.Desktop;
        }
    }
    /// <summary>
    /// Sets the engine here and on the view. Posted callbacks throughout the class dereference
    /// _engine, so this must be set before they fire.
    /// </summary>
    public Engine Engine { set { _engine = value; openGLView.Engine = _engine; } }
    public DeviceOrientation Orientation => DeviceOrientation.Rotate_0;
    #pragma warning disable 67
    public event MouseClickHandler PrimaryMouseDown { add { openGLView.PrimaryMouseDown += value; } remove { openGLView.PrimaryMouseDown -= value; } }
    public event MouseClickHandler PrimaryMouseMove { add { openGLView.PrimaryMouseMove += value; } remove { openGLView.PrimaryMouseMove -= value; } }
    public event MouseClickHandler PrimaryMouseUp { add { openGLView.PrimaryMouseUp += value; } remove { openGLView.PrimaryMouseUp -= value; } }
    public event MouseClickHandler PrimaryMouseCancel { add { openGLView.PrimaryMouseCancel += value; } remove { openGLView.PrimaryMouseCancel -= value; } }
    public event MouseClickHandler SecondaryMouseClick { add { openGLView.SecondaryMouseClick += value; } remove { openGLView.SecondaryMouseClick -= value; } }
    public event MouseWheelHandler MouseWheel { add { openGLView.MouseWheel += value; } remove { openGLView.MouseWheel -= value; } }
    public event ForwardBackGestureHandler ForwardBackGesture { add { openGLView.ForwardBackGesture += value; } remove { openGLView.ForwardBackGesture -= value; } }
    public void ProcessForwardBackGesture(WheelPhase? phase, double deltaX, bool isinverted, bool ispixels, bool fromtrackpad, EventDirection? direction, bool horizontalWasHandled)
    { openGLView.ProcessForwardBackGesture(phase, deltaX, isinverted, ispixels, fromtrackpad, direction, horizontalWasHandled); }
    #pragma warning restore 67
    #pragma warning disable 67
    public event ShortcutHandler Shortcut;
    public event ThreadStart Closed;
    public event ThreadStart MouseEnter { add { openGLView.MouseEnter += value; } remove { openGLView.MouseEnter -= value; } }
    public event ThreadStart MouseLeave { add { openGLView.MouseLeave += value; } remove { openGLView.MouseLeave -= value; } }
    public event System.Action WakeUp { add { openGLView.WakeUp += value; } remove { openGLView.WakeUp -= value; } }
    #pragma warning restore 67
    string Window.Title { set { window.Title = value; } }
    /// <summary>
    /// Converts between SizeF and the window's CGSize limits without changing units.
    /// </summary>
    public SizeF MinimumSize { get { return new SizeF ((float)window.MinSize.Width, (float)window.MinSize.Height); } set { window.MinSize = new CoreGraphics.CGSize (value.Width, value.Height); } }
    public SizeF MaximumSize { get { return new SizeF ((float)window.MaxSize.Width, (float)window.MaxSize.Height); } set { window.MaxSize = new CoreGraphics.CGSize (value.Width, value.Height); } }
    public int LongPressMS => 500;
    /// <summary>
    /// The backing scale is only read on the main thread. Each main-thread read refreshes the
    /// cache, and other threads reuse the cached value. A non-main read before any main-thread read
    /// finds the cache still -1 and throws. Without Retina the factor is always 1.
    /// </summary>
    public float ScaleFactor
    {
        get {
            // caching optimization: our scale factor does not change
            if (openGLView.UseRetina) {
                if (NSThread.IsMain) {
                    _cachedscalefactor = (float)window.BackingScaleFactor;
                }
                if (_cachedscalefactor == -1) {
                    throw new InvalidOperationException ("ScaleFactor must be called from the UI thread first");
                }
                return _cachedscalefactor;
            } else {
                return 1f;
            }
        }
    }
	// --------------------------------------------------------
    public CursorType Cursor { set {
        // Only three cursor kinds are mapped; any other value throws.
        switch (value) {
            case CursorType.Default: NSCursor.ArrowCursor.Set(); break;
            case CursorType.Clickable: NSCursor.PointingHandCursor.Set(); break;
            case CursorType.TextInput: NSCursor.IBeamCursor.Set(); break;
            default: throw new InvalidOperationException ();
        }
    } }
    /// <summary>
    /// AppKit counts NSCursor hide and unhide calls, so each false needs a matching true.
    /// </summary>
    public bool ShowCursor { set { if (value) NSCursor.Unhide (); else NSCursor.Hide (); } }
    public PointF Location {
        get {
            // Uses the frame origin, which AppKit measures from the bottom-left of the main
            // screen.
            CoreGraphics.CGRect r = window.Frame;
            return new PointF ((float)r.X, (float)r.Y);
        }
        set {
            CoreGraphics.CGRect r = window.Frame;
            r.X = value.X;
            r.Y = value.Y;
            // SetFrame keeps the current size and redisplays the window.
            window.SetFrame (r, true);
        }
    }
    /// <summary>
    /// Reports visible in hidden mode and before the first BringToFront, even while the window is
    /// not yet on screen.
    /// </summary>
    public bool Visible => HiddenWindow.Enabled || _firstDisplay || window.IsVisible;
    public SizeF WindowSize {
        get {
            CoreGraphics.CGRect r = window.Frame;
            return new SizeF ((float)r.Width, (float)r.Height);
        }
        set {
            CoreGraphics.CGRect r = window.Frame;
            r.Width = value.Width;
            r.Height = value.Height;
            // Keeps the frame origin, so resizing grows or shrinks away from the bottom-left
            // corner.
            window.SetFrame (r, true);
        }
    }
    public SizeF RenderAreaSize {
        get {
            // View bounds are in points, not backing pixels.
            CoreGraphics.CGRect r = openGLView.Bounds;
            return new SizeF ((float)r.Width, (float)r.Height);
        }
    }
	
	// --------------------------------------------------------
	// --------------------------------------------------------
	
    public Padding
    Padding {
        get {
            // Recomputed lazily after a view resize or a backing change sets _paddingdirty.
            if (_paddingdirty) {
                _cachedpadding = _ComputePadding();
                _paddingdirty = false;
            }
            return _cachedpadding;
        }
    }

    private Padding _ComputePadding ()
    {
        if (window == null) return Padding.ZeroPadding;
        // There is no padding without a window, in full screen, or when the close button is
        // missing, hidden or detached.
        if ((window.StyleMask & NSWindowStyle.FullScreenWindow) != 0) return Padding.ZeroPadding;
        NSView r = window.StandardWindowButton (NSWindowButton.CloseButton);
        if (r == null || r.Hidden || r.Superview == null) return Padding.ZeroPadding;
        // Converting with a null view gives window coordinates with the origin at the bottom-left.
        // Example: frame height 800 and button minY 774, maxY 790 give top 10 and bottom 800 - 774
        // + 10 = 36, so Padding(36, 0, 0, 0).
        CoreGraphics.CGRect tl = r.Superview.ConvertRectToView (r.Frame, null);
        float wh = (float)window.Frame.Height;
        float top = wh - (float)tl.GetMaxY();
        float bottom = wh - (float)tl.GetMinY() + top;
        // A result of zero or less falls back to no padding.
        if (bottom <= 0) return Padding.ZeroPadding;
        return new Padding(bottom, 0, 0, 0);
    }

	// --------------------------------------------------------
	public void 
    SetDragDropHandlers (DragDropIsOkHandler isokhandler, DragDropEnterExitHandler enterexithandler, DragDropDroppedHandler droppedhandler)
	{
        dd_is_ok           = isokhandler;
        dd_enter_exit      = enterexithandler;
        dd_dropped         = droppedhandler;
        // Paths that arrived before any handlers existed are opened now, once. The field is
        // cleared so a later call does not replay them.
        if (_startupUrls != null) {
            OpenFiles (_startupUrls);
            _startupUrls = null;
        }
	}
    // --------------------------------------------------------
    public void 
    Init ()
    {
    }
    // --------------------------------------------------------
    // --------------------------------------------------------
    // --------------------------------------------------------

    public void
    ForceClose ()
    {
        // Marks termination so applicationShouldTerminate answers Now, then hands off to _exit
        // with status 0.
        _terminating = true;
        Console.Error.WriteLine ("Calling _exit");
        _exit (0);
    }
	
	// --------------------------------------------------------
    // --------------------------------------------------------
	
    public bool IsFullScreen {
        get {
            // in some versions of OSX 10.6, the window StyleMask is only applied some
            // time after ToggleFullScreen() returns
            if (OSInfo.VersionAtLeast(10, 7)) {
                // From 10.7 the style mask is authoritative. Older systems use the view's own
                // fullscreen flag, which FakeToggleFullScreen maintains.
                return (window.StyleMask & NSWindowStyle.FullScreenWindow) != 0;
            } else {
                return openGLView.IsInFullscreenMode;
            }
        }
    }

    public void FullScreen ()
    {
        if (HiddenWindow.ShouldRefuse ("FullScreen")) return;
        if (OSInfo.VersionAtLeast(10, 7)) {
            // ToggleFullScreen flips the state, so it is only called when not already full screen;
            // Restore uses the opposite test to leave full screen.
            if ((window.StyleMask & NSWindowStyle.FullScreenWindow) == 0) {
                window.ToggleFullScreen (this);
            }
        } else {
            if (!openGLView.IsInFullscreenMode) {
                openGLView.FakeToggleFullScreen (this);
            }
        }
    }

    public bool IsMaximized => window.IsZoomed;
    /// <summary>
    /// Hiding the whole application also counts as minimized.
    /// </summary>
    public bool IsMinimized => window.IsMiniaturized || ObjC.Runtime.NSApp.Hidden;

    public void Maximize ()
    {
        if (HiddenWindow.ShouldRefuse ("Maximize")) return;
        // Zoom also toggles, hence the IsZoomed check.
        if (!window.IsZoomed) {
            window.Zoom (this);
        }
    }
    public void Minimize ()
    {
        if (HiddenWindow.ShouldRefuse ("Minimize")) return;
        window.Miniaturize (this);
    }

    // --------------------------------------------------------

    public void Show ()
    {
        if (HiddenWindow.ShouldRefuse ("Show")) return;
        // Unhides the app and restores the Regular policy that MinimizeToTray or ShowHidden
        // removed, bringing back the Dock icon, before raising the window.
        ObjC.Runtime.NSApp.Unhide (this);
        ObjC.Runtime.NSApp.ActivationPolicy = NSApplicationActivationPolicy.Regular;
        BringToFront ();
    }
	
	public void Hide ()
	{
        // Hides the whole application, not only this window, and IsMinimized then reports true.
        ObjC.Runtime.NSApp.Hide (this);
	}

	public void ShowHidden ()
	{
        // The Prohibited policy keeps the app out of the Dock and menu bar while it renders
        // unseen.
        ObjC.Runtime.NSApp.ActivationPolicy = NSApplicationActivationPolicy.Prohibited;

        // 0,0 construct does not work reliably; we need the window to be "on the backing store" for compositing
        // & the only way to do that, apparently, is to order it onscreen - so we make it invisible with
        // alpha 0 and ignore mouse events
        window.AlphaValue = 0;
        window.IgnoresMouseEvents = true;
        window.OrderBack(this);

		Base.Log.WriteInfo ($"[broo/window] {HiddenWindow.ModeName}: rendering without showing the window");
        openGLView.SurfaceMayHaveChanged ("shown");
        // Renders once immediately, since no BringToFront runs on this path.
        _engine.ForceRender ();
	}

    public void Close () { Close(null); }

    /// <summary>
    /// Cleared by the first BringToFront that is not refused. Until then Visible reports true, and
    /// that call forces a render.
    /// </summary>
    bool _firstDisplay = true;

    public void MinimizeToTray ()
    {
        if (HiddenWindow.ShouldRefuse ("MinimizeToTray")) return;
        // Only the activation policy changes here; the window itself is not miniaturized.
        ObjC.Runtime.NSApp.ActivationPolicy = NSApplicationActivationPolicy.Prohibited;
    }
    public void Restore ()
    {
        if (HiddenWindow.ShouldRefuse ("Restore")) return;
        // Undoes each of minimize and full screen only if it is active, then returns the app to
        // the Regular policy.
        if (window.IsMiniaturized) {
            window.Deminiaturize (this);
        }
        if (OSInfo.VersionAtLeast(10, 7)) {
            if ((window.StyleMask & NSWindowStyle.FullScreenWindow) != 0) {
                window.ToggleFullScreen (this);
            }
        } else {
            if (openGLView.IsInFullscreenMode) {
                openGLView.FakeToggleFullScreen (this);
            }
        }
        ObjC.Runtime.NSApp.ActivationPolicy = NSApplicationActivationPolicy.Regular;
    }
	
	public void BringToFront ()
	{
        if (HiddenWindow.ShouldRefuse ("BringToFront")) return;
        // In no-focus mode, while the app is inactive, the window is placed behind others instead
        // of activating the app and taking focus.
        if (NoFocusWindow.Enabled && !ObjC.Runtime.NSApp.Active) {
            // mimic real NSWindow order back, but for some reason it is not doing this on macos 12
            window.OrderBack(this);
        } else {
            window.MakeKeyAndOrderFront (this);
            ObjC.Runtime.NSApp.ActivateIgnoringOtherApps (true);
        }
        // The view is told its surface may have changed on every call, but a render is forced on
        // the first display only.
        openGLView.SurfaceMayHaveChanged ("shown");
        if (_firstDisplay) {
            _firstDisplay = false;
            _engine.ForceRender ();
        }
	}

	public void SendToBack ()
	{
        // Unlike most commands, SendToBack and Hide do not consult HiddenWindow.ShouldRefuse.
        window.OrderBack(this);
	}
}
