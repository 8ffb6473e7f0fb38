using System;
using Foundation;
using AppKit;
using ObjCRuntime;
using CoreGraphics;
using System.Collections.Generic;
using System.Threading;
using System.Diagnostics.CodeAnalysis;
using QuameRio.OpenGL;
using System.Runtime.InteropServices;
using Zalsabex;
using OSXUtils;

namespace QuameRio
{
	[Register("BrooOpenGLView")]
	public partial class BrooOpenGLView : NSView
	{
		public readonly bool UseRetina;

		private Engine _engine;

		// secondctx is a context sharing a share group with openGLContext.
		private NSOpenGLContext _secondctx;

		private static NSOpenGLPixelFormat _defaultPixelFormat = null;

		// kUTTypeData converted to a string that can be handled by .net
		static readonly string[] _draggedtypes = new string[] { "public.data" };	// Used at object creation.

		private readonly GlPresentPolicy _policy = new GlPresentPolicy(
			CommandLine.Get("glpresentlayer") != null && !HeadlessRender.Enabled,
			CommandLine.Get("noglpresentlayer") != null || HeadlessRender.Enabled);
		private MacLayerPresenter _presenter;

		private readonly List<NSObject> _observers = new List<NSObject>();
		private NSObject _wakeObserver;

		// Attaching a context to the window's drawable can run before the window is ready,
		// so the attach is retried on a later run-loop turn by a timer.
		private bool _attachRetryPending;
		private bool _engineStartedOnLayer;

		// Set up in AwakeFromNib
		private NSTextInputContext _textInputContext;
		private CoreVideo.CVDisplayLink _cvDisplayLink;
		private int _vblankCount;
		private NSEvent _vblankWakeEvent;
		// Pending vblanks at which the main thread is reported to have fallen behind
		private const int MissedFrameLogThreshold = 5;

		#region Engine management
		public Engine Engine
		{
			set { _engine = value; }
		}

		private System.Diagnostics.Stopwatch mousewheelstopwatch = new System.Diagnostics.Stopwatch();
		#endregion

        // Tracking area added to view on resize.
        internal NSTrackingArea _trackingArea;

		// TRUE if we must resize the window from its bottom right corner.
		private bool resize;
		private bool forcerightclick;

		// Tracks the dominant scroll axis for the current gesture so the event can be
		// reported as vertical or horizontal.
		private EventDirection _currentWheelDirection;
		// Horizontal navigation gesture state.
		private double _navGestureAccumX;

		public bool UnsetSecondContext()
		{
			NSOpenGLContext.ClearCurrentContext();
			return true;
		}

		public NSOpenGLContext OpenGLContext { get; private set; }

		public bool ColorSpaceAware { get; private set; }
		public bool DeepColor { get; private set; }

		#region interface Action Events
		// Nothing raises this; kept add/remove-only.
		public event System.Action WakeUp { add { } remove { } }
		public event System.Action SizeChanged;
		public event MouseClickHandler PrimaryMouseDown;
		public event MouseClickHandler PrimaryMouseMove;
		public event MouseClickHandler PrimaryMouseUp;
		public event MouseClickHandler PrimaryMouseCancel;
		public event MouseClickHandler SecondaryMouseClick;
		public event MouseWheelHandler MouseWheel;
		public event ThreadStart MouseEnter;
		public event ThreadStart MouseLeave;
		public event KeyPressHandler KeyPressHandler;
		public event ForwardBackGestureHandler ForwardBackGesture;
		#endregion

		#region public instance methods - secondOpenGLContext
		public bool SetSecondContext()
		{
			lock (this)
			{
				_secondctx.MakeCurrentContext();
			}
			return true;
		}
		#endregion

		#region inline textfield handling
		[Connect("_textField")]
		public EldelinTextField _textField { get; set; }

		[Connect("_secureTextField")]
		public EldelinSecureTextField _secureTextField { get; set; }

		public bool AreAnyTextFieldsVisible =>
			(_textField != null && _textField.Superview != null) ||
			(_secureTextField != null && _secureTextField.Superview != null);
		bool _multiline;
		SubmitWindowInputHandler _cb;
		WindowInputHandler _rtcb;
		SubmitWindowInputHandler _passwordcb;
		WindowInputHandler _passwordrtcb;
		#endregion

		#region inline textarea

		[DllImport("/System/Library/Frameworks/ApplicationServices.framework/Frameworks/CoreGraphics.framework/CoreGraphics")]
		private static extern nint CGDisplayCapture(uint displayID);

		[DllImport("/System/Library/Frameworks/ApplicationServices.framework/Frameworks/CoreGraphics.framework/CoreGraphics")]
		private static extern nint CGDisplayRelease(uint displayID);

		[DllImport("/System/Library/Frameworks/ApplicationServices.framework/Frameworks/CoreGraphics.framework/CoreGraphics")]
		private static extern uint CGDisplayIDToOpenGLDisplayMask(uint displayID);

		// Drag-and-drop callbacks.
		public DragDropIsOkHandler _dd_is_ok;
		public DragDropEnterExitHandler _dd_enter_exit;
		public DragDropDroppedHandler _dd_dropped;

		bool _spinning;
		Queue<System.Action> _eventqueue = new Queue<System.Action>();

		BrooTextAreaClipView _taClip;
		BrooTextAreaScrollView _taScroll;
		BrooTextAreaView _taText;
		BrooTextAreaDelegate _taDelegate;
		ITextAreaCallbacks _taCallbacks;
		int _taMaxChars;

		public bool Spinning
		{
			get { return _spinning; }
			set
			{
				// Turning spinning on first runs everything queued while it was off, in arrival
				// order, before new events run directly.
				if (value && !_spinning)
				{
					while (_eventqueue.Count > 0)
					{
						_eventqueue.Dequeue()();
					}
				}

				_spinning = value;
			}
		}

		/// <summary>
		/// Callbacks into the engine run now only while spinning; otherwise they wait in the queue
		/// for Spinning to be set.
		/// </summary>
		void _ProcessEvent(System.Action o)
		{
			if (_spinning)
			{
				o();
				return;
			}
			_eventqueue.Enqueue(o);
		}

		void TextAreaCreate()
		{
			if (_taText != null) return;
			_taClip = new BrooTextAreaClipView(CGRect.Empty) { WantsLayer = true };
			_taClip.Layer.MasksToBounds = true;
			_taClip.AutoresizingMask = NSViewResizingMask.MinYMargin;
			_taScroll = new BrooTextAreaScrollView(CGRect.Empty) {
				EdgeTarget = this, HasVerticalScroller = true, HasHorizontalScroller = false,
				AutohidesScrollers = true, ScrollerStyle = NSScrollerStyle.Overlay,
				BorderType = NSBorderType.NoBorder, DrawsBackground = false
			};
			_taText = new BrooTextAreaView(CGRect.Empty) {
				VerticallyResizable = true, HorizontallyResizable = false,
				AutoresizingMask = NSViewResizingMask.WidthSizable,
				MaxSize = new CGSize(nfloat.MaxValue, nfloat.MaxValue),
				RichText = false, ImportsGraphics = false, AllowsImageEditing = false,
				AllowsUndo = true, DrawsBackground = false
			};
			_taText.TextContainer.WidthTracksTextView = false;
			_taText.TextContainer.LineFragmentPadding = 0;
			_taText.TextContainer.Size = new CGSize(0, nfloat.MaxValue);
			_taDelegate = new BrooTextAreaDelegate(this);
			_taText.Delegate = _taDelegate;
			_taScroll.DocumentView = _taText;
			_taClip.AddSubview(_taScroll);
			// Scrolling moves the caret, so the selection is reported as it happens.
			_taScroll.ContentView.PostsBoundsChangedNotifications = true;
			NSNotificationCenter.DefaultCenter.AddObserver(NSView.BoundsChangedNotification,
				n => TextAreaSelectionChanged(scrolled: true), _taScroll.ContentView);
		}

		static NSColor TextAreaColor(Color c) =>
			NSColor.FromDeviceRgba(c.R / 255f, c.G / 255f, c.B / 255f, c.A / 255f);

		static readonly Dictionary<string, string> _taFontNames = new Dictionary<string, string>();

		// The font named by a theme resource: the style names a file, not the face inside
		// it, so the face is asked of the file once, and the file is registered for this
		// process so the named font can be found and rendered.
		static string TextAreaFontName(string file)
		{
			if (file == null) return null;
			string name;
			if (_taFontNames.TryGetValue(file, out name)) return name;
			var path = Zalsabex.AppEnvironment.PathForResource(file, false);
			// A missing file is cached as null, so the lookup is not repeated.
			if (path == null) return _taFontNames[file] = null;
			var url = NSUrl.FromFilename(path);
			CoreText.CTFontManager.RegisterFontsForUrl(url, CoreText.CTFontManagerScope.Process);
			var fonts = CoreText.CTFontManager.GetFonts(url);
			// The first face in the file is taken; the size given here does not affect the name.
			name = (fonts == null || fonts.Length == 0) ? null : new CoreText.CTFont(fonts[0], 12).PostScriptName;
			return _taFontNames[file] = name;
		}

