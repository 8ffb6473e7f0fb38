/*
 * Acts as both the AppKit application delegate and the engine's window. Most rendering, input and
 * text-area calls pass straight through to openGLView. Menu clicks and the about, preferences,
 * help and close requests are posted onto the engine's DeviceTarget instead of running inside the
 * AppKit callback. Files and URLs handed over by the system go through the drag-and-drop handlers;
 * until SetDragDropHandlers installs them, the paths wait in _startupUrls and are replayed then.
 * The Engine setter must run before any menu, close or about callback fires, because those
 * callbacks dereference _engine.
 */
using System;

using AppKit;
using ObjCRuntime;
using Foundation;

using QuameRio.WebView;

namespace QuameRio;

using Base;

[Register("OpenGlWindow")]
public partial class OpenGlWindow : NSApplicationDelegate, Window, IWebViewSurfaceFactory, INSWindowDelegate, INativeTextAreaWindow
{
	/// <summary>
	/// Outlets are filled from the nib before AwakeFromNib runs. AddShortcut tolerates a missing
	/// controlsMenu, but most other members use openGLView and window without a null check.
	/// </summary>
	[Outlet]
	public BrooOpenGLView openGLView {
		get;
		set;
	}

	[Outlet]
	private NSMenu controlsMenu {
		get;
		set;
	}

	[Outlet]
	public BrooWindow window {
		get;
		set;
	}

    // --------------------------------------------------------
    [Export("awakeFromNib")]
    public override void AwakeFromNib ()
    {
        // Registers this object as the application delegate so the exported application selectors
        // below reach it: open files, reopen, terminate.
        ObjC.Runtime.NSApp.Delegate = this;
        // When started as a login item the app goes through MinimizeToTray, which sets the
        // Prohibited activation policy unless hidden mode refuses it, so it starts without a Dock
        // icon.
        if (OSXUtils.ApplicationHelper.WasLaunchedAtLogin) {
            MinimizeToTray ();
        }
        // Each view resize marks the cached Padding stale so the next Padding read recomputes it.
        // It then raises SizeChanged synchronously.
        openGLView.SizeChanged += () => {
            _paddingdirty = true;
            SizeChanged?.Invoke ();
        };
    }

    // --------------------------------------------------------
    // --------------------------------------------------------

    protected override void Dispose (bool disposing)
    {
        // The unlocked test skips the lock on repeat calls, and the second test inside the lock
        // stops two concurrent callers from disposing the outlets twice. Only the first call
        // reaches base.Dispose; later calls return early.
        if (_disposed) {
            return;
        }
        lock (_disposelock) {
            if (_disposed) {
                return;
            }

            if (openGLView != null) {
                openGLView.Dispose ();
            }

            if (window != null) {
                window.Dispose ();
            }

            if (controlsMenu != null) {
                controlsMenu.Dispose ();
            }

            _disposed = true;
        }

        base.Dispose (disposing);
    }

