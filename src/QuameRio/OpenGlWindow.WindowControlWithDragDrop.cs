/*
 * Connects the app's window abstraction to a Cocoa window, its OpenGL view and the application
 * menu. Most members forward straight to openGLView or window, while exported Objective-C
 * selectors turn window, application, menu and Apple-event callbacks into this class's events.
 * Callbacks that reach app code (menu items, closing, about/preferences/help, backing changes) are
 * posted to _engine.DeviceTarget, so Engine must be set before they fire. Files and URLs handed
 * over by the OS go through OpenFiles and the drag-drop handlers; URLs that arrive before
 * SetDragDropHandlers runs are kept in static _startupUrls and replayed once handlers exist.
 */
using AppKit;
using CoreFoundation;
using CoreGraphics;
using Foundation;
using Imagege;
using ObjC;
using ObjCRuntime;
using OSXUtils;
using Base;
using System;
using System.IO;
using static ObjC.Runtime;

namespace QuameRio
{
  [Register("OpenGlWindow")]
  public partial class OpenGlWindow: NSApplicationDelegate,Window,INSWindowDelegate
  {
    /// <summary>
    /// Runs the panel modally, so the caller blocks until it is dismissed; the callback runs
    /// synchronously with the first chosen path, or null on cancel or an empty selection.
    /// </summary>
    public void ShowDirectoryChooser(string title_text,string start_path,DirectoryChooserDelegate dismissed) {
      var panel=new NSOpenPanel { CanChooseFiles=false, CanChooseDirectories=true, AllowsMultipleSelection=false};
      panel.CanCreateDirectories=true;
      
      if(title_text!=null) {
        panel.Title=title_text;
      }
      
      if(start_path!=null) {
        panel.DirectoryUrl=NSUrl.FromFilename(start_path);
      }
      
      // RunModal returns a native integer, so both sides are cast to int before comparing with the
      // Ok button code.
      int res=(int)panel.RunModal();
      
      if(res==(int)NSPanelButtonType.Ok && panel.Urls.Length>0) {
        dismissed(panel.Urls[0].Path);
      }
      else {
        dismissed(null);
      }
      
    }
    
    #region Managed
    [Export("awakeFromNib")]
    public override void AwakeFromNib() {
      // Runs after the nib's outlets are connected; making this object the application delegate is
      // what routes the exported application: selectors below to it.
      NSApp.Delegate=this;
      
      if(ApplicationHelper.WasLaunchedAtLogin) {
        // A login launch starts with the Prohibited activation policy (no Dock icon or menu bar)
        // until Show or Restore sets Regular again.
        MinimizeToTray();
      }

      // The relay reads SizeChanged when the view fires, so handlers subscribed after nib loading
      // still receive view resizes.
      openGLView.SizeChanged+=() => { if(SizeChanged!=null) SizeChanged(); };
    }
      
    public event Action SizeChanged;
    public event System.Threading.ThreadStart LocationChanged;
    public event System.Threading.ThreadStart VisibleChanged;
	
  	public DeviceOrientation Orientation { 
  		get {
  		// Always reports no rotation.
  		return DeviceOrientation.Rotate_0;
  		}
  	}

    /// <summary>
    /// These events keep no handlers here; subscribing adds straight onto openGLView, so the outlet
    /// must be connected first.
    /// </summary>
    public event MouseClickHandler PrimaryMouseDown { add { openGLView.PrimaryMouseDown += value; } remove { openGLView.PrimaryMouseDown -= value; } }
    public event MouseClickHandler PrimaryMouseMove { add { openGLView.PrimaryMouseMove += value; } remove { openGLView.PrimaryMouseMove -= value; } }
    public event MouseClickHandler PrimaryMouseUp { add { openGLView.PrimaryMouseUp += value; } remove { openGLView.PrimaryMouseUp -= value; } }
    public event MouseClickHandler PrimaryMouseCancel { add { openGLView.PrimaryMouseCancel += value; } remove { openGLView.PrimaryMouseCancel -= value; } }
    public event MouseClickHandler SecondaryMouseClick { add { openGLView.SecondaryMouseClick += value; } remove { openGLView.SecondaryMouseClick -= value; } }
    public event MouseWheelHandler MouseWheel { add { openGLView.MouseWheel += value; } remove { openGLView.MouseWheel -= value; } }