		public void ShowTextArea(RectangleF frame, RectangleF clip, string text, PointF? caretAt,
			TextAreaStyle style, TextAreaOptions options, ITextAreaCallbacks callbacks)
		{
			TextAreaCreate();
			// Cleared during setup so the changes made here are not reported to the previous
			// field's callbacks; set again near the end.
			_taCallbacks = null;
			_taMaxChars = options.MaxChars;
			// The modified return either submits or inserts a newline, as the options ask.
			_taText.ModReturn = options.SubmitOnModEnter
				? new System.Action(() => TextAreaReportEnd(TextAreaEndReason.Submit, true))
				: new System.Action(() => _taText.InsertText(new NSString("\n"), _taText.SelectedRange));
			// A non-positive font size falls back to 14.
			var size = style.FontSize > 0 ? style.FontSize : 14;
			var face = TextAreaFontName(style.FontFile);
			// Falls back from the theme face to Arial, then to the system font.
			_taText.Font = (face != null ? NSFont.FromFontName(face, size) : null)
				?? NSFont.FromFontName("Arial", size) ?? NSFont.SystemFontOfSize(size);
			_taText.DefaultParagraphStyle = new NSMutableParagraphStyle { LineSpacing = style.LineSpacing };
			_taText.InsetLeft = Math.Max(0, style.Inset.Left);
			_taText.InsetRight = Math.Max(0, style.Inset.Right);
			_taText.TextColor = TextAreaColor(style.Text);
			_taText.InsertionPointColor = TextAreaColor(style.Text);
			_taText.ContinuousSpellCheckingEnabled = options.SpellCheck;
			_taText.AutomaticSpellingCorrectionEnabled = options.SpellCheck && NSSpellChecker.IsAutomaticSpellingCorrectionEnabled;
			if (!options.KeepText) _taText.Value = text ?? "";
			// Applies the paragraph style to existing text too, since the default style only
			// covers newly typed text.
			_taText.TextStorage.AddAttribute(NSStringAttributeKey.ParagraphStyle,
				_taText.DefaultParagraphStyle, new NSRange(0, _taText.Value.Length));
			// Every field gets its own history.
			if (_taClip.Superview == null) _taDelegate.Undo.RemoveAllActions();
			TextAreaSetFrame(frame, clip, visible: !clip.IsEmpty);
			if (_taClip.Superview == null) AddSubview(_taClip);
			Window?.MakeFirstResponder(_taText);
			if (!options.KeepText && options.SelectionStart >= 0)
			{
				// Example: selection start 50 on text of length 20 puts the selection at 20 with
				// length zero.
				var at = (int)Math.Min(options.SelectionStart, _taText.Value.Length);
				_taText.SelectedRange = new NSRange(at, Math.Min(options.SelectionLength, _taText.Value.Length - at));
			}
			else if (!options.KeepText)
			{
				_taText.SelectedRange = new NSRange(TextAreaCaretIndex(caretAt), 0);
			}
			_taCallbacks = callbacks;
			// A retained field's text may differ from what the caller describes: report it as an edit would.
			if (options.KeepText && _taText.Value != text) TextAreaChanged();
			else TextAreaReportHeight();
			TextAreaSelectionChanged();
		}

		void TextAreaSetFrame(RectangleF frame, RectangleF clip, bool visible)
		{
			// Clip unspecified means the field's whole frame.
			if (clip.IsAll) clip = frame;
			if (!visible) clip = new RectangleF(frame.X, frame.Y, 0, 0); // Superview hides the rest
			// The y is flipped from the engine's top-left origin to the view's bottom-left origin.
			_taClip.Frame = new CGRect(clip.X, Frame.Size.Height - clip.Y - clip.Height, clip.Width, clip.Height);
			// The scroll view sits inside the clip, so it is placed relative to the clip's origin.
			_taScroll.Frame = new CGRect(frame.X - clip.X, frame.Y - clip.Y, frame.Width, frame.Height);
			// Insets are part of the line width.
			var cont = _taScroll.ContentSize;
			// Never narrower than one point, even when the insets exceed the content width.
			_taText.TextContainer.Size = new CGSize(NMath.Max(1, cont.Width - _taText.InsetLeft - _taText.InsetRight),
				nfloat.MaxValue);
			_taText.MinSize = new CGSize(0, cont.Height);
			_taText.LayoutManager.EnsureLayoutForTextContainer(_taText.TextContainer);
			var used = _taText.LayoutManager.GetUsedRect(_taText.TextContainer);
			// At least as tall as the visible area, and taller when the text needs it.
			_taText.SetFrameSize(new CGSize(cont.Width, NMath.Max(cont.Height, used.Height)));
		}

		// Where a tap asked for, or the end of the text when none did.
		nint TextAreaCaretIndex(PointF? at)
		{
			var end = _taText.Value.Length;
			if (!at.HasValue) return end;
			_taText.LayoutManager.EnsureLayoutForTextContainer(_taText.TextContainer);
			var pt = _taText.ConvertPointFromView(new CGPoint(at.Value.X, Frame.Size.Height - at.Value.Y), this);
			// Clamped so a point past the text gives the end of the text.
			return (nint)Math.Min(_taText.CharacterIndex(pt), (ulong)end);
		}

		public void ChangeTextArea(RectangleF frame, RectangleF clip, bool visible, bool innerScroll)
		{
			if (_taClip?.Superview == null) return;
			// Measured before the frame is set, so only a width change reports a new height.
			bool widthChanged = _taScroll.Frame.Width != frame.Width;
			TextAreaSetFrame(frame, clip, visible);
			if (widthChanged) TextAreaReportHeight();
			TextAreaSelectionChanged();
		}

		public void EndTextArea(TextAreaEndReason reason)
		{
			TextAreaRemove(restoreFocus: true);
		}
		public void HideTextArea() => TextAreaRemove(restoreFocus: true);

		void TextAreaRemove(bool restoreFocus)
		{
			_taCallbacks = null;
			if (_taClip?.Superview == null) return;
			_taText.UnmarkText();
			_taClip.RemoveFromSuperview();
			// Not when changing hands: the new field is about to be the responder.
			if (restoreFocus) Window?.MakeFirstResponder(this);
		}

		internal void TextAreaChanged()
		{
			var cb = _taCallbacks;
			if (cb == null) return;
			var now = _taText.Value;
			_ProcessEvent(() => cb.TextChanged(now));
			TextAreaReportHeight();
		}

		void TextAreaReportHeight()
		{
			var cb = _taCallbacks;
			if (cb == null) return;
			_taText.LayoutManager.EnsureLayoutForTextContainer(_taText.TextContainer);
			var h = (float)_taText.LayoutManager.GetUsedRect(_taText.TextContainer).Height;
			_ProcessEvent(() => cb.ContentHeightChanged(h));
		}
		internal void TextAreaSelectionChanged(bool scrolled = false)
		{
			var cb = _taCallbacks;
			if (cb == null || Window == null) return;
			var sel = _taText.SelectedRange;
			RectangleF caret(nint index)
			{
				NSRange actual = default;
				// Screen space to window space; then into the view's own space, flipped.
				var r = ConvertRectFromView(Window.ConvertRectFromScreen(
					_taText.GetFirstRect(new NSRange(index, 0), ref actual)), null);
				// Flipped to the engine's top-left origin.
				return new RectangleF((float)r.X, (float)(Frame.Size.Height - r.Y - r.Height),
					(float)r.Width, (float)r.Height);
			}
			var caretAt = caret(sel.Location + sel.Length);
			var startCaret = caret((nint)sel.Location);
			var scrollY = (float)_taScroll.ContentView.Bounds.Y;
			_ProcessEvent(() => cb.SelectionChanged((int)sel.Location, (int)sel.Length, caretAt, startCaret, scrollY, scrolled));
		}
		internal void TextAreaReportEnd(TextAreaEndReason reason, bool restoreFocus)
		{
			var cb = _taCallbacks;
			if (cb == null) return;
			// A cancel returns null text instead of the field's contents.
			var text = reason == TextAreaEndReason.Cancel ? null : _taText.Value;
			// Removed before the callback is queued, so the callback sees the field already gone.
			TextAreaRemove(restoreFocus);
			_ProcessEvent(() => cb.Ended(text, reason));
		}