    // --------------------------------------------------------
    public object AddShortcut (string name, string key)
    {
        NSMenuItem menuitem = null;
        if (controlsMenu != null) {
            // The literal name "separator" produces a separator item instead of a clickable entry,
            // and key is ignored for it. A null name becomes an empty title.
            if (name == "separator") {
                menuitem = NSMenuItem.SeparatorItem;
            } else {
                if (name == null) {
                    name = "";
                }
                // The action selector routes clicks to MenuItemClicked. The item has no explicit
                // target, so AppKit sends the action along the responder chain, which includes the
                // application delegate.
                menuitem = new NSMenuItem (name, new Selector ("menuItemClicked:"), key);
                menuitem.Enabled = true;
            }
            controlsMenu.AddItem (menuitem);
        } else {
            Log.WriteDebug ("Could not generate controls menu.");
        }
        // Returns null when there is no menu. Callers hand the result back to RenameShortcut,
        // which needs a real NSMenuItem.
        return menuitem;
    }
    // --------------------------------------------------------
    public void 
    RenameShortcut (object shortcut, string name)
    {
        // Casts back the opaque handle from AddShortcut; any object other than an NSMenuItem
        // throws InvalidCastException.
        NSMenuItem nsmenuitem = (NSMenuItem)shortcut;
        nsmenuitem.Title = name;
    }
    // --------------------------------------------------------
    [Export("menuItemClicked:")]
    public void 
    MenuItemClicked (NSMenuItem item)
    {
        Log.WriteDebug ("MenuItemClicked {0}", item.Title);
        if (Shortcut != null) {
            // Shortcut is raised on the engine's DeviceTarget rather than in the AppKit callback.
            // The clicked item is passed along so subscribers can match it against the handle
            // AddShortcut returned.
            _engine.DeviceTarget.Post (() => Shortcut.Invoke (item));
        }
    }
    // --------------------------------------------------------
    [Export("validateMenuItem:")]
    public bool
    ValidateMenuItem (NSMenuItem menuItem)
    {
        // Every menu item stays enabled; AppKit asks this before showing each item.
        return true;
    }
    // --------------------------------------------------------
    public void SwapBuffers ()
    {
        // The frame-pacing members below only forward to the view and keep no state of their own
        // here.
        openGLView.Present ();
    }
    // --------------------------------------------------------
    public uint PrepareTargetFramebuffer (int width, int height)
    {
        return openGLView.PrepareTargetFramebuffer (width, height);
    }
    // --------------------------------------------------------
    public bool ReadyForFrame ()
    {
        return openGLView.ReadyForFrame ();
    }
    // --------------------------------------------------------
    public bool IsVblankReady => openGLView.IsVblankReady;
    // --------------------------------------------------------
    public double GetFrameTimestamp ()
    {
        return openGLView.GetFrameTimestamp();
    }
    // --------------------------------------------------------
    public void SetPreferredFramesPerSecond (int framerate)
    {
        openGLView.SetPreferredFramesPerSecond (framerate);
    }
    // --------------------------------------------------------
    public void ShowDirectoryChooser (string title_text, string start_path, DirectoryChooserDelegate dismissed)
    {
        // Configured to pick exactly one directory, with creating a new folder allowed.
        var p = new NSOpenPanel {
            CanChooseFiles = false,
            CanChooseDirectories = true,
            AllowsMultipleSelection = false,
            CanCreateDirectories = true
        };
        if (title_text != null) {
            p.Title = title_text;
        }
        if (start_path != null) {
            p.DirectoryUrl = NSUrl.FromFilename (start_path);
        }
        // RunModal blocks until the panel closes, so dismissed is called before this method
        // returns. It gets the first chosen path on the OK response (1), and null on cancel or an
        // empty selection.
        if (p.RunModal () == 1 && p.Urls.Length > 0) {
            dismissed (p.Urls[0].Path);
        } else {
            dismissed (null);
        }
    }
    // --------------------------------------------------------
    public float FontScaleFactor => 1.0f;
    /// <summary>
    /// Reading this goes through ScaleFactor, so it can throw if the first read with Retina enabled
    /// happens off the main thread.
    /// </summary>
    public float NativeScaleFactor => ScaleFactor;
    public IntPtr NativeHandle => IntPtr.Zero;
    public bool ColorSpaceAware => openGLView.ColorSpaceAware;
    public bool DeepColor => openGLView.DeepColor;

    // --------------------------------------------------------
    public bool 
    SetSecondContext()
    {
        return openGLView.SetSecondContext();
    }
	// --------------------------------------------------------
	public bool 
    UnsetSecondContext()
	{
        return openGLView.UnsetSecondContext();
	}
    // --------------------------------------------------------
    #pragma warning disable 67
    event KeyPressHandler Window.KeyPress { add { openGLView.KeyPressHandler += value; } remove { openGLView.KeyPressHandler -= value; } }
#pragma warning restore 67
    // --------------------------------------------------------
    public void
    SendKey (KeyEvent ev)
    {
        openGLView.SendKey (ev);
    }

    // --------------------------------------------------------
    public bool TextAreaSupported => true;

    public void ShowTextArea (RectangleF frame, RectangleF clip, string text, PointF? caretAt, TextAreaStyle style, TextAreaOptions options, ITextAreaCallbacks callbacks)
    {
        openGLView.ShowTextArea (frame, clip, text, caretAt, style, options, callbacks);
    }

    public void ChangeTextArea (RectangleF frame, RectangleF clip, bool visible, bool innerScroll)
    {
        openGLView.ChangeTextArea (frame, clip, visible, innerScroll);
    }

    public void EndTextArea (TextAreaEndReason reason)
    {
        openGLView.EndTextArea (reason);
    }