    public event ForwardBackGestureHandler ForwardBackGesture { add { openGLView.ForwardBackGesture+=value; } remove { openGLView.ForwardBackGesture-=value; } }
    
    public void ProcessForwardBackGesture(
      WheelPhase? phase,
      double deltaX,
      bool isinverted,
      bool ispixels,
      bool fromtrackpad,
      EventDirection? direction,
      bool horizontalWasHandled
    ) {
      openGLView.ProcessForwardBackGesture(
        phase,
        deltaX,
        isinverted,
        ispixels,
        fromtrackpad,
        direction,
        horizontalWasHandled
      );
    }
    
    public event ShortcutHandler Shortcut;
    
    public event System.Threading.ThreadStart Closed;
    
    public event System.Threading.ThreadStart MouseEnter { add { openGLView.MouseEnter += value; } remove { openGLView.MouseEnter -= value; } }
    public event System.Threading.ThreadStart MouseLeave { add { openGLView.MouseLeave += value; } remove { openGLView.MouseLeave -= value; } }
    public event System.Action WakeUp { add{ openGLView.WakeUp+=value;} remove{ openGLView.WakeUp-=value;} }
    
    public int LongPressMS {
      // Fixed press duration of 500 ms.
      get { return 500; }
    }
    
    public DeviceClass DeviceClass {
      get {
        if(_isphone==null) {
          // Scans the arguments once for an exact "-phone" entry and caches the result in the
          // nullable field, so later reads skip the scan.
          _isphone=((System.Collections.Generic.IList<string>)CommandLine.Args).IndexOf("-phone")!=-1;
        }
      
        return _isphone.Value?DeviceClass.Phone:DeviceClass.Desktop;
      }
    }
    
    /// <summary>
    /// -1 means BackingScaleFactor has not yet been read on the main thread.
    /// </summary>
    float _cachedscalefactor=-1f;
    public float ScaleFactor {
      get {
        if(openGLView.UseRetina) {
          if(NSThread.IsMain) {
            // The backing scale is read only on the main thread; other threads get the last cached
            // value. Example: a main-thread read of 2.0 on a Retina screen lets a render thread
            // later get 2.0 without touching the window.
            _cachedscalefactor=(float)window.BackingScaleFactor;
          }
          
          if(_cachedscalefactor==-1f) {
            throw new InvalidOperationException("ScaleFactor must be called from the UI thread first");
          }
          
          return _cachedscalefactor;
        }
        
        // Without Retina support the view renders one pixel per point.
        return 1f;
      }
    }
    public float FontScaleFactor { get { return 1f; } }

    public float NativeScaleFactor {
      get {
        return ScaleFactor;
      }
    }
    
    /// <summary>
    /// No native handle is exposed; callers get zero.
    /// </summary>
    public IntPtr NativeHandle { get { return IntPtr.Zero; } }
    
    public bool ColorSpaceAware { get { return openGLView.ColorSpaceAware; } }
    public bool DeepColor { get { return openGLView.DeepColor; } }
    
    public bool SetSecondContext() {
      return openGLView.SetSecondContext();
    }
    
    public bool UnsetSecondContext() {
      return openGLView.UnsetSecondContext();
    }
    
    event KeyPressHandler QuameRio.Window.KeyPress { add { openGLView.KeyPressHandler+=value; } remove { openGLView.KeyPressHandler-=value; } }
    
    [Outlet("openGLView")]
    public ZendazoOpenGLView openGLView { get; set; }
    
    [Outlet("controlsMenu")]
    NSMenu controlsMenu { get; set; }
    
    [Outlet("window")]
    public ZendazoWindow window { get; set; }
    
