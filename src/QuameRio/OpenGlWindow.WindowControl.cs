/*
 * Implements the engine's window interface for a macOS application on top of a Cocoa window, an
 * OpenGL view and a controls menu wired in from the nib. Most input events and rendering calls are
 * forwarded straight to the view. Cocoa delegate callbacks, which arrive on the main thread, are
 * translated into engine events, and user handlers are usually posted to the engine's device
 * thread. Closing and termination all go through Close, which asks the closing handler and then
 * exits the process. File-open requests that arrive before drag-drop handlers are registered are
 * stored in _startupUrls and replayed once SetDragDropHandlers runs.
 */
using System;
using System.Threading;
using System.IO;
using System.Drawing;
using AppKit;
using CoreGraphics;
using CoreFoundation;
using CoreVideo;
using Foundation;
using ObjCRuntime;
using OSXUtils;
using Base;
using Runtime = ObjC.Runtime;

namespace QuameRio
{
	[Register("OpenGlWindow")]
	public partial class OpenGlWindow : NSApplicationDelegate, Window, INSWindowDelegate
	{
		/// <summary>
		/// Runs the panel modally, so the call blocks until the user dismisses it. The callback is
		/// invoked in every case: with the first chosen path when RunModal returns 1 and a URL was
		/// picked, and with null on cancel.
		/// </summary>
		public void ShowDirectoryChooser(string title_text, string start_path, DirectoryChooserDelegate dismissed)
		{
			var panel = new NSOpenPanel()
			{
				CanChooseFiles = false,
				CanChooseDirectories = true,
				AllowsMultipleSelection = false,
				CanCreateDirectories = true,
			};

			if (title_text != null)
				panel.Title = title_text;

			if (start_path != null)
				panel.DirectoryUrl = NSUrl.FromFilename(start_path);

			if (panel.RunModal() == 1 && panel.Urls.Length > 0)
				dismissed(panel.Urls[0].Path);
			else
				dismissed(null);
		}

		[Export("awakeFromNib")]
		public override void AwakeFromNib()
		{
			// Makes this object the application delegate, so that applicationShouldTerminate:,
			// open-file and hide/unhide callbacks reach the methods below.
			Runtime.NSApp.Delegate = this;
			
			if (ApplicationHelper.WasLaunchedAtLogin)
				MinimizeToTray();

			// Re-raises the view's size change as this object's event, reading SizeChanged each
			// time so handlers added later are still called.
			openGLView.SizeChanged += () =>
			{
				if (SizeChanged != null)
					SizeChanged();
			};
		}

		public event Action SizeChanged;
		public event ThreadStart LocationChanged;
		public event ThreadStart VisibleChanged;
		
		public DeviceOrientation Orientation => DeviceOrientation.Rotate_0;
		
		/// <summary>
		/// These events keep no storage of their own: handlers are attached directly to the view's
		/// events, and the view raises them.
		/// </summary>
		public event MouseClickHandler PrimaryMouseDown
		{
			add { openGLView.PrimaryMouseDown += value; }
			remove { openGLView.PrimaryMouseDown -= value; }
		}
		public event MouseClickHandler PrimaryMouseMove
		{
			add { openGLView.PrimaryMouseMove += value; }
			remove { openGLView.PrimaryMouseMove -= value; }
		}
		public event MouseClickHandler PrimaryMouseUp
		{
			add { openGLView.PrimaryMouseUp += value; }
			remove { openGLView.PrimaryMouseUp -= value; }
		}
		public event MouseClickHandler PrimaryMouseCancel
		{
			add { openGLView.PrimaryMouseCancel += value; }
			remove { openGLView.PrimaryMouseCancel -= value; }
		}
		public event MouseClickHandler SecondaryMouseClick
		{
			add { openGLView.SecondaryMouseClick += value; }
			remove { openGLView.SecondaryMouseClick -= value; }
		}
		public event MouseWheelHandler MouseWheel
		{
			add { openGLView.MouseWheel += value; }
			remove { openGLView.MouseWheel -= value; }
		}
		public event ForwardBackGestureHandler ForwardBackGesture
		{
			add { openGLView.ForwardBackGesture += value; }
			remove { openGLView.ForwardBackGesture -= value; }
		}
		