    public void HideTextArea ()
    {
        openGLView.HideTextArea ();
    }

    // --------------------------------------------------------
    [Export("windowShouldClose:")]
    public bool
    WindowShouldClose (NSObject sender)
    {
        return true;
    }
    // --------------------------------------------------------
    [Export("close:")]
    public void Close (NSObject sender)
    {
        // The whole close sequence runs on the engine's thread. The closing handler is called with
        // false and can veto. On approval the window is ordered out, Closed is raised, and then
        // ForceClose ends the process.
        _engine.DeviceTarget.Post (() => {
            bool success = true;
            if (_evclosing != null) success = _evclosing (false);
            if (success) {
                window.OrderOut (this); // immediately remove from view
                if (Closed != null) Closed ();
                ForceClose();
            }
        });
    }
    // --------------------------------------------------------
    [Export("terminate:")]
    public void Terminate (Foundation.NSObject sender)
    {
        // Goes through the same vetoable close path as the window's close command.
        Close ();
    }
    // --------------------------------------------------------
    [Export("application:openFile:")]
    public bool 
    ApplicationOpenFile (NSApplication sender, NSString filename)
    {
        // Single-file opens reuse OpenFiles, so they return false while no drag-drop handlers are
        // installed.
        return OpenFile ((string)filename);
    }
    // --------------------------------------------------------
    [Export("application:openFileWithoutUI:")]
    public bool 
    ApplicationOpenFileWithoutUI (NSApplication sender, NSString filename)
    {
        return OpenFile ((string)filename);
    }
    // --------------------------------------------------------
    private DragDropIsOkHandler dd_is_ok {
        set {
            // Each setter stores the same handler in the view's field and in this object's field.
            // Drops on the view and files opened through the app delegate therefore use one
            // handler set.
            openGLView._dd_is_ok = _dd_is_ok = value;
        }
    }
    private DragDropEnterExitHandler dd_enter_exit {
        set {
            openGLView._dd_enter_exit = _dd_enter_exit = value;
        }
    }
    private DragDropDroppedHandler dd_dropped {
        set {
            openGLView._dd_dropped = _dd_dropped = value;
        }
    }
	// --------------------------------------------------------
	[Export("application:openFiles:")]
	public void
	ApplicationOpenFiles(NSApplication sender, NSArray filenames)
	{
		string[] files = NSArray.StringArrayFromHandle(filenames.Handle);
		// When an is-ok handler exists and accepts the files, the window is shown and raised
		// first. The handler is then asked again inside OpenFiles.
		if(_dd_is_ok != null && _dd_is_ok(files))
		{
			Show();
			BringToFront();
		}
		// With no handlers installed yet, the paths are stored for later and AppKit is told the
		// open succeeded. Otherwise the reply reflects the result of OpenFiles.
		if (_dd_is_ok == null) {
            SaveOrHandleStartupURLs (files);
            ObjC.Runtime.NSApp.ReplyToOpenOrPrint (NSApplicationDelegateReply.Success);
		} else if (OpenFiles (files)) {
            ObjC.Runtime.NSApp.ReplyToOpenOrPrint (NSApplicationDelegateReply.Success);
		} else {
            ObjC.Runtime.NSApp.ReplyToOpenOrPrint (NSApplicationDelegateReply.Failure);
        }
    }
    // --------------------------------------------------------
    private bool OpenFile (string path)
    {
        return OpenFiles (new string[] { path });
    }
    // --------------------------------------------------------
    private bool OpenFiles (string[] paths)
    {
        // Returns false for null paths, a missing is-ok handler, a rejection, or a missing dropped
        // handler. On acceptance the enter-exit handler is called with true before the dropped
        // handler decides the result.
        if (paths == null) return false;

        bool acceptable = false;
        if (_dd_is_ok != null) {
            acceptable = _dd_is_ok (paths);
        }
        if (acceptable) {
            if (_dd_enter_exit != null) {
                _dd_enter_exit (true);
            }
            if (_dd_dropped != null) {
                return _dd_dropped (paths);
            }
        }

        return false;
    }
    // --------------------------------------------------------
    [Export("applicationShouldHandleReopen:hasVisibleWindows:")]
    public bool 
    ApplicationShouldHandleReopenHasVisibleWindows (NSApplication theApplication, bool flag)
    {
        // Reopening the app, such as clicking its Dock icon, shows and raises the window.
        // Returning false stops AppKit from doing its own reopen handling.
        Show();
        BringToFront();
        return false;
    }
    // --------------------------------------------------------
    public void SetAboutBoxHandler (System.Action handler)
    {
        // The Set*Handler methods only store the action. The matching menu selectors below post it
        // to the engine's DeviceTarget, and do nothing while it is null.
        AboutBoxShow = handler;
    }
    // --------------------------------------------------------
    [Export("orderFrontCustomAboutPanel:")]
    public void 
    OrderFrontCustomAboutPanel (NSObject sender)
    {
        if (AboutBoxShow != null) {
            _engine.DeviceTarget.Post (() => AboutBoxShow ());
        }
    }
    // --------------------------------------------------------
    public void SetPreferencesHandler (System.Action handler)
    {
        PreferencesShow = handler;
    }
    // --------------------------------------------------------
    [Export("showPreferencesPanel:")]
    public void 
    ShowPreferencesPanel (NSObject sender)
    {
        if (PreferencesShow != null) {
            _engine.DeviceTarget.Post (() => PreferencesShow ());
        }
    }
    // --------------------------------------------------------
    public void SetHelpHandler (System.Action handler)
    {
        HelpShow = handler;
    }
    // --------------------------------------------------------
    [Export("showHelp:")]
    public void 
    ShowHelp (NSObject sender)
    {
        if (HelpShow != null) {
            _engine.DeviceTarget.Post (() => HelpShow ());
        }
    }
    // --------------------------------------------------------
    private bool GetMainMonitorDpi (out int dpix, out int dpiy)
    {
        // Both outputs stay zero whenever false is returned.
        dpix = dpiy = 0;

        NSScreen display = NSScreen.MainScreen;
        if (display == null) return false;

        // NSScreenNumber in the device description is the CoreGraphics display id that the
        // CGDisplay calls below take.
        int displayid = (int)(NSNumber)display.DeviceDescription.ObjectForKey ((NSString)"NSScreenNumber");
        OSXUtils.ApplicationServices.CGSize size = OSXUtils.ApplicationServices.CGDisplayScreenSize (displayid);
        if (size.width == 0.0 && size.height == 0.0) {
            // can happen if we're using an AirPlay source, or in a VM.
            return false;
        }

        // CGDisplayScreenSize reports millimetres, so dividing by 25.4 gives inches. For example,
        // 2560 pixels across 600 mm is 2560 / 23.62, truncated to 108 dpi.
        dpix = (int)(OSXUtils.ApplicationServices.CGDisplayPixelsWide (displayid) / (size.width / 25.4));
        dpiy = (int)(OSXUtils.ApplicationServices.CGDisplayPixelsHigh (displayid) / (size.height / 25.4));
        return true;
    }