		internal bool TextAreaCommand(Selector sel)
		{
			switch (sel.Name)
			{
				// Escape and tab end the field from inside its own editor.
				case "cancelOperation:":
					TextAreaReportEnd(TextAreaEndReason.Cancel, true);
					return true;
				case "insertTab:":
				case "insertTabIgnoringFieldEditor:":
					TextAreaReportEnd(TextAreaEndReason.Tab, true);
					return true;
				case "insertBacktab:":
					TextAreaReportEnd(TextAreaEndReason.ReverseTab, true);
					return true;
				case "insertLineBreak:":
					_taText.InsertText(new NSString("\n"), _taText.SelectedRange);
					return true;
				default: return false;
			}
		}

		internal bool TextAreaShouldChange(NSRange range, string replacement)
		{
			// Undo and redo pass through here, and are exempt of the cap.
			if (replacement == null || _taDelegate.Undo.IsUndoing || _taDelegate.Undo.IsRedoing) return true;
			var insert = TextAreaLogic.TextToInsert(_taText.Value.Length, (int)range.Length,
				replacement, _taMaxChars, _taText.SettingMarkedText,
				isUserChange: range.Length > 0 && !_taText.HasMarkedText);
			// A null result lets the editor apply the change as it is.
			if (insert == null) return true;
			if (insert.Length > 0)
			{
				// Breaks coalescing on both sides so the inserted text is its own undo step.
				_taText.BreakUndoCoalescing();
				_taText.InsertText(new NSString(insert), range);
				_taText.BreakUndoCoalescing();
			}
			// The change was applied here, or refused when the result is empty, so the editor must
			// not apply it again.
			return false;
		}
		#endregion

		#region Constructors

		// Called when created from unmanaged code
		public BrooOpenGLView(nint nativePointer) : base(nativePointer)
		{
			// The view takes full-resolution surfaces unless "-noretina" appears among the
			// arguments; AwakeFromNib applies this before the context is attached.
			UseRetina = (((IList<string>)CommandLine.Args).IndexOf("-noretina") == -1);
		}

		#endregion