		public void ProcessForwardBackGesture(WheelPhase? phase, double deltaX, bool isinverted, bool ispixels, bool fromtrackpad, EventDirection? direction, bool horizontalWasHandled)
		{
			openGLView.ProcessForwardBackGesture(phase, deltaX, isinverted, ispixels, fromtrackpad, direction, horizontalWasHandled);
		}

		public event ShortcutHandler Shortcut;

		public event ThreadStart Closed;

		public event ThreadStart MouseEnter
		{
			add { openGLView.MouseEnter += value; }
			remove { openGLView.MouseEnter -= value; }
		}
		public event ThreadStart MouseLeave
		{
			add { openGLView.MouseLeave += value; }
			remove { openGLView.MouseLeave -= value; }
		}

		public event Action WakeUp
		{
			add { openGLView.WakeUp += value; }
			remove { openGLView.WakeUp -= value; }
		}

		public int LongPressMS => 500;

		/// <summary>
		/// Caches the command-line lookup on first read; null means not yet checked.
		/// </summary>
		bool? _isphone;
		public DeviceClass DeviceClass
		{
			get
			{
				if (!_isphone.HasValue)
				{
					// A "-phone" argument anywhere on the command line makes the window report
					// itself as a phone; otherwise it is a desktop.
					_isphone = (CommandLine.Args.IndexOf("-phone") != -1);
				}
				if (!_isphone.Value)
					return DeviceClass.Desktop;
				return DeviceClass.Phone;
			}
		}


		public float ScaleFactor
		{
			get
			{
				// Without retina backing the factor is always 1.
				if (openGLView.UseRetina)
				{
					// nsscreen shouldn't be called fromm other threads
					if (NSThread.IsMain)
						_cachedscalefactor = (float)window.BackingScaleFactor;
					// Off the main thread the last value read on the main thread is returned; -1
					// means no main-thread read has happened yet.
					if (_cachedscalefactor == -1)
						throw new InvalidOperationException("ScaleFactor must be called from the UI thread first");

					return _cachedscalefactor;
				}
				return 1;
			}
		}

		public float FontScaleFactor => 1;
		public float NativeScaleFactor => ScaleFactor;


		public IntPtr NativeHandle => IntPtr.Zero;

		public bool ColorSpaceAware => openGLView.ColorSpaceAware;
		public bool DeepColor => openGLView.DeepColor;

		public bool SetSecondContext()
		{
			return openGLView.SetSecondContext();
		}

		public bool UnsetSecondContext()
		{
			return openGLView.UnsetSecondContext();
		}

		#region IEngineTarget Implementation

		/// <summary>
		/// Explicit interface event, so key presses are subscribed only through the Window
		/// interface and go to the view's KeyPressHandler.
		/// </summary>
		event KeyPressHandler Window.KeyPress
		{
			add { openGLView.KeyPressHandler += value; }
			remove { openGLView.KeyPressHandler -= value; }
		}

		#endregion
		#region Designer Bound Fields

		[Outlet("openGLView")]
		public ZendazoOpenGLView openGLView { get; set; }
		[Outlet("controlsMenu")]
		NSMenu controlsMenu { get; set; }
		[Outlet("window")]
		public ZendazoWindow window { get; set; }

		#endregion