    private void SaveOrHandleStartupURLs (string[] urls)
    {
        Log.WriteInfo ("[url] SaveOrHandleStartupURLs");
        // With handlers present the paths open at once. Otherwise a copy is kept until
        // SetDragDropHandlers replays it, and a later call before that replaces the earlier batch.
        if (_dd_is_ok != null) {
            OpenFiles (urls);
        } else {
            _startupUrls = (string[]) urls.Clone();
        }
    }

    [Export("handleGetURLEvent:withReplyEvent:")]
    void HandleGetURLEvent (NSAppleEventDescriptor incomingEvent, NSAppleEventDescriptor replyEvent)
    {
        // Shows the window only once an engine is attached; Show itself can still refuse in hidden
        // mode.
        if (_engine != null) this.Show ();

        var kAEResult = "----";
        // Packs the four characters big-endian into an Apple Event keyword, first character in the
        // top byte. '-' is 0x2D, giving 0x2D2D2D2D, the direct-object parameter that carries the
        // URL.
        uint key = (uint)kAEResult[0]<<24 | (uint)kAEResult[1]<<16 | (uint)kAEResult[2]<<8 | kAEResult[3];
        var urlString = incomingEvent.ParamDescriptorForKeyword(key).StringValue;
        // Null or empty URL strings are dropped. A valid one goes through the same open-or-buffer
        // path as files.
        if (urlString != null && urlString != "") {
            SaveOrHandleStartupURLs(new string[] { urlString });
        }
    }
}