		#region self destructor
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				foreach (var observer in _observers) observer.Dispose();
				_observers.Clear();
				if (_wakeObserver != null)
					NSWorkspace.SharedWorkspace.NotificationCenter.RemoveObserver(_wakeObserver);
				_wakeObserver = null;
				// The presenter is released before the context, since leaving makes the context
				// current to delete its framebuffer.
				_LeaveLayerPresent();
				// Detaches the context from the view before it is disposed.
				OpenGLContext?.ClearDrawable();
				OpenGLContext?.Dispose();
				OpenGLContext = null;
			}
			base.Dispose(disposing);
		}
		#endregion

		#region Presenting to a layer
		/// <summary>
		/// Width and height of the framebuffer to render onto, or 0 when the surface
		/// presents itself.  The render thread asks this as it prepares each frame.
		/// </summary>
		public uint PrepareTargetFramebuffer(int width, int height)
		{
			if (_presenter == null) return 0;
			try
			{
				// Returns the presenter's framebuffer for this size; zero means render to the
				// default framebuffer.
				return _presenter.PrepareFramebuffer(width, height);
			} catch (BadOpenGLException ex)
			{
				Base.Log.WriteException("[broo/window] the layer presenter failed, so GL presents through the view", ex.InnerException ?? ex);
				// The policy records the failure before the attach below, so that attach will not
				// choose the layer again.
				_policy.OnLayerFailed();
				_LeaveLayerPresent();
				// Rebinds the context to the view now that the presenter is gone.
				AttachContext("layer failed");
				return 0;
			}
		}

		/// <summary>
		/// Shows the frame the render thread has rendered, through whichever path owns the
		/// OpenGL surface.
		/// </summary>
		public void Present()
		{
			// Exactly one path shows the frame: the layer presenter when it exists, else a buffer
			// swap on the context.
			if (_presenter != null) _presenter.Present();
			else OpenGLContext?.FlushBuffer();
		}

		/// <summary>
		/// The surface may have just become usable, whether from a later view change,
		/// a power event, or being brought to the front: decide again how to present.
		/// </summary>
		public void SurfaceMayHaveChanged(string reason)
		{
			if (OpenGLContext == null) return;
			// Once bound to the view, the context only needs updating.
			if (_policy.ViewAttachConfirmed) OpenGLContext.Update();
			else AttachContext(reason);
		}

		private void AttachContext(string reason)
		{
			if (Window == null || OpenGLContext == null) return;
			var viewOk = _policy.TriesView && _TryAttachToView();
			// The policy decides from whether the view attach worked and whether the window is
			// visible; the view attach is tried only when the policy allows it.
			switch (_policy.OnAttach(viewOk, Window.IsVisible))
			{
			case GlPresentStep.UseView:
				Base.Log.WriteInfo("[broo/window] GL presents through the view (" + reason + ")");
				_LeaveLayerPresent();
				// Found too late to reconfigure the framebuffer the engine started on.
				if (_engineStartedOnLayer && _QueryDeepColor() != DeepColor)
					Base.Log.WriteWarning("[broo/window] the view's surface differs in colour depth from the one the " +
						"engine started on, so colours can be wrong until relaunch");
				break;
			case GlPresentStep.UseLayer:
				// A context that failed to bind to the view is cut loose from it before the layer
				// takes over the surface.
				if (_policy.TriesView) OpenGLContext.ClearDrawable();
				_EnterLayerPresent(_policy.TriesView ? reason : "-glpresentlayer");
				// The view may become usable later, so another attach is tried after the policy's
				// next delay even while the layer presents.
				_ScheduleAttachRetry();
				break;
			case GlPresentStep.Keep:
				// The policy kept the present path; if the view attach failed, it is tried again
				// later.
				if (!viewOk) _ScheduleAttachRetry();
				break;
			}
		}

		private bool _TryAttachToView()
		{
			OpenGLContext.View = this;
			OpenGLContext.MakeCurrentContext();
			// A context the window server cannot bind has no drawable, and its default
			// framebuffer is then incomplete.
			int err = Cgl.CGLGetParameter(OpenGLContext.CGLContext.Handle, 314 /* kCGLCPHasDrawable */, out int hasDrawable);
			// A failed query counts as no drawable, so the attach is judged failed.
			if (err != 0) hasDrawable = 0;
			Gl.glBindFramebuffer(0x8CA9 /* GL_DRAW_FRAMEBUFFER */, 0);
			int status = Gl.glCheckFramebufferStatus(0x8CA9 /* GL_DRAW_FRAMEBUFFER */);
			// Both checks must pass: a drawable and a complete default framebuffer.
			if (hasDrawable != 0 && status == 0x8CD5 /* GL_FRAMEBUFFER_COMPLETE */) return true;
			Base.Log.WriteWarning($"[broo/window] GL context got no drawable from the view: hasDrawable={hasDrawable} status=0x{status:x}");
			return false;
		}

		private void _EnterLayerPresent(string reason)
		{
			// Entering twice would build a second presenter over the same layer; the first one
			// stays.
			if (_presenter != null) return;
			WantsLayer = true;
			_presenter = new MacLayerPresenter(OpenGLContext, Layer);
			// The engine must re-ask where to render, since frames now go to the presenter's
			// framebuffer instead of the default one.
			_engine?.DeviceTarget.TargetFramebufferChanged();
			_presenter.Layout(Bounds);
			Base.Log.WriteWarning("[broo/window] GL presents through a layer (" + reason + ")");
			NeedsDisplay = true;
		}

		private void _LeaveLayerPresent()
		{
			if (_presenter == null) return;
			// Deleting a core-profile framebuffer wants its own context current.
			OpenGLContext.MakeCurrentContext();
			_presenter.Dispose();
			_presenter = null;
			// Told again so rendering returns to the context's own default framebuffer.
			_engine?.DeviceTarget.TargetFramebufferChanged();
			NeedsDisplay = true;
		}

		private void _ScheduleAttachRetry()
		{
			// At most one retry timer is outstanding at a time.
			if (_attachRetryPending) return;
			var delay = _policy.NextRetryDelay();
			// A null delay from the policy means retries are over.
			if (delay == null) return;
			_attachRetryPending = true;
			NSTimer.CreateScheduledTimer(delay.Value, false, _ =>
			{
				_attachRetryPending = false;
				// The view may have been attached by another path while the timer waited, in which
				// case nothing is done.
				if (!_policy.ViewAttachConfirmed) AttachContext("timed retry");
			});
		}

		private void _ObserveSurfaceChanges()
		{
			// The view's drawable changes size with the view
			PostsFrameChangedNotifications = true;
			_observers.Add(Notifications.ObserveGlobalFrameChanged(this, (_, __) =>
			{
				// The layer presenter resizes its own framebuffer on layout.
				if (_presenter == null) OpenGLContext?.Update();
			}));
			_observers.Add(NSApplication.Notifications.ObserveDidChangeScreenParameters((_, __) =>
				SurfaceMayHaveChanged("screen parameters")));
			// Kept apart from the other observers because it is added to the workspace's
			// notification centre and must be removed from that one in Dispose.
			_wakeObserver = NSWorkspace.SharedWorkspace.NotificationCenter
				.AddObserver(NSWorkspace.DidWakeNotification, _ => SurfaceMayHaveChanged("wake"));
		}

		// More than 24 bits over the back buffer's colour components is deep colour.
		private bool _QueryDeepColor()
		{
			Gl.glGetFramebufferAttachmentParameteriv(0x8D40 /* GL_FRAMEBUFFER */, 0x0402 /* GL_BACK_LEFT */, 0x8212 /* GL_FRAMEBUFFER_ATTACHMENT_RED_SIZE */, out int red);
			Gl.glGetFramebufferAttachmentParameteriv(0x8D40 /* GL_FRAMEBUFFER */, 0x0402 /* GL_BACK_LEFT */, 0x8213 /* GL_FRAMEBUFFER_ATTACHMENT_GREEN_SIZE */, out int green);
			Gl.glGetFramebufferAttachmentParameteriv(0x8D40 /* GL_FRAMEBUFFER */, 0x0402 /* GL_BACK_LEFT */, 0x8214 /* GL_FRAMEBUFFER_ATTACHMENT_BLUE_SIZE */, out int blue);
			// Example: 8 bits per channel gives 24, not deep; 10 bits per channel gives 30, deep.
			return red + green + blue > 24;
		}
		#endregion

		[Export("viewDidMoveToWindow")]
		public override void ViewDidMoveToWindow()
		{
			base.ViewDidMoveToWindow();
			// A null context means AwakeFromNib has not run yet and will attach on its own.
			if (OpenGLContext != null) // AwakeFromNib has set the context up
			{
				// The new window's surface is the one nothing has bound to before.
				AttachContext("moved to window");
			}
		}

		[Export("setFrameSize:")]
		public override void SetFrameSize(CGSize newSize)
		{
			base.SetFrameSize(newSize);
			if (OpenGLContext == null) return;
			// Whichever path owns the surface has to learn the new size before the engine is told
			// of it in _Reshape.
			if (_presenter == null) OpenGLContext.Update();
			else _presenter.Layout(Bounds);
			_Reshape();
		}

		#region Setup on window created
		[Export("awakeFromNib")]
		public override void AwakeFromNib()
		{
			// The window explicitly uses the sRGB color space.
			this.Window.ColorSpace = NSColorSpace.SRGBColorSpace;

			// Create the input text fields
			var f = NSFont.FromFontName("Arial", 14) ?? NSFont.SystemFontOfSize(14);
			_textField = new EldelinTextField(CGRect.Empty);
			_textField.Font = f;
			_textField.Bordered = false;
			_textField.Bezeled = false;
			_textField.Cell.FocusRingType = NSFocusRingType.None;
			_textField.Formatter = new ZalsabexCharFormatter();
			_secureTextField = new EldelinSecureTextField(CGRect.Empty);
			_secureTextField.Font = f;
			_secureTextField.Bordered = false;
			_secureTextField.Bezeled = false;
			_secureTextField.Cell.FocusRingType = NSFocusRingType.None;
			_secureTextField.Formatter = new ZalsabexCharFormatter();
			_textInputContext = new NSTextInputContext();
			AcceptsTouchEvents = true;
            RegisterForDraggedTypes(_draggedtypes);	// Register drag'n'drop

			// Without a pixel format no context can be made, and the view cannot draw at all.
			if (DefaultPixelFormat == null)
			{
				throw new BadOpenGLException("failed to create open gl context: no pixel format");
			}

			try
			{
				OpenGLContext = new NSOpenGLContext(DefaultPixelFormat, null);
			}
			catch (Exception e)
			{
				throw new BadOpenGLException("failed to create open gl context: " + e.Message, e);
			}

			// Crisp rendering on retina screens.
			WantsBestResolutionOpenGLSurface = UseRetina;

			_ObserveSurfaceChanges();
			// Attach happens before the first make-current and setup, so the deep colour query
			// reads whichever surface was chosen.
			AttachContext("awake");

			OpenGLContext.MakeCurrentContext();
			_PrepareOpenGL();
			_Reshape();
		}
		#endregion

		#region interface fullscreen
		[Export("isInFullscreenMode")]
		public override bool IsInFullscreenMode
		{
			get
			{
				return ObjC.Messaging.bool_objc_msgSendSuper(SuperHandle, Selector.GetHandle("isInFullScreenMode"));
			}
		}

		public void FakeToggleFullScreen(NSObject sender)
		{
			NSNumber firstPresOption = Window.Screen == NSScreen.Screens[0] ?
			    NSNumber.FromInt32((int) (NSApplicationPresentationOptions.HideDock | NSApplicationPresentationOptions.AutoHideMenuBar)) :
			    NSNumber.FromInt32((int) (NSApplicationPresentationOptions.Default));
			NSDictionary options = NSDictionary.FromObjectsAndKeys(new NSObject[] { NSNumber.FromBoolean(false), firstPresOption },
            new NSObject[] { 
				NSView.NSFullScreenModeAllScreens,
				new NSString("NSFullScreenModeApplicationPresentationOptions") 
			});

			if (IsInFullscreenMode)
			{
				ExitFullscreenModeWithOptions(options);
				Window.OrderFront(this);
			}
			else
			{
		    	EnterFullscreenModeWithOptions(Window.Screen, options);
				Window.OrderFront(this);
			}

			NeedsDisplay = true;
			if (this.SizeChanged != null)
				this.SizeChanged();				
		}
		#endregion

		[Export("wantsUpdateLayer")]
		public override bool WantsUpdateLayer
		{
			get { return true; }
		}

		[Export("updateLayer")]
		public override void UpdateLayer()
		{
			// Lets a redraw request from AppKit also render a frame straight away.
			if (_presenter == null) OpenGLContext?.Update(); // Context might miss a size change
			_engine?.ForceRender();
		}

		[Export("drawRect:")]
		public override void DrawRect(CGRect aRect)
		{
			if (_engine != null)
				_engine.ForceRender();
		}

		unsafe void _PrepareOpenGL()
		{
			if (OpenGLContext != null)
			{
				// Sync buffer swaps to the vertical refresh.
				int x = 1;
				OpenGLContext.SetValues(new IntPtr(&x), NSOpenGLContextParameter.SwapInterval);

				// Must base the device target on *that of this view*
				_engineStartedOnLayer = _presenter != null;
				// Deep colour is queried only when presenting through the view, since then the
				// back buffer is the view's.
				var deepcolor = !_engineStartedOnLayer && _QueryDeepColor();
				// The engine is colour-space aware only for ordinary 24-bit surfaces.
				ColorSpaceAware = !deepcolor;
				DeepColor = deepcolor;
				if (_engine != null)
				{
					_engine.DeviceTarget.PrepareOpenGl();
				}

				_cvDisplayLink = new CoreVideo.CVDisplayLink();
				// The count starts at zero so no frame is considered due until the link first
				// fires.
				Volatile.Write(ref _vblankCount, 0);

				// The link's callback posts this event to wake the main thread on each vblank.
				_vblankWakeEvent = NSEvent.OtherEvent(NSEventType.ApplicationDefined,
					new CGPoint(0, 0), default, 0, 0, null, 0, 0, 0);

				// The callback is set before the link starts, so no vblank can arrive without it.
				_cvDisplayLink.SetOutputCallback(_VblankCallback);
				// Must update the display link whenever window changes displays.
				UpdateDisplayLink();
				// Started only after the link has been pointed at the window's screen.
				_cvDisplayLink.Start();
			}


			// Created once, sharing objects with the main context, for use from SetSecondContext.
			if (_secondctx == null)
			{
				_secondctx = new NSOpenGLContext(DefaultPixelFormat, OpenGLContext);
			}
		}

		private void UpdateDisplayLink(NSScreen screen = null)
		{
			// Without an argument the window's current screen is used; a window with no screen
			// leaves the link on its previous display.
			screen = screen ?? Window.Screen;
			if (screen == null)
			{
				Base.Log.WriteTrace("UpdateDisplayLink called with null screen.");
				return;
			}
			var id = (NSNumber)screen.DeviceDescription["NSScreenNumber"];
			Base.Log.WriteTrace($"Switching display link to display {id}");
			var ret = _cvDisplayLink.SetCurrentDisplay(id.Int32Value);
			if (ret != CoreVideo.CVReturn.Success)
			{
				Base.Log.WriteError($"Unable to update display link: {ret}");
			}
		}

		CoreVideo.CVReturn _VblankCallback(CoreVideo.CVDisplayLink link, ref CoreVideo.CVTimeStamp now, ref CoreVideo.CVTimeStamp time, CoreVideo.CVOptionFlags flagsIn, ref CoreVideo.CVOptionFlags flagsOut)
		{
			// Runs on the display link's own thread, so the count is only touched through
			// Interlocked or Volatile. Each vblank adds one; the main thread takes them all at
			// once in ReadyForFrame.
			int backlog = Interlocked.Increment(ref _vblankCount);
			// Equality, not greater-than, so the warning is written once per backlog rather than
			// on every further vblank until the main thread catches up.
			if (backlog == MissedFrameLogThreshold)
			{
				Base.Log.WriteWarning($"[CVDisplayLink] {MissedFrameLogThreshold} vblanks pending: main thread has fallen behind, frames are being dropped");
			}
			// Wakes up the main thread. Do not do anything else here. Nothing that isn't thread safe.
			NSApplication.SharedApplication.PostEvent(_vblankWakeEvent, true);
			flagsOut = 0;
			return CoreVideo.CVReturn.Success;
		}

		/// <summary>
		/// Swaps the backlog to zero and reports whether any vblank was pending, so three missed
		/// vblanks still give one frame, not three.
		/// </summary>
		public bool ReadyForFrame() => Interlocked.Exchange(ref _vblankCount, 0) > 0;
		public bool IsVblankReady => Volatile.Read(ref _vblankCount) > 0;

		public void SetPreferredFramesPerSecond(int framerate) { }

		public double GetFrameTimestamp()
		{
			if (_cvDisplayLink.GetCurrentTime(out var time) != CoreVideo.CVReturn.Success) return 0;
			// Seconds, from the link's video time over its time scale; zero if the current time
			// cannot be read.
			return (double)time.VideoTime / (double)time.VideoTimeScale;	// Good enough, close to vblank.
		}

		public void PauseDisplayLink()
		{
			if (_cvDisplayLink.IsRunning) _cvDisplayLink.Stop();
		}

		public void ResumeDisplayLink()
		{
			if (!_cvDisplayLink.IsRunning)
			{
				// Seeding the count with one makes the next ReadyForFrame true before the first
				// vblank arrives.
				Volatile.Write(ref _vblankCount, 1); // Render a frame straight away.
				_cvDisplayLink.Start();
			}
		}

		public void DidChangeScreen(NSScreen screen)
		{
			UpdateDisplayLink(screen);
			SurfaceMayHaveChanged("screen");
		}

		void _Reshape()
		{
			if (this.SizeChanged != null)
				this.SizeChanged();
			NeedsDisplay = true;
			// During live resize the tracking area is left alone and rebuilt on a later reshape.
			if (!InLiveResize)
				_AddTrackingArea();
		}

		#region interface mouse input

		[Export("mouseDownCanMoveWindow")]
		public override bool MouseDownCanMoveWindow
		{
			get { return true; }
		}

		/// <summary>
		/// True when an event falls on the band the window chrome — title bar or toolbar — covers, where the
		/// window system handles it rather than the application. The band's height comes from the engine
		/// window's top padding, measured from the event's own position.
		/// </summary>
		private bool _IsWindowChromeBand(NSEvent theEvent)
		{
			if (_engine == null || _engine.Window == null) return false;
			float inset = _engine.Window.Padding.Top;
			if (inset <= 0) return false;
			var loc = ConvertPointFromView(theEvent.LocationInWindow, null);
			// The distance from the top of the view; the band is the strip above the top padding.
			return (float)(Frame.Size.Height - loc.Y) < inset;
		}

		/// <summary>
		/// Acts on a double-click in the area the title bar would cover, as the double-click preference says
		/// the title bar should: maximise by default, or minimise, or nothing. A preferences lookup failing
		/// falls back to the system default rather than to doing nothing.
		/// </summary>
		private void _PerformBandDoubleClickAction()
		{
			var window = Window;
			if (window == null) return;
			var action = NSUserDefaults.StandardUserDefaults.StringForKey("AppleActionOnDoubleClick");
			// Any value other than "Minimize" or "None", including a missing one, zooms.
			if (action == "Minimize") window.PerformMiniaturize(null);
			else if (action != "None") window.PerformZoom(null);
		}

		[Export("mouseDown:")]
		public override void MouseDown(NSEvent theEvent)
		{
			// A press in the window chrome belongs to the window: a double-click there acts as
			// the title bar's would.
			if (_IsWindowChromeBand(theEvent))
			{
				if (theEvent.ClickCount == 2) _PerformBandDoubleClickAction();
				return;
			}
			_engine.DeviceTarget.Post(() =>
			{
				var pt = ConvertPointFromView(theEvent.LocationInWindow, null);
				// A press within 15 points of the lower-right corner starts a window resize
				// instead of reaching the engine.
				if (pt.Y <= 15 && Frame.Size.Width - pt.X <= 15)
				{
					resize = true;
					return;
				}
				pt.Y = this.Frame.Size.Height - pt.Y; // cocoa origin lower left, broo upper left, so flip

				bool shift = (theEvent.ModifierFlags & NSEventModifierMask.ShiftKeyMask) == NSEventModifierMask.ShiftKeyMask;
				if ((theEvent.ModifierFlags & NSEventModifierMask.ControlKeyMask) == NSEventModifierMask.ControlKeyMask)
				{
					if (this.SecondaryMouseClick != null)
						this.SecondaryMouseClick(shift, (float)pt.X, (float)pt.Y);
					// Control-click acts as a right click; later drags are ignored until the
					// button is released.
					forcerightclick = true;
					return;
				}
				if (this.PrimaryMouseDown != null)
					this.PrimaryMouseDown(shift, (float)pt.X, (float)pt.Y);
			});
		}

		[Export("mouseUp:")]
		public override void MouseUp(NSEvent theEvent)
		{
			_engine.DeviceTarget.Post(() =>
				{
					resize = false;
					forcerightclick = false;
					var pt = ConvertPointFromView(theEvent.LocationInWindow, null);
					pt.Y = this.Frame.Size.Height - pt.Y; // cocoa origin lower left, broo upper left, so flip

					bool shift = (theEvent.ModifierFlags & NSEventModifierMask.ShiftKeyMask) == NSEventModifierMask.ShiftKeyMask;

					if (this.PrimaryMouseUp != null)
						this.PrimaryMouseUp(shift, (float)pt.X, (float)pt.Y);
			});
		}

		[Export("rightMouseDown:")]
		public override void RightMouseDown(NSEvent theEvent)
		{
			// A right-press in the window chrome is left to the window.
			if (_IsWindowChromeBand(theEvent)) return;
			_engine.DeviceTarget.Post(() =>
			{
				var pt = ConvertPointFromView(theEvent.LocationInWindow, null);
				pt.Y = this.Frame.Size.Height - pt.Y; // cocoa origin lower left, broo upper left, so flip
				bool shift = (theEvent.ModifierFlags & NSEventModifierMask.ShiftKeyMask) == NSEventModifierMask.ShiftKeyMask;

				if (this.SecondaryMouseClick != null)
					this.SecondaryMouseClick(shift, (float)pt.X, (float)pt.Y);
			});
		}

		[Export("mouseDragged:")]
		public override void MouseDragged(NSEvent theEvent)
		{
			_engine.DeviceTarget.Post(() =>
				{
					var pt = ConvertPointFromView(theEvent.LocationInWindow, null);
					if (resize)
					{
						var frame = Window.Frame;
						var minsize = Window.MinSize;
						var size = frame.Size;
						var dx = size.Width - pt.X;
						// pt.Y is measured from the bottom of the view, so a drag below it is
						// negative and grows the window downward.
						if (frame.Height - pt.Y >= minsize.Height)
						{
							frame.Height -= pt.Y; // pt.Y from bottom
							frame.Y += pt.Y;
						}
 						// dx is how far the pointer is left of the right edge; the width shrinks
 						// by it while above the minimum.
 						if (frame.Width - dx >= minsize.Width)
							frame.Width -= dx;
						frame = Window.ConstrainFrameRect(frame, Window.Screen);
						var vis = Window.Screen.VisibleFrame;
						// Keeps the bottom edge within the screen's visible area.
						if (frame.Bottom > vis.Bottom)
							frame.Height -= frame.Bottom - vis.Bottom;
						Window.SetFrame(frame, true, false);
						return;
					}
					if (forcerightclick)
						return;
				
					bool shift = (theEvent.ModifierFlags & NSEventModifierMask.ShiftKeyMask) == NSEventModifierMask.ShiftKeyMask;
					pt.Y = this.Frame.Height - pt.Y; // cocoa origin lower left, broo upper left, so flip

					if (this.PrimaryMouseMove != null)
						this.PrimaryMouseMove(shift, (float)pt.X, (float)pt.Y);
				});
		}

		[Export("mouseMoved:")]
		public override void MouseMoved(NSEvent theEvent)
		{
			_engine.DeviceTarget.Post(() =>
				{
					var pt = ConvertPointFromView(theEvent.LocationInWindow, null);
					pt.Y = this.Frame.Size.Height - pt.Y; // cocoa origin lower left, broo upper left, so flip

					bool shift = (theEvent.ModifierFlags & NSEventModifierMask.ShiftKeyMask) == NSEventModifierMask.ShiftKeyMask;

					if (this.PrimaryMouseMove != null)
						this.PrimaryMouseMove(shift, (float)pt.X, (float)pt.Y);
			});
		}

		[Export("mouseEntered:")]
		public override void MouseEntered(NSEvent theEvent)
		{
			_engine.DeviceTarget.Post(() =>
				{
					MouseEnter?.Invoke();
			});
		}

		[Export("mouseExited:")]
		public override void MouseExited(NSEvent theEvent)
		{
			_engine.DeviceTarget.Post(() =>
				{
					MouseLeave?.Invoke();
			});
		}

		// Horizontal navigation gesture state: accumulates across in-progress events,
		// and the final event decides the outcome.
		private bool navGestureTracking => _navGestureAccumX != 0;

		private void CancelNavGesture()
		{
			// Cancel is sent only if a gesture was tracking, so repeated cancels stay silent.
			if (navGestureTracking) ForwardBackGesture?.Invoke(ForwardBackGestureState.Cancel, 0, 0);
			_navGestureAccumX = 0;
		}

		[Export("scrollWheel:")]
		public override void ScrollWheel(NSEvent theEvent)
		{			
			_engine.DeviceTarget.Post(() =>
				{
					var pt = ConvertPointFromView(theEvent.LocationInWindow, null);
					pt.Y = this.Frame.Size.Height - pt.Y; // cocoa origin lower left, broo upper left, so flip

					var isinverted = false;
					var isprecisescrolling = false;
					// Any phase or momentum phase marks the event as part of a gesture.
					var isgoingtocancel = theEvent.MomentumPhase != NSEventPhase.None || theEvent.Phase != NSEventPhase.None;
					double deltax;
					double deltay;
					WheelPhase? phase = null;
				
					if (OSInfo.VersionAtLeast(10, 7))
					{
						isinverted = theEvent.IsDirectionInvertedFromDevice;
						isprecisescrolling = theEvent.HasPreciseScrollingDeltas;
						if (isprecisescrolling)
						{
							if (theEvent.MomentumPhase != NSEventPhase.None)
								return; // ignore momentum scrolling!
							deltax = theEvent.ScrollingDeltaX;
							deltay = theEvent.ScrollingDeltaY;
							switch (theEvent.Phase)
							{
								case NSEventPhase.None: // no phase happened
									break;
								case NSEventPhase.Ended:
									phase = WheelPhase.Final;
									break;
								case NSEventPhase.Cancelled:
								case NSEventPhase.MayBegin:
									phase = WheelPhase.Canceled;
									break;
								case NSEventPhase.Changed:
								case NSEventPhase.Began:
								case NSEventPhase.Stationary:
								default:
									phase = WheelPhase.InProgress;
									break;
							}
						}
						else
						{
							deltax = theEvent.DeltaX;
							deltay = theEvent.DeltaY;
						}
					}
					else
					{
						deltax = theEvent.DeltaX;
						deltay = theEvent.DeltaY;
					}

					// Reset the current direction at a gesture boundary or after the wheel has been
					// idle long enough for a new scroll to be considered independent.
					if (theEvent.Phase == NSEventPhase.MayBegin
						|| theEvent.Phase == NSEventPhase.Ended
						|| (theEvent.Phase == NSEventPhase.None && mousewheelstopwatch.ElapsedMilliseconds > 200))
					{
						_currentWheelDirection = EventDirection.None;
					}
					if (mousewheelstopwatch.IsRunning)
						mousewheelstopwatch.Restart();
					else
						mousewheelstopwatch.Start();

					if (_currentWheelDirection == EventDirection.None)
					{
						// Equal deltas, including both zero, leave the direction undecided until a
						// later event breaks the tie.
						if (deltay == deltax)
						{
							_currentWheelDirection = EventDirection.None;
						}
						else if (System.Math.Abs(deltay) >= System.Math.Abs(deltax))
						{
							_currentWheelDirection = EventDirection.Vertical;
						}
						else
						{
							_currentWheelDirection = EventDirection.Horizontal;
						}
					}

					if (this.MouseWheel != null)
						this.MouseWheel((float)pt.X, (float)pt.Y, -deltay, -deltax, isinverted, isprecisescrolling, isgoingtocancel, phase, _currentWheelDirection);
			});
		}

		/// <summary>
		/// Forward/back navigation swipe interpretation: pixel deltas from a trackpad touch
		/// accumulate across in-progress horizontal events, and the final event navigates
		/// once the accumulation has passed the threshold.
		/// </summary>
		public void ProcessForwardBackGesture(WheelPhase? phase, double deltaX, bool isinverted, bool ispixels, bool fromtrackpad, EventDirection? direction, bool horizontalWasHandled)
		{
			// Pixels, and a genuine touch.
			if (!ispixels || !fromtrackpad) return;
			// A horizontal move already taken by other interaction cancels the gesture.
			if (horizontalWasHandled) { CancelNavGesture(); return; }

			// A cancelled phase is a clean abort, not a navigation decision.
			if (phase == WheelPhase.Canceled) { CancelNavGesture(); return; }

			// The final event settles the gesture: navigate past the threshold, else cancel.
			if (phase == WheelPhase.Final)
			{
				if (navGestureTracking)
				{
					// Eighty accumulated pixels either way counts as a navigation; a negative sum
					// means back.
					if (System.Math.Abs(_navGestureAccumX) >= 80)
						ForwardBackGesture?.Invoke(_navGestureAccumX < 0 ? ForwardBackGestureState.Back : ForwardBackGestureState.Forward, 0, 0);
					else CancelNavGesture();
				}
				_navGestureAccumX = 0;
				return;
			}

			// Horizontal in-progress events accumulate and report the progress so far.
			if (phase == WheelPhase.InProgress && direction == EventDirection.Horizontal)
			{
				_navGestureAccumX += deltaX;
				// A sum that has come back to exactly zero is treated as not tracking, so no
				// progress is reported for it.
				if (navGestureTracking)
				{
					var state = _navGestureAccumX < 0 ? ForwardBackGestureState.BackInProgress : ForwardBackGestureState.ForwardInProgress;
					// Progress is reported with the sign flipped from the accumulated sum.
					ForwardBackGesture?.Invoke(state, (float)(-_navGestureAccumX), 0);
				}
			}
		}

		#endregion

		#region interface KeyboardEvents

		[Export("keyDown:")]
		public override void KeyDown(NSEvent theEvent)
		{
			string keyVal = null;
			bool processed = true;

			switch((MacOSKeyCode) theEvent.KeyCode)
			{
				
				case MacOSKeyCode.Up: keyVal = "UP"; break;
				case MacOSKeyCode.Down: keyVal = "DOWN"; break;
				case MacOSKeyCode.Left: keyVal = "LEFT"; break;
				case MacOSKeyCode.Right: keyVal = "RIGHT"; break;
				case MacOSKeyCode.Del: keyVal = "DELETE"; break;
				case MacOSKeyCode.Home: keyVal = "HOME"; break;
				case MacOSKeyCode.Pageup: keyVal = "PAGEUP"; break;
				case MacOSKeyCode.Pagedown: keyVal = "PAGEDOWN"; break;
				case MacOSKeyCode.Insert: keyVal = "INSERT"; break;
				case MacOSKeyCode.End: keyVal = "END"; break;
				case MacOSKeyCode.Tab: keyVal = "TAB"; break;
				case MacOSKeyCode.Backspace: keyVal = "BACKSPACE"; break;
				case MacOSKeyCode.Space: keyVal = "SPACE"; break;
				case MacOSKeyCode.Esc: keyVal = "ESCAPE"; break;

				case MacOSKeyCode.Enter: case MacOSKeyCode.Return: case MacOSKeyCode.KeyPad_Enter: keyVal = "ENTER"; break;

				default: processed = false; break;
				

				
			}

			bool controlcommand = (theEvent.ModifierFlags & NSEventModifierMask.ControlKeyMask) == NSEventModifierMask.ControlKeyMask ||
									(theEvent.ModifierFlags & NSEventModifierMask.CommandKeyMask) == NSEventModifierMask.CommandKeyMask;
			bool shift = (theEvent.ModifierFlags & NSEventModifierMask.ShiftKeyMask) == NSEventModifierMask.ShiftKeyMask;

            // Named keys are sent as their names; other keys with Control or Command are sent as
            // their character; the rest go through text input.
            if (processed)
            {
                SendKey(new KeyEvent(controlcommand, keyVal, theEvent.IsARepeat) { IsShifted = shift });
            }
            else if (controlcommand)
			{
				var vals = theEvent.CharactersIgnoringModifiers.ToCharArray();
                // A key with no characters sends an empty string.
                keyVal = vals.Length == 0 ? "" : vals[0].ToString();

				//If the CommandKey has an upper case mask, Apple sends back a upper case letter
				keyVal = keyVal.ToUpper();
				SendKey(new KeyEvent(controlcommand, keyVal, theEvent.IsARepeat) { IsShifted = shift });
			}
			else
			{
				_textInputContext.HandleEvent(theEvent);     // Determines the active input method, supporting standard keyboard, other language keyboard (and related IMs), emoji, dictation.
				                                            // Will later call insertText
				InterpretKeyEvents(new NSEvent[] { theEvent });
			}
		}

		[Export("insertText:")]
		public void InsertText(string str)
		{
			// Str could contain proper multiple characters in case of glyphs with accents and so on! So enum each and send key events for that.
			if (str.Length == 0)
				return;
			bool controlcommand = false;
			bool shift = (NSApplication.SharedApplication.CurrentEvent.ModifierFlags & NSEventModifierMask.ShiftKeyMask) == NSEventModifierMask.ShiftKeyMask;
            bool repeat = false; // theEvent.ARepeat  not available
			foreach (var c in System.Text.RegularExpressions.Regex.Matches(str, @"[\uD800-\uDBFF][\uDC00-\uDFFF]|[\s\S]"))
           	    this.SendKey(new KeyEvent(controlcommand, c.ToString(), repeat) { IsShifted = shift });
		}

		[Export("terminate:")]
		public void Terminate(Foundation.NSObject sender)
		{
			CocoaComponents.Instance.OpenGlWindow.Terminate(sender);
		}

		public void SendKey(KeyEvent ev)
		{
			if (this.KeyPressHandler != null)
			{
				foreach (KeyPressHandler handler in this.KeyPressHandler.GetInvocationList())
				{
					// Handlers run in subscription order, and the first that returns true stops
					// the rest.
					if ( handler(ev) )
						break;  // consumed
				}
			}
		}
		#endregion

		// Tracking area installed the first time, and on each resize.
		private void _AddTrackingArea()
		{
			_RemoveTrackingArea(); // Because this might be a resize call
			NSTrackingAreaOptions opts = NSTrackingAreaOptions.ActiveAlways | NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.EnabledDuringMouseDrag;
			_trackingArea = new NSTrackingArea(this.Bounds, opts, this, new NSDictionary());
			AddTrackingArea(_trackingArea);
		}

		void _RemoveTrackingArea()
		{
			if (_trackingArea != null)
			{
				RemoveTrackingArea(_trackingArea);
				_trackingArea = null;
			}
		}
		#region Input textfield
		public void ShowInput(Color bg, Color fg, bool multiline, int maxchars, PointF p, SizeF s, string str, int relativefontsize, SubmitWindowInputHandler cb, WindowInputHandler realtimecb)
		{
			_cb = cb;
			_rtcb = realtimecb;
			_multiline = multiline;
			this._ShowInput(bg,fg,multiline,maxchars,_textField,p,s,str,relativefontsize);
		}

		void _ShowInput(Color bg, Color fg, bool multiline, int maxchars, NSTextField textField, PointF p, SizeF s, string str, int relativefontsize)
		{
			var frame = new CGRect(p.X, Frame.Size.Height - p.Y - s.Height, s.Width, s.Height);
			this._HideInput(textField);
			// The field was removed just above, so only a field with a superview still attached is
			// skipped.
			if (textField != null && textField.Superview == null) // If not in process of removing ourselves...
			{
				textField.WeakDelegate = this;
				textField.Frame = frame;
				textField.StringValue = str == null ? "" : str;
				textField.WantsLayer = true;
				textField.NeedsDisplay = true;
				textField.Editable = true;
				textField.Cell.Wraps = multiline; // Allow multiline inputs
				textField.Cell.Scrollable = !multiline;
				((ZalsabexCharFormatter)textField.Formatter).MaxLength = maxchars;

				float size;
				// Relative size -1 gives 12 points, 1 gives 18, 2 gives 25, anything else 14.
				if (relativefontsize == -1)
					size = 12;
				else if (relativefontsize == 1)
					size = 18;
				else if (relativefontsize == 2)
					size = 25;
				else
					size = 14;

				var font = NSFont.FromFontName("Arial", size) ?? NSFont.SystemFontOfSize(size);
				textField.Font = font;
				textField.TextColor = TextAreaColor(fg);
				textField.DrawsBackground = false;
				AddSubview(textField);
				textField.SelectText(this);
			}
		}

		public void UserHideInput()
		{
			if (this._cb != null)
				this._cb(null, InputSubmitType.Normal);
			this.HideInput();
		}
		private void HideInput()
		{
			this._HideInput(this._textField);
		}

		private void _HideInput(NSTextField field)
		{
			if (field != null && field.Superview != null)
			{
				field.RemoveFromSuperview();
				if (NSApplication.SharedApplication.MainWindow != null)
					NSApplication.SharedApplication.MainWindow.MakeFirstResponder(this);
				field.WantsLayer = false;
				field.NeedsDisplay = true;
			}
		}
		
		public void CommitInput(InputSubmitType submit)
		{
			if (_textField != null && _textField.Superview != null && _cb != null)
			{
				_cb(_textField.StringValue, submit);
				this.HideInput();
			}
		}


		public void ChangeInput(PointF? p, SizeF? s)
		{
			this._ChangeInput(this._textField, p, s);
		}

		private void _ChangeInput(NSTextField field, PointF? p, SizeF? s)
		{
			if (field == null)
				return;
			var frame = field.Frame;

			if (s.HasValue)
			{
				frame.Size = new CGSize(s.Value.Width, s.Value.Height);
			}

			if (p.HasValue)
			{
				frame.Location = new CGPoint(p.Value.X, Frame.Size.Height - p.Value.Y - frame.Size.Height); // y origin is broo top left, cocoa is bottom left, so flip
			}

			field.Frame = frame;

			NeedsDisplay = true;
		}
		#endregion

		#region Password textfield
		public void ShowPasswordInput(Color bg, Color fg, int maxchars, PointF p, SizeF s, string str, int relativefontsize, SubmitWindowInputHandler cb, WindowInputHandler realtimecb)
		{
			_passwordcb = cb;
			_passwordrtcb = realtimecb;
			this._ShowInput(bg,fg,false,maxchars,_secureTextField,p,s,str,relativefontsize);
		}

		public void CommitPasswordInput(InputSubmitType submit)
		{
			if (_secureTextField != null && _secureTextField.Superview != null && _passwordcb != null)
			{
				_passwordcb(_secureTextField.StringValue, submit);
				this.HidePasswordInput();
			}
		}

		public void ChangePasswordInput(PointF? p, SizeF? s)
		{
			this._ChangeInput(this._secureTextField,p,s);
		}

		public void HidePasswordInput()
		{
			_HideInput(_secureTextField);
		}
		#endregion

		#region INSTextFieldDelegate

		/// Called when either text field is in focus and a key command was issued.
		[Export ("control:textView:doCommandBySelector:")]
		public bool ControlTextViewDoCommandBySelector(NSControl control, NSTextView textView, nint command)
		{
			bool didPerformCommand = false;
			if (control == _textField)
			{
				if (command == Selector.GetHandle("cancelOperation:"))
				{
					// Escape
					this._cb?.Invoke(null, InputSubmitType.Normal);
					this.HideInput();
					didPerformCommand = true;
				}
				else if (command == Selector.GetHandle("insertTab:"))
				{
					// Tab
					this.CommitInput(InputSubmitType.Tab);
					didPerformCommand = true;
				}
				else if (command == Selector.GetHandle("moveDown:"))
				{
					// Up and down keys are sent back up to us as key events.
					bool controlcommand = (NSApplication.SharedApplication.CurrentEvent.ModifierFlags & NSEventModifierMask.ControlKeyMask) == NSEventModifierMask.ControlKeyMask ||
										(NSApplication.SharedApplication.CurrentEvent.ModifierFlags & NSEventModifierMask.CommandKeyMask) == NSEventModifierMask.CommandKeyMask;
					bool shift = (NSApplication.SharedApplication.CurrentEvent.ModifierFlags & NSEventModifierMask.ShiftKeyMask) == NSEventModifierMask.ShiftKeyMask;
					SendKey(new KeyEvent(controlcommand, "DOWN", false) { IsShifted = shift});
					// Left unhandled so the field editor also acts on the arrow after the engine
					// has seen it.
					didPerformCommand = false;
				}
				else if (command == Selector.GetHandle("moveUp:"))
				{
					bool controlcommand = (NSApplication.SharedApplication.CurrentEvent.ModifierFlags & NSEventModifierMask.ControlKeyMask) == NSEventModifierMask.ControlKeyMask ||
										(NSApplication.SharedApplication.CurrentEvent.ModifierFlags & NSEventModifierMask.CommandKeyMask) == NSEventModifierMask.CommandKeyMask;
					bool shift = (NSApplication.SharedApplication.CurrentEvent.ModifierFlags & NSEventModifierMask.ShiftKeyMask) == NSEventModifierMask.ShiftKeyMask;
					SendKey(new KeyEvent(controlcommand, "UP", false) { IsShifted = shift});
					didPerformCommand = false;
				}
				else if (command == Selector.GetHandle("insertBacktab:"))
				{
					this.CommitInput(InputSubmitType.ReverseTab);
					didPerformCommand = true;
				}
				else if (command == Selector.GetHandle("insertTabIgnoringFieldEditor:"))
				{
					this.CommitInput(InputSubmitType.Tab);
					didPerformCommand = true;
				}
				else if (command == Selector.GetHandle("insertNewline:") || command == Selector.GetHandle("insertLineBreak:") || command == Selector.GetHandle("insertNewlineIgnoringFieldEditor:"))	// return key
				{
					if (_multiline)
					{
						var sel = ObjC.Selector.GetHandle("insertNewlineIgnoringFieldEditor:");
						// Multi-line fields insert a newline instead of ending the edit.
						ObjC.Messaging.void_objc_msgSend_IntPtr(textView.Handle, sel, this.Handle);	// Just pass it back to ourselves with correct params
					}
					else // Submit line using return key
					{
						this.CommitInput(InputSubmitType.Submit);
					}
					didPerformCommand = true;
				}
			}
			else if (control == _secureTextField)
			{
				if (command == Selector.GetHandle("cancelOperation:"))
				{
					// Escape
					this.HidePasswordInput();
					didPerformCommand = true;
				}
				else if (command == Selector.GetHandle("insertTab:"))
				{
					// Tab
					this.CommitPasswordInput(InputSubmitType.Tab);
					didPerformCommand = true;
				}
				else if (command == Selector.GetHandle("insertTabIgnoringFieldEditor:"))
				{
					this.CommitPasswordInput(InputSubmitType.Tab);
					didPerformCommand = true;
				}
				else if (command == Selector.GetHandle("insertNewline:") || command == Selector.GetHandle("insertLineBreak:") || command == Selector.GetHandle("insertNewlineIgnoringFieldEditor:"))	// return key
				{
					this.CommitPasswordInput(InputSubmitType.Submit);
					didPerformCommand = true;
				}
			}

			return didPerformCommand;
		}

		/// Called whenever the content of the text field has changed.
		[Export ("controlTextDidChange:")]
		public void ControlTextDidChange (NSNotification aNotification)
		{
		    var text = (NSTextField)aNotification.Object;
		    var val = text.StringValue;
			if (text == _textField)
			{
				if (this._rtcb != null)
					_ProcessEvent(() => _rtcb(val));
			}
			else if (text == _secureTextField)
			{
				if (this._passwordrtcb != null)
					_ProcessEvent( () => _passwordrtcb(val));
			}
		}
		#endregion

		#region support methods for rootless operation
		[Export("acceptsFirstMouse:")]
		public override bool AcceptsFirstMouse(NSEvent theEvent)
		{
			// Bottom right corner (i.e. resize window).
			var window = Window;
			var point = theEvent.LocationInWindow;
			bool retval = false;

			// Only the 15-by-15 point lower-right corner takes a first click in an inactive
			// window, so the resize drag works there.
			if (point.Y <= 15)
			{
				if (window.Frame.Size.Width - point.X <= 15)
				{
					retval = true;
				}
			}
			return retval;
		}
		#endregion

		#region NSDraggingDestination - drag'n'drop

		/// Called when something is dragged over the view.
		public override NSDragOperation DraggingEntered(INSDraggingInfo sender)
		{
			if (sender == null)
				return NSDragOperation.None;

			var sourceWindowObject = sender.DraggingSource;
			// A drag coming from this view is refused.
			if (sourceWindowObject != null && sourceWindowObject.Equals(this))
				return NSDragOperation.None;	// Our application internal dragging makes no sense to us!

			var paths = this.PathsFromDragSource(sender);

			if (paths == null)
				return NSDragOperation.None;


			bool isok = false;

			if (this._dd_is_ok != null)
				isok = _dd_is_ok(paths);

			if (isok) // Paths all appear good
			{
				if (_dd_enter_exit != null)
					_ProcessEvent( () => _dd_enter_exit(true));
				// Accepts with whatever operations the source allows.
				return sender.DraggingSourceOperationMask;
			}

			return NSDragOperation.None;
		}

		/// Called when a drag needs to know if destination was happy together.
		public override bool PrepareForDragOperation(INSDraggingInfo sender)
		{
			return true;	// because our DraggingEntered has already refused what it cannot take.
		}

		/// Called when a drag concludes.
		public override bool PerformDragOperation(INSDraggingInfo sender)
		{
			if (sender == null)
				return false;

			var sourceWindowObject = sender.DraggingSource;
			if (sourceWindowObject != null && sourceWindowObject.Equals(this))
				return false;	// Our application internal dragging makes no sense to us!

			var paths = this.PathsFromDragSource(sender);
			bool retval = false;
			if (this.Spinning)
			{
				if (this._dd_dropped != null)
					retval = this._dd_dropped(paths);
			}
			else // Get event queue synchronized
			{
				// Without spinning, the drop is queued for when the engine spins, and is reported
				// accepted at once.
				_eventqueue.Enqueue(() => this._dd_dropped(paths));
				retval = true;
			}

			// When the check handler exists, its verdict on the paths replaces the result above.
			if (_dd_is_ok != null)
				retval = this._dd_is_ok(paths);
			return retval;
		}

		/// Called when a drag ends.
		public override void DraggingEnded(INSDraggingInfo sender)
		{
			if (_dd_enter_exit != null)
				_ProcessEvent(() => _dd_enter_exit(false));			
		}

		private string[] PathsFromDragSource(INSDraggingInfo sender)
		{
			var pboard = sender.DraggingPasteboard;
			if (pboard == null)
				return null;

			Func<string,string[]> GetPathsFromArray = (type) =>
			{
				if (type != null)
				{
					var urls = (NSArray)pboard.GetPropertyListForType(type);
					// An empty list counts as no paths, so the URL type is tried next.
					if (urls.Count == 0)
						return null;

					string[] paths = new string[urls.Count];
					
					for (uint i = 0; i < urls.Count; ++i) 
					{
						paths[i] = NSString.FromHandle(urls.ValueAt(i));
					}

					return paths;
				}
				return null;
			};


			// File names are preferred; URLs are used only when no file names are offered.
			var first = GetPathsFromArray(pboard.GetAvailableTypeFromArray(new string[]{NSPasteboard.NSFilenamesType}));

			if (first != null)
				return first;

			var second = GetPathsFromArray(pboard.GetAvailableTypeFromArray(new string[]{NSPasteboard.NSUrlType}));

			if (second != null)
				return second;

			return null;
		}

		public override bool WantsPeriodicDraggingUpdates
		{
			// returning false means AppKit does not send periodic dragging updates while the cursor rests
			get { return false; }
		}
		#endregion

		#region ICocoaManager

 		[Export("isOpaque")]
			public override bool IsOpaque
			{
				get
				{
					// According to docs, returning true here means the drawing may be more efficient than the default, which is returning false.
					return true;
				}
			}
		#endregion

		#region NSResponder

		// Lets the view receive key events.
		[Export("acceptsFirstResponder")]
		public override bool AcceptsFirstResponder()
		{
			return true;
		}
		#endregion
    }
}