		protected override void Dispose(bool disposing)
		{
			// Double-checked: the unlocked test skips the lock on repeat calls, and the test under
			// the lock stops two threads from both disposing the outlets.
			if (_disposed)
				return;

			lock (_disposelock)
			{
				if (_disposed)
					return;

				if (openGLView != null)
					openGLView.Dispose();
				if (window != null)
					window.Dispose();
				if (controlsMenu != null)
					controlsMenu.Dispose();


				_disposed = true;
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Returns the menu item as an opaque handle that RenameShortcut later casts back, or null
		/// when the controls menu outlet is missing.
		/// </summary>
		public object AddShortcut(string name, string key)
		{
			NSMenuItem item = null;
			if (controlsMenu != null)
			{
				// The name "separator" yields a separator item instead of a clickable entry, and
				// key is ignored for it.
				if (name == "separator")
				{
					item = NSMenuItem.SeparatorItem;
				}
				else
				{
					if (name == null)
						name = "";
					// The selector routes clicks to MenuItemClicked, which raises Shortcut with
					// this item.
					item = new NSMenuItem(name, new Selector("menuItemClicked:"), key);
					item.Enabled = true;
				}
				controlsMenu.AddItem(item);
			}
			else
				Log.WriteDebug("Could not generate controls menu.");
			return item;
		}

		public void RenameShortcut(object shortcut, string name)
		{
			((NSMenuItem)shortcut).Title = name;
		}

		[Export("menuItemClicked:")]
		public void MenuItemClicked(NSMenuItem item)
		{
			Log.WriteDebug("MenuItemClicked {0}", item.Title);
			if (Shortcut != null)
            {
				// The handler runs on the engine's device thread, not the Cocoa main thread that
				// delivered the click.
				_engine.DeviceTarget.Post(()=> { Shortcut(item); } );
			}
		}
		[Export("validateMenuItem:")]
		public bool ValidateMenuItem(NSMenuItem menuItem)
		{
			return true;
		}

		public void SwapBuffers()
		{
			if (openGLView.OpenGLContext != null)
				openGLView.OpenGLContext.FlushBuffer();
		}

		public bool ReadyForFrame() { return openGLView.ReadyForFrame(); }
		public bool IsVblankReady => openGLView.IsVblankReady;
		public double GetFrameTimestamp() { return openGLView.GetFrameTimestamp(); }
		public void SetPreferredFramesPerSecond(int framerate)
		{
			openGLView.SetPreferredFramesPerSecond(framerate);
		}

		public void SetStatusBarStyle(string style)
		{

		}
		/// <summary>
		/// Sets the view's Spinning flag for the whole pump. First drains every ready source
		/// without waiting (timeout 0, return after one source) until a pass handles nothing. Only
		/// if that drained nothing and the view is not vblank-ready does it block for up to timeout
		/// seconds. For example, with two queued sources the loop runs three times, count is 2 and
		/// no wait happens.
		/// </summary>
		public void DrainEventLoopOrWait(double timeout)
		{
			openGLView.Spinning = true;
			Runtime.SpinEventLoop();
			int count = 0;
			CFRunLoopExitReason r;
			while ((r = CFRunLoop.Main.RunInMode(CFRunLoop.ModeDefault, 0, true)) == CFRunLoopExitReason.HandledSource)
			{
				count++;
			};
			if (count == 0)
			{
				if (!openGLView.IsVblankReady)
				{
					r = CFRunLoop.Main.RunInMode(CFRunLoop.ModeDefault, timeout, true);
				}
			}
			openGLView.Spinning = false;
		}

		/// <summary>
		/// Raises the current thread's priority and quality of service before the native scheduling
		/// call.
		/// </summary>
		public void ObtainUiThreadScheduling()
		{
			NSThread.Priority = 1;
			NSThread.Current.QualityOfService = NSQualityOfService.UserInteractive;
			zalsabex_darwin_obtain_ui_thread_scheduling();
		}
		/// <summary>
		/// Write-only; the view gets the same engine so both can post to its device thread.
		/// </summary>
		public Engine Engine { set { _engine = value; openGLView.Engine = _engine; } }
		#region Window


		string Window.Title { set { window.Title = value; } }

		public SizeF MinimumSize
		{
			get { return new SizeF((float)window.MinSize.Width, (float)window.MinSize.Height); }
			set { window.MinSize = new CGSize(value.Width, value.Height); }
		}

		public SizeF MaximumSize
		{
			get { return new SizeF((float)window.MaxSize.Width, (float)window.MaxSize.Height); }
			set { window.MaxSize = new CGSize(value.Width, value.Height); }
		}

		public CursorType Cursor
		{
			set
			{
				switch (value)
				{
					case CursorType.Default:
						NSCursor.ArrowCursor.Set();
						break;
					case CursorType.Clickable:
						NSCursor.PointingHandCursor.Set();
						break;
					case CursorType.TextInput:
						NSCursor.IBeamCursor.Set();
						break;
					default:
						throw new InvalidOperationException();
				}
			}
		}

		public bool ShowCursor
		{
			set
			{
				if (value)
					NSCursor.Unhide();
				else
					NSCursor.Hide();
			}
		}
		public PointF Location
		{
			get
			{
				var rect = window.Frame;
				return new PointF((float)rect.X, (float)rect.Y);
			}
			set
			{
				// Keeps the current size and moves only the frame origin.
				var rect = window.Frame;
				rect.X = value.X;
				rect.Y = value.Y;
				window.SetFrame(rect, true);
			}
		}
		/// <summary>
		/// Reports visible until the first BringToFront clears _firstDisplay, even if Cocoa says
		/// the window is not shown yet.
		/// </summary>
		public bool Visible => _firstDisplay || window.IsVisible;
		public SizeF WindowSize
		{
			get
			{
				return new SizeF((float)window.Frame.Width, (float)window.Frame.Height);
			}
			set
			{
				// Keeps the frame origin; as Cocoa's origin is the bottom-left corner, changing
				// the height moves the top edge.
				var rect = window.Frame;
				rect.Width = value.Width;
				rect.Height = value.Height;
				window.SetFrame(rect, true);
			}
		}
		public SizeF RenderAreaSize
		{
			get
			{
				var rect = this.openGLView.Bounds;
				return new SizeF((float)rect.Width, (float)rect.Height);
			}
		}
		public Padding Padding => new Padding(0, 0, 0, 0);


		public void SetIsOkToCloseHandler(WindowClosingHandler handler)
		{
			_evclosing = handler;
		}

		/// <summary>
		/// These setters store each handler both here and in the view, so drops on the view and
		/// file-open requests handled here use the same handlers.
		/// </summary>
		private DragDropIsOkHandler dd_is_ok	{ set { openGLView._dd_is_ok = _dd_is_ok = value; } }
		private DragDropEnterExitHandler dd_enter_exit { set { openGLView._dd_enter_exit = _dd_enter_exit = value; } }
		private DragDropDroppedHandler dd_dropped		{ set { openGLView._dd_dropped = _dd_dropped = value; } }

        public void SetDragDropHandlers(DragDropIsOkHandler isokhandler, DragDropEnterExitHandler enterexithandler, DragDropDroppedHandler droppedhandler)
		{
			dd_is_ok = isokhandler;
			dd_enter_exit = enterexithandler;
			dd_dropped = droppedhandler;
			// If application launched with files (user double clicked file to launch app)
			// and there is a drag drop dropped handler we can now open these for the client
			if (_startupUrls != null) 
			{
				OpenFiles(_startupUrls);
				_startupUrls = null;
			}
		}


		public void Init()
		{

		}

		/// <summary>
		/// Only the upper-left point is tested; it returns true as soon as any screen's visible
		/// frame contains it.
		/// </summary>
		public bool IsRectangleOnDesktop(PointF upperleft, SizeF size)
		{
			// In Cocoa, the y-axis origin is in the bottom-left.
			foreach (NSScreen screen in NSScreen.Screens)
			{
				var frame = screen.VisibleFrame;
				if (upperleft.X >= frame.Left
					&& upperleft.X <= frame.Right
					&& upperleft.Y >= frame.Top
					&& upperleft.Y <= frame.Bottom)
				{
					return true;
				}
			}
			return false;
		}

		public SizeF PrimaryScreenSize
		{
			get
			{
				// The first entry of NSScreen.Screens is used; its visible frame excludes the menu
				// bar and Dock.
				NSScreen mainScreen = NSScreen.Screens[0];
				var frame = mainScreen.VisibleFrame;
				return new SizeF((float)frame.Size.Width, (float)frame.Size.Height);
			}
		}


		public bool TouchscreenKeyboardIsShowing
		{
			get
			{
				return false;
			}
			set
			{

			}
		}

		public void FullScreen()
		{
			// From 10.7 the native full-screen toggle is used, and only when the style mask shows
			// the window is not already full screen; older systems use the view's own toggle.
			if (OSInfo.VersionAtLeast(10, 7))
			{
				if ((window.StyleMask & NSWindowStyle.FullScreenWindow) == 0)
					this.window.ToggleFullScreen(this);
			}
			else
			{
				if (openGLView.IsInFullscreenMode == false)
					openGLView.FakeToggleFullScreen(this);
			}
		}

		public void Maximize()
		{
			if (window.IsZoomed == false)
				window.Zoom(this);
		}

		public void Minimize()
		{
			window.Miniaturize(this);
		}

		public void MinimizeToTray()
		{
			// Prohibited activation policy removes the Dock icon; Restore and Show set it back to
			// Regular.
			Runtime.NSApp.ActivationPolicy = NSApplicationActivationPolicy.Prohibited;
		}

		/// <summary>
		/// Undoes Minimize, FullScreen and MinimizeToTray in turn, each only if it is in effect.
		/// </summary>
		public void Restore()
		{
			// Restore to normal window
			if (window.IsMiniaturized)
				window.Deminiaturize(this);
			if (OSInfo.VersionAtLeast(10, 7))
			{
				if ((window.StyleMask & NSWindowStyle.FullScreenWindow) != 0)
					this.window.ToggleFullScreen(this);
			}
			else
			{
				if (openGLView.IsInFullscreenMode)
					openGLView.FakeToggleFullScreen(this);
			}
			// Restore to reclaim dock icon
			Runtime.NSApp.ActivationPolicy = NSApplicationActivationPolicy.Regular;
		}

		public bool IsFullScreen
		{
			get
			{
				if (OSInfo.VersionAtLeast(10, 7))
				{
					return (window.StyleMask & NSWindowStyle.FullScreenWindow) != 0;
				}
				else
				{
					return openGLView.IsInFullscreenMode;
				}
			}
		}

		public bool IsMaximized => window.IsZoomed;

		/// <summary>
		/// Hiding the whole application also counts as minimized.
		/// </summary>
		public bool IsMinimized => window.IsMiniaturized || Runtime.NSApp.Hidden;

		public void Show()
		{
			Runtime.NSApp.Unhide(this);
			Runtime.NSApp.ActivationPolicy = NSApplicationActivationPolicy.Regular;
			BringToFront();
		}

		public void Hide()
		{
			Runtime.NSApp.Hide(this);
		}

		public void Close()
		{
			Close(null);
		}

		/// <summary>
		/// Posts to the engine thread. The closing handler, called with false, can veto; on
		/// approval the window is ordered out, Closed is raised and the process exits through
		/// ForceClose.
		/// </summary>
		[Export("close:")]
		public void Close(NSObject sender)
		{
            Engine engine = _engine;
            engine.DeviceTarget.Post(() =>
            {
				bool isok = true;
				if (_evclosing != null)
					isok = _evclosing(false);

				if (isok)
				{
					window.OrderOut(this);
					Closed?.Invoke();
					ForceClose();
				}
            });
        }

		public void ForceClose()
		{
            // Set before exiting so ApplicationShouldTerminate answers Now instead of starting
            // another Close.
            _terminating = true;
			Console.Error.WriteLine("Calling _exit");

            _exit(0);
        }



		public void BringToFront()
		{
			window.MakeKeyAndOrderFront(this);
			Runtime.NSApp.ActivateIgnoringOtherApps(true);
			// The first call also forces a render so the window has content when it first appears.
			if (_firstDisplay)
			{
				_firstDisplay = false;
				_engine.ForceRender();
			}
		}

		public void SendToBack()
		{
			window.OrderBack(this);
		}

		public void ShowTextInput(Color bg, Color fg, bool multiline, int maxchars, PointF p, SizeF s, string str, int relativefontsize, bool userinitiated, bool hasnext, bool hasprevious, SubmitWindowInputHandler cb, WindowInputHandler realtimecb)
		{
			// Nudges the field for relative font sizes 1 and 2; for example with size 2 a field at
			// (10,20) sized 100x30 becomes (11,23) sized 99x27. Other values, including -1, leave
			// it unchanged.
			if (relativefontsize != -1)
			{
				if (relativefontsize == 1)
				{
					p = new PointF(p.X, p.Y + 2);
					s = new SizeF(s.Width, s.Height - 2);
				}
				else if (relativefontsize == 2)
				{
					p = new PointF(p.X + 1, p.Y + 3);
					s = new SizeF(s.Width - 1, s.Height - 3);
				}
			}

			openGLView.ShowInput(bg, fg, multiline, maxchars, p, s, str, relativefontsize, cb, realtimecb);
		}

		public void HideTextInput()
		{
			openGLView.UserHideInput();
		}

		public void CommitTextInput()
		{
			openGLView.CommitInput(InputSubmitType.Normal);
		}

		public void ChangeTextInput(PointF? p, SizeF? s)
		{
			openGLView.ChangeInput(p, s);
		}

		public void ShowPasswordInput(Color bg, Color fg, int maxchars, PointF p, SizeF s, string str, int relativefontsize, bool userinitiated, bool hasnext, bool hasprevious, SubmitWindowInputHandler cb, WindowInputHandler realtimecb)
		{
			openGLView.ShowPasswordInput(bg, fg, maxchars, p, s, str, relativefontsize, cb, realtimecb);
		}

		public void HidePasswordInput()
		{
			openGLView.HidePasswordInput();
		}

		public void CommitPasswordInput()
		{
			openGLView.CommitPasswordInput(InputSubmitType.Normal);
		}

		public void ChangePasswordInput(PointF? p, SizeF? s)
		{
			openGLView.ChangePasswordInput(p, s);
		}
		#endregion

		#region NSApplicationDelegate

		[Export("windowDidDeminiaturize:")]
		public void WindowDidDeminiaturize(NSNotification notification)
		{
			// The display link is paused while minimized or hidden and resumed here; the paired
			// callbacks below do the same.
			openGLView.ResumeDisplayLink();
			if (VisibleChanged != null)
				VisibleChanged();
		}

		[Export("windowDidMiniaturize:")]
		public void WindowDidMiniaturize(NSNotification notification)
		{
			openGLView.PauseDisplayLink();
			if (VisibleChanged != null)
				VisibleChanged();
		}

		[Export("windowDidMove:")]
		public void WindowDidMove(NSNotification notification)
		{
			if (LocationChanged != null)
				LocationChanged();
		}

		[Export("windowDidResize:")]
		public void WindowDidResize(NSNotification notification)
		{
		}

		[Export("windowDidChangeBackingProperties:")]
		public void WindowDidChangeBackingProperties(NSNotification notification)
		{
			// A backing change alters the pixel size for the same window size, so SizeChanged is
			// raised on the engine thread.
			_engine.DeviceTarget.Post(() => {
				SizeChanged?.Invoke();
			});
		}

		[Export("windowDidChangeScreen:")]
		public void DidChangeScreen(NSNotification notification)
		{
			Log.WriteTrace($"windowDidChangeScreen: {notification.Object}");
			// The notification's object is taken to be the window, and its new screen is passed to
			// the view.
			openGLView.DidChangeScreen(((NSWindow)notification.Object).Screen);
		}

		[Export("windowShouldClose:")]
		public bool WindowShouldClose(NSObject sender)
		{
			return true;
		}

		/// <summary>
		/// The Terminate menu action goes through the same approval path as closing the window.
		/// </summary>
		[Export("terminate:")]
		public void Terminate(NSObject sender)
		{
			Close();
		}

		[Export("applicationDidFinishLaunching:")]
		public void ApplicationDidFinishLaunching(NSNotification aNotification)
		{
		}

		[Export("applicationShouldTerminate:")]
		public override NSApplicationTerminateReply ApplicationShouldTerminate(NSApplication sender)
		{
			// Termination requested from outside is cancelled and turned into Close; only after
			// ForceClose has set _terminating is it allowed right away.
			if (_terminating)
			{
				return NSApplicationTerminateReply.Now;
			}
			else
			{
				Close();
				return NSApplicationTerminateReply.Cancel;
			}
		}

		[Export("applicationDidHide:")]
		public void ApplicationDidHide(NSNotification aNotification)
		{
			openGLView.PauseDisplayLink();
			if (VisibleChanged != null)
				VisibleChanged();
		}

		[Export("applicationWillUnhide:")]
		public void ApplicationWillUnhide(NSNotification aNotification)
		{
			openGLView.ResumeDisplayLink();
			if (VisibleChanged != null)
				VisibleChanged();
		}

		[Export("application:openFile:")]
		public bool ApplicationOpenFile(NSApplication sender, NSString filename)
		{
			return OpenFile(filename);
		}

		[Export("application:openFileWithoutUI:")]
		public bool ApplicationOpenFileWithoutUI(NSApplication sender, NSString filename)
		{
			return OpenFile(filename);
		}

		[Export("application:openFiles:")]
		public void ApplicationOpenFiles(NSApplication sender, NSArray filenames)
		{
			// If the drop handler accepts the paths, the window is shown and brought forward
			// before they are opened.
			var urls = NSArray.StringArrayFromHandle(filenames.Handle);
			if (_dd_is_ok != null && _dd_is_ok.Invoke(urls))
			{
				Show();
				BringToFront();
			}

			// Can be called when launched indirectly by clicking a file
            if (_dd_is_ok == null)
            {
                SaveOrHandleStartupURLs(urls);
                Runtime.NSApp.ReplyToOpenOrPrint(NSApplicationDelegateReply.Success);
            }
            else if (OpenFiles(urls))
                Runtime.NSApp.ReplyToOpenOrPrint(NSApplicationDelegateReply.Success);
            else
                Runtime.NSApp.ReplyToOpenOrPrint(NSApplicationDelegateReply.Failure);
        }

		private bool OpenFile(string path)
		{
			return OpenFiles(new [] { path });
        }

		/// <summary>
		/// Returns false for null input or when no is-ok handler accepts the paths. On acceptance
		/// the enter handler is called with true, and the drop handler's result becomes the return
		/// value.
		/// </summary>
		private bool OpenFiles(string[] paths)
		{
			if (paths == null)
				return false;
			
			bool ok = false;
			if (_dd_is_ok != null)
			{
				ok = _dd_is_ok.Invoke(paths);
			}

			if (ok)
			{
                if (_dd_enter_exit != null)
                {
                    _dd_enter_exit.Invoke(true);
                }
                if (_dd_dropped != null)
					return _dd_dropped.Invoke(paths);
			}
			return false;
		}

		[Export("applicationShouldHandleReopen:hasVisibleWindows:")]
		public bool ApplicationShouldHandleReopenHasVisibleWindows(NSApplication theApplication, bool flag)
		{
			// Reactivating the app, for example from the Dock, always shows and raises the window;
			// returning false stops AppKit's default reopen handling.
			Show();
			BringToFront();
			return false;
		}

		void SaveOrHandleStartupURLs(string[] urls)
		{
			Base.Log.WriteInfo("[url] SaveOrHandleStartupURLs");
			// If application launched with files (user double clicked file to launch app) save for later
			if (_dd_is_ok == null)
				_startupUrls = (string[])urls.Clone();
			else
			{
				// If there is a drag drop dropped handler we can open these for the client now
				OpenFiles(urls);
			}
		}
		[Export("handleGetURLEvent:withReplyEvent:")]
		void HandleGetURLEvent(NSAppleEventDescriptor incomingEvent,
							   NSAppleEventDescriptor replyEvent)
		{
			// The window is shown only once an engine has been set.
			if (_engine != null)
			{
				Show();
			}
			const string keyDirectObject = "----";
			// Packs the four characters into one code, first character in the highest byte; each
			// '-' is 0x2D, giving 0x2D2D2D2D.
			uint keyDirectObjectNum = (((uint)keyDirectObject[0]) << 24) |
							(((uint)keyDirectObject[1]) << 16) |
							(((uint)keyDirectObject[2]) << 8) |
							((uint)keyDirectObject[3]);
			string _startupUrl = incomingEvent.ParamDescriptorForKeyword(keyDirectObjectNum).StringValue;
			// Null or empty URL strings are ignored.
			if (_startupUrl != null && _startupUrl != "")
			{
				SaveOrHandleStartupURLs(new string[] { _startupUrl });
			}
		}

		#endregion

		#region IEngineTarget Methods

		private bool GetMainMonitorDpi(out int dpix, out int dpiy)
		{
			// Outputs are zero whenever false is returned: no main screen, or a reported physical
			// size of 0 by 0.
			dpix = dpiy = 0;
			NSScreen screen = NSScreen.MainScreen;
			if (screen == null)
				return false;
			int vid = (int)(NSNumber)screen.DeviceDescription.ObjectForKey(new NSString("NSScreenNumber"));
			ApplicationServices.CGSize size = ApplicationServices.CGDisplayScreenSize(vid);
			if (size.width == 0 && size.height == 0)
				return false;
			// The display's physical size is in millimetres and 25.4 mm make an inch. A screen
			// 2560 pixels across and 597 mm wide is 23.5 inches, giving 108.9, which the cast
			// truncates to 108 dpi.
			dpix = (int)(ApplicationServices.CGDisplayPixelsWide(vid) / (size.width / 25.4));
			dpiy = (int)(ApplicationServices.CGDisplayPixelsHigh(vid) / (size.height / 25.4));
			return true;
		}

		#endregion
		#region NSApplicationDelegate
		private string[] _startupUrls = null;
		#endregion

		public void SetAboutBoxHandler(Action handler)
		{
			AboutBoxShow = handler;
		}

		[Export("orderFrontCustomAboutPanel:")]
		public void OrderFrontCustomAboutPanel(NSObject sender)
		{
			// The about, preferences and help actions do nothing until a handler is set; when set,
			// it runs on the engine thread.
			if (AboutBoxShow != null)
			{
				_engine.DeviceTarget.Post(() =>
				{
					AboutBoxShow();
				});
			}
		}

		public void SetPreferencesHandler(Action handler)
		{
			PreferencesShow = handler;
		}

		[Export("showPreferencesPanel:")]
		public void ShowPreferencesPanel(NSObject sender)
		{
			if (PreferencesShow != null)
			{
				_engine.DeviceTarget.Post(() =>
				{
					PreferencesShow();
				});
			}
		}

		public void SetHelpHandler(Action handler)
		{
			HelpShow = handler;
		}

		[Export("showHelp:")]
		public void ShowHelp(NSObject sender)
		{
			if (HelpShow != null)
			{
				_engine.DeviceTarget.Post(() =>
				{
					HelpShow();
				});
			}
		}
	}
}