    protected override void Dispose(bool disposing)
    {
      // Unlocked fast path; the check is repeated under the lock so only one caller disposes the
      // view, window and menu, and base.Dispose runs only for that caller.
      if (_disposed) {
        return; //Don't dispose twice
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
      base.Dispose(disposing);
    }
  	/// <summary>
  	/// Returns the created menu item as an opaque handle for RenameShortcut, or null when the
  	/// controls menu outlet is missing.
  	/// </summary>
  	public object AddShortcut (string name, string key) {
  		NSMenuItem item = null;
      if (controlsMenu != null) {
        if(name=="separator") {
          // The name "separator" adds a separator line instead of a clickable item; a null name
          // becomes an empty title.
          item=NSMenuItem.SeparatorItem;
        }
        else {
          // The item has no explicit target, so Cocoa sends menuItemClicked: along the responder
          // chain, where MenuItemClicked below handles it; key becomes the key equivalent.
          item = new NSMenuItem (name??String.Empty, new Selector ("menuItemClicked:"), key);
          item.Enabled = true;
        }
        controlsMenu.AddItem (item);
      } else {
        Log.WriteDebug ("Could not generate controls menu.");
      }
  		return item;
  	}

    public void RenameShortcut(object shortcut, string name) {
      ((NSMenuItem)shortcut).Title=name;
    }
    
  	[Export("menuItemClicked:")]
  	public void MenuItemClicked(NSMenuItem item) {
  		Log.WriteDebug("MenuItemClicked {0}", item.Title);
  		if(Shortcut!=null) {
  		  // Shortcut handlers run on the engine's device target, not inside the Cocoa menu
  		  // callback.
  		  _engine.DeviceTarget.Post(() => Shortcut(item));
  		}
  	}
  	
  	[Export("validateMenuItem:")]
  	public bool ValidateMenuItem(NSMenuItem menuItem) {
  	  // Every menu item is always enabled.
  	  return true;
  	}
  	
  	
    public void SwapBuffers() {
      // Presents the back buffer; the null-conditional skips the call while the view has no OpenGL
      // context.
      openGLView.OpenGLContext?.FlushBuffer();
    }
    
    public bool ReadyForFrame() { return openGLView.ReadyForFrame(); }
    
    public bool IsVblankReady { get { return openGLView.IsVblankReady; } }
    
    public double GetFrameTimestamp() { return openGLView.GetFrameTimestamp(); }
    public void SetPreferredFramesPerSecond(int framerate) {
      openGLView.SetPreferredFramesPerSecond(framerate);
    }

    public void SetStatusBarStyle(string style) {
    }
    
    /// <summary>
    /// Spinning is true for the whole call, so the view can tell it is being pumped from here.
    /// </summary>
    public void DrainEventLoopOrWait(double timeout) {
      openGLView.Spinning=true;
      ObjC.Runtime.SpinEventLoop();
      
      int executions=0;
      CFRunLoopExitReason part=CFRunLoopExitReason.TimedOut;
      // Each pass runs the main run loop with a zero timeout and returns after one source, so
      // pending sources are drained without blocking. Example: two pending sources give two
      // HandledSource results and executions becomes 2.
      do {
        part=CFRunLoop.Main.RunInMode(CFRunLoop.ModeDefault,0,true);
        if(part==CFRunLoopExitReason.HandledSource) {
          executions++;
        }
      } while(part==CFRunLoopExitReason.HandledSource);
      
      // Blocks only when nothing was pending and no vblank is ready, waiting up to timeout seconds
      // for the next source.
      if(executions==0 && !openGLView.IsVblankReady) {
        part=CFRunLoop.Main.RunInMode(CFRunLoop.ModeDefault,timeout,true);
      }
      openGLView.Spinning=false;
    }
    
    public void ObtainUiThreadScheduling() {
      // Raises the calling thread's priority and quality of service before the native scheduling
      // call.
      NSThread.Priority=1.0;
      NSThread.Current.QualityOfService=NSQualityOfService.UserInteractive;
      zalsabex_darwin_obtain_ui_thread_scheduling();
    }
    
    public Engine Engine {
      set {
        _engine=value;
        // The same engine is also handed to the view.
        openGLView.Engine=_engine;
      }
    }

    string Window.Title {
      set {
        window.Title = value;
      }
    }

    public SizeF MinimumSize {
      get {
        // Converts Cocoa's native float sizes to the single-precision SizeF used by callers.
        return new SizeF((float)window.MinSize.Width, (float)window.MinSize.Height);
      }
      set {
        window.MinSize = new CGSize(value.Width, value.Height);
      }
    }

    public SizeF MaximumSize {
      get {
        return new SizeF((float)window.MaxSize.Width, (float)window.MaxSize.Height);
      }
      set {
        window.MaxSize = new CGSize(value.Width, value.Height);
      }
    }

    public CursorType Cursor {
      set {
        switch(value) {
          case CursorType.Default:
            NSCursor.ArrowCursor.Set();
            break;
          case CursorType.Clickable:
            NSCursor.PointingHandCursor.Set();
            break;
          case CursorType.TextInput:
            NSCursor.IBeamCursor.Set();
            break;
          // Any cursor type besides these three throws.
          default:
            throw new InvalidOperationException();
        }
      }
    }

    public bool ShowCursor {
      set {
        // Cocoa counts hide and unhide calls, so each false needs a matching true before the
        // cursor reappears.
        if (value)
          NSCursor.Unhide ();
        else
          NSCursor.Hide ();
      }
    }

    public PointF Location {
      get {
        // Cocoa window frames are in screen coordinates with the origin at the window's
        // bottom-left corner and y growing upward.
        var frame = window.Frame;
        return new PointF ((float)frame.X, (float)frame.Y);
      }
      set {
        CGRect r = window.Frame;
        r.X = value.X;
        r.Y = value.Y;
        // Keeps the current size and moves the window, redrawing it at once.
        window.SetFrame (r, true);
      }
    }

    /// <summary>
    /// Reports visible until the first BringToFront, even if the window is not yet on screen.
    /// </summary>
    public bool Visible { get { return _firstDisplay || window.IsVisible; } }

    public SizeF WindowSize {
      get {
        return new SizeF ((float)window.Frame.Width, (float)window.Frame.Height);
      }
      set {
        CGRect r = window.Frame;
        r.Width = value.Width;
        r.Height = value.Height;
        window.SetFrame (r, true);
      }
    }

    public SizeF RenderAreaSize {
      get {
        // Uses the view's bounds, so the title bar and frame are not counted.
        var frame = openGLView.Bounds;
        return new SizeF ((float)frame.Width, (float)frame.Height);
      }
    }

    public Padding Padding { get { return new Padding(0,0,0,0); } }

    public void SetIsOkToCloseHandler (WindowClosingHandler handler) {
      _evclosing = handler;
    }
    
    /// <summary>
    /// Each setter stores the handler both here and in the view, so drops onto the view and open
    /// requests from the OS use the same handlers.
    /// </summary>
    DragDropIsOkHandler dd_is_ok { set { openGLView._dd_is_ok=_dd_is_ok=value; } }
    DragDropEnterExitHandler dd_enter_exit { set { openGLView._dd_enter_exit=_dd_enter_exit=value; } }
    DragDropDroppedHandler dd_dropped { set { openGLView._dd_dropped=_dd_dropped=value; } }
    
    public void SetDragDropHandlers (DragDropIsOkHandler isokhandler, DragDropEnterExitHandler enterexithandler, DragDropDroppedHandler droppedhandler) {
      dd_is_ok = isokhandler;
      dd_enter_exit = enterexithandler;
      dd_dropped = droppedhandler;
      
      // Stashed startup URLs are replayed once, after all three handlers are in place, then
      // cleared.
      if(_startupUrls!=null) {
        OpenFiles(_startupUrls);
        _startupUrls=null;
      }
    }
    
    public void Init() {
      
    }
    
    /// <summary>
    /// Only the given corner is tested; it counts as on the desktop when it lies inside any
    /// screen's visible frame, edges included.
    /// </summary>
    public bool IsRectangleOnDesktop(PointF upperleft,SizeF size) {
      var screens = NSScreen.Screens;
      foreach(var screen in screens) {
        var visframe = screen.VisibleFrame;
        if(upperleft.X>=visframe.Left && upperleft.X<=visframe.Right && upperleft.Y>=visframe.Top && upperleft.Y<=visframe.Bottom) {
          return true;
        }
      }
      return false;
    }
    
    public SizeF PrimaryScreenSize { 
      get {
        var screens = NSScreen.Screens;
        // The first screen in Cocoa's list is the one with the menu bar; VisibleFrame leaves out
        // the menu bar and Dock.
        var size = screens[0].VisibleFrame;
        return new SizeF((float)size.Size.Width,(float)size.Size.Height);
      }
    }
    
    public bool TouchscreenKeyboardIsShowing { get { return false; } set { } }
    
    public void FullScreen() {
      if(OSInfo.VersionAtLeast(10,7)) {
        // ToggleFullScreen flips the state, so it is called only when the window is not already
        // full screen; older systems use the view's own emulation.
        if((window.StyleMask&NSWindowStyle.FullScreenWindow)==0) {
          window.ToggleFullScreen(this);
        }
      }
      else {
        if(!openGLView.IsInFullscreenMode) {
          openGLView.FakeToggleFullScreen(this);
        }
      }
    }
    
    public void Maximize() { 
      if(!window.IsZoomed) {
        window.Zoom(this);
      }
    }
    
    public void Minimize() { 
      window.Miniaturize(this);
    }
    
    public void MinimizeToTray() {
      // Removes the Dock icon and menu bar; Show and Restore set the Regular policy back.
      NSApp.ActivationPolicy = NSApplicationActivationPolicy.Prohibited;
    }
    
    public void Restore() { 
      // Undoes minimizing, then leaves full screen by the same version split as FullScreen.
      if(window.IsMiniaturized) {
        window.Deminiaturize(this);
      }
      
      if(OSInfo.VersionAtLeast(10,7)) {
        if((window.StyleMask&NSWindowStyle.FullScreenWindow)!=0) {
          window.ToggleFullScreen(this);
        }
      }
      else {
        if(openGLView.IsInFullscreenMode) {
          openGLView.FakeToggleFullScreen(this);
        }
      }

      NSApp.ActivationPolicy = NSApplicationActivationPolicy.Regular;
    }
    
    public bool IsFullScreen {
      get{
        if(OSInfo.VersionAtLeast(10,7)) {
          return (window.StyleMask&NSWindowStyle.FullScreenWindow)!=0;
        }
        else {
          return openGLView.IsInFullscreenMode;
        }
      } 
    }
    
    public bool IsMaximized { get { return window.IsZoomed; } }
    
    /// <summary>
    /// An application-wide hide also counts as minimized.
    /// </summary>
    public bool IsMinimized { get { return window.IsMiniaturized || NSApp.Hidden; } }
    
    public void Show() { 
      NSApp.Unhide(this);
      NSApp.ActivationPolicy = NSApplicationActivationPolicy.Regular;
      BringToFront();
    }
    
    public void Hide() { NSApp.Hide(this); }

    public void Close() {
      // Takes the same path as the close: menu action.
      this.Close (null);
    }

    [Export ("close:")]
    public void Close(NSObject sender) { 
      // Posted to the engine: the closing handler, called with false, can cancel by returning
      // false; otherwise the window is ordered out, Closed is raised, and ForceClose ends the
      // process.
      _engine.DeviceTarget.Post(()=>{
        bool doclose=true;
        if(_evclosing!=null) {
          doclose=_evclosing(false);
        }
      
        if(doclose) {
          window.OrderOut(this);
          if(Closed!=null) {
            Closed();
          }
          ForceClose();
        }
      });
    }
    
    public void ForceClose() {
      // Set first so that an applicationShouldTerminate request arriving now replies Now instead
      // of starting another Close.
      _terminating=true;
      Console.Error.WriteLine("Calling _exit");
      _exit(0);
    }
    
    public void BringToFront() { 
      window.MakeKeyAndOrderFront(this);
      NSApp.ActivateIgnoringOtherApps(true);
      
      // The first time the window comes forward a render is forced, and Visible from then on
      // follows the real window state.
      if(_firstDisplay) {
        _firstDisplay=false;
        _engine.ForceRender();
      }
    }
    
    public void SendToBack() { window.OrderBack(this); }

    public void ShowTextInput(Color bg, Color fg, bool multiline, int maxchars, PointF p, SizeF s, string str, int relativefontsize, bool userinitiated, bool hasnext, bool hasprevious, SubmitWindowInputHandler cb, WindowInputHandler realtimecb) {
      //Convert "absolute font size" (estimations) to coordinate shifts and width adjustments
      if(relativefontsize!=-1) {
        if(relativefontsize==1) {
          p=new PointF(p.X,p.Y+2f);
          s=new SizeF(s.Width,s.Height-2f);
        }
        else if(relativefontsize==2) {
          p=new PointF(p.X+1f,p.Y+3f);
          s=new SizeF(s.Width-1f,s.Height-3f);
        }
      }
      openGLView.ShowInput(bg,fg,multiline,maxchars,p,s,str,relativefontsize,cb,realtimecb);
    }
    public void HideTextInput() { openGLView.UserHideInput(); }
    public void CommitTextInput() { openGLView.CommitInput(InputSubmitType.Normal); }
    public void ChangeTextInput(PointF? p, SizeF? s) { openGLView.ChangeInput(p,s); }
    
    public void ShowPasswordInput(Color bg, Color fg, int maxchars, PointF p, SizeF s, string str, int relativefontsize, bool userinitiated, bool hasnext, bool hasprevious, SubmitWindowInputHandler cb, WindowInputHandler realtimecb) {
      openGLView.ShowPasswordInput(bg,fg,maxchars,p,s,str,relativefontsize,cb,realtimecb);
    }
    public void HidePasswordInput() { openGLView.HidePasswordInput(); }
    public void CommitPasswordInput() { openGLView.CommitPasswordInput(InputSubmitType.Normal); }
    public void ChangePasswordInput(PointF? p, SizeF? s) { openGLView.ChangePasswordInput(p,s); }
    #endregion
    
    #region Events
    
    [Export ("windowDidDeminiaturize:")]
    public void WindowDidDeminiaturize(NSNotification notification) {
      // The display link stays paused while minimized and resumes when the window comes back.
      openGLView.ResumeDisplayLink();
      if(VisibleChanged!=null) VisibleChanged();
    }
    
    [Export ("windowDidMiniaturize:")]
    public void WindowDidMiniaturize(NSNotification notification) {
      openGLView.PauseDisplayLink();
      if(VisibleChanged!=null) VisibleChanged();
    }
    
    [Export ("windowDidMove:")]
    public void WindowDidMove(NSNotification notification) {
      if(LocationChanged!=null) LocationChanged();
    }
    
    [Export ("windowDidResize:")]
    public void WindowDidResize(NSNotification notification) {
    }
    
    [Export ("windowDidChangeBackingProperties:")]
    public void WindowDidChangeBackingProperties(NSNotification notification) {
      // Fires after a move between screens with a different backing scale; SizeChanged is raised
      // on the engine's device target.
      _engine.DeviceTarget.Post(()=>SizeChanged?.Invoke());
    }
    
    [Export ("windowDidChangeScreen:")]
    public void DidChangeScreen(NSNotification notification) {
      Log.WriteTrace($"windowDidChangeScreen: {notification.Object}");
      
      // The notification's object is the window whose screen changed; its new screen is passed to
      // the view.
      var screen = ((NSWindow)notification.Object).Screen;
      openGLView.DidChangeScreen(screen);
    }

    [Export ("windowShouldClose:")]
    public bool WindowShouldClose(NSObject sender) {
      return true;
    }
    
    [Export ("terminate:")]
    public void Terminate(NSObject sender){ 
      Close ();
    }
    
    [Export ("applicationDidFinishLaunching:")]
    public void ApplicationDidFinishLaunching(NSNotification aNotification) {
      
    }

    [Export ("applicationShouldTerminate:")]
    public override NSApplicationTerminateReply ApplicationShouldTerminate(NSApplication sender) {
      // The first terminate request is cancelled and routed through Close, which runs the closing
      // handler; once ForceClose has set _terminating, Cocoa may quit at once.
      if(_terminating) return NSApplicationTerminateReply.Now;
      Close ();
      return NSApplicationTerminateReply.Cancel;
	  }
	  
  	[Export ("applicationDidHide:")]
	  public void ApplicationDidHide(NSNotification aNotification) {
	    openGLView.PauseDisplayLink();
      if(VisibleChanged!=null) VisibleChanged();
	  }
	  
	  [Export ("applicationWillUnhide:")]
	  public void ApplicationWillUnhide(NSNotification aNotification) {
	    openGLView.ResumeDisplayLink();
      if(VisibleChanged!=null) VisibleChanged();
	  }
	  
	  [Export ("application:openFile:")]
	  public bool ApplicationOpenFile(NSApplication sender, NSString filename) {
	    // Open requests for a single file go through OpenFiles and return false while no drag-drop
	    // handlers exist.
	    return OpenFile(filename);
	  }
	  
	  [Export ("application:openFileWithoutUI:")]
	  public bool ApplicationOpenFileWithoutUI(NSApplication sender, NSString filename) {
	    return OpenFile(filename);
	  }
	  
	  [Export ("application:openFiles:")]
	  public void ApplicationOpenFiles(NSApplication sender, NSArray filenames) {
      string[] filenamestrings=NSArray.StringArrayFromHandle(filenames.Handle);
      
      //Bring into focus regardless of whether OpenFiles will be called later (which also activates window)
      if(_dd_is_ok!=null && _dd_is_ok(filenamestrings)) {
        Show();
        BringToFront();
      }
      
      // With no handlers yet the paths are stashed for later and success is reported at once;
      // Cocoa waits for ReplyToOpenOrPrint after openFiles.
      if(_dd_is_ok==null) {
        SaveOrHandleStartupURLs(filenamestrings);
        NSApp.ReplyToOpenOrPrint(NSApplicationDelegateReply.Success);
      }
      else if(OpenFiles(filenamestrings)) {
        NSApp.ReplyToOpenOrPrint(NSApplicationDelegateReply.Success);
      }
      else {
        NSApp.ReplyToOpenOrPrint(NSApplicationDelegateReply.Failure);
      }
	  }
	  
	  private bool OpenFile(string path) {
	    return OpenFiles(new string[]{path});
	  }
	  
	  /// <summary>
	  /// Treats opened files like a drop: the accept handler must say yes, then enter is signalled
	  /// with true and the dropped handler's result is returned. False for null paths, a rejection
	  /// or missing handlers.
	  /// </summary>
	  bool OpenFiles(string[] paths) {
      if(paths==null) return false;
	    bool is_ok=false;
      if(_dd_is_ok!=null) is_ok=_dd_is_ok(paths);

      if(is_ok) {
  	    if(_dd_enter_exit!=null) _dd_enter_exit(true);
        if(_dd_dropped!=null) {
          return _dd_dropped(paths);
        }
      }
      
      return false;
	  }

    [Export("applicationShouldHandleReopen:hasVisibleWindows:")]
    public bool ApplicationShouldHandleReopenHasVisibleWindows(NSApplication theApplication,bool flag) {  
      Show();
      BringToFront();
      
	    // Returning false stops Cocoa's own reopen handling, since the window was already shown
	    // here.
	    return false; //Returning true requests the default behavior
	  }
	  
	  #endregion
    #region AppMenu
    /// <summary>
    /// The about, preferences and help actions run their handlers on the engine's device target and
    /// are ignored while no handler is set.
    /// </summary>
    Action AboutBoxShow;
    public void SetAboutBoxHandler(Action handler) {
      AboutBoxShow=handler;
    }
    
    [Export("orderFrontCustomAboutPanel:")]
    public void OrderFrontCustomAboutPanel(NSObject sender) {
      if(AboutBoxShow!=null) _engine.DeviceTarget.Post(()=>AboutBoxShow());
    }
    
    Action PreferencesShow;
    public void SetPreferencesHandler(Action handler) {
      PreferencesShow=handler;
    }
    
    [Export("showPreferencesPanel:")]
    public void ShowPreferencesPanel(NSObject sender) {
      if(PreferencesShow!=null) _engine.DeviceTarget.Post(()=>PreferencesShow());
    }
    
    Action HelpShow;
    public void SetHelpHandler(Action handler) {
      HelpShow=handler;
    }
    
    [Export("showHelp:")]
    public void ShowHelp(NSObject sender) {
      if(HelpShow!=null) _engine.DeviceTarget.Post(()=>HelpShow());
    }

    #endregion
    #region Util

    //This is a backup mechanism for starting when there is no window to receive FilesDropped events late enough
    static string[] _startupUrls=null;

    bool GetMainMonitorDpi(out int dpix,out int dpiy) {
      // Both outputs are zero whenever false is returned.
      dpix=dpiy=0;
      
      NSScreen s = NSScreen.MainScreen;
      if(s==null) return false;
      
      // NSScreenNumber in the screen's device description is its Core Graphics display ID.
      int cgs=((NSNumber)s.DeviceDescription.ObjectForKey(new NSString("NSScreenNumber"))).Int32Value;
      
      ApplicationServices.CGSize size = ApplicationServices.CGDisplayScreenSize(cgs);

      if(size.width == 0 && size.height == 0) return false; //Unknown; keep defaults
      // Physical size is in millimetres; dividing by 25.4 gives inches. Example: 2560 pixels
      // across 602 mm is about 23.7 inches, giving 108 dpi.
      dpix = (int)(ApplicationServices.CGDisplayPixelsWide(cgs) / (size.width/25.4));
      dpiy = (int)(ApplicationServices.CGDisplayPixelsHigh(cgs) / (size.height/25.4));
      
      return true;
    }
    
    void SaveOrHandleStartupURLs(string[] urls) {
      Log.WriteInfo("[url] SaveOrHandleStartupURLs");
      // With handlers present the URLs are opened at once instead of stashed.
      if(_dd_is_ok!=null) {
        OpenFiles(urls);
        return;
      }
      
      // The array is cloned, so later changes by the caller do not reach the stash.
      _startupUrls=(string[])urls.Clone();
    }
    
    [Export("handleGetURLEvent:withReplyEvent:")]
    void HandleGetURLEvent(NSAppleEventDescriptor incomingEvent,NSAppleEventDescriptor replyEvent)
    {
      // Shown only once an engine exists, since BringToFront may force a render through it.
      if(_engine!=null) {
        Show();
      }
      
      //keyDirectObject == '----'
      const string keyString = "----";
      // Packs the four characters into one value with the first character in the highest byte, the
      // four-character-code form Apple event keywords use.
      uint key = ((uint)keyString[0]<<24|(uint)keyString[1]<<16|(uint)keyString[2]<<8|(uint)keyString[3]);
      NSAppleEventDescriptor cmd_desc=incomingEvent.ParamDescriptorForKeyword(key);
      
      string urlAsString=cmd_desc.StringValue;
      // A null or empty URL is ignored; anything else is opened now or stashed for startup.
      if(urlAsString!=null && urlAsString!="") {
        SaveOrHandleStartupURLs(new[]{urlAsString});
      }
    }
    #endregion
  }
}
