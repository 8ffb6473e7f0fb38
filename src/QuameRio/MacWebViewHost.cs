namespace QuameRio;

using System;
using System.Collections.Generic;
using AppKit;
using CoreGraphics;
using Foundation;
using QuameRio.WebView;
using WebKit;
using Base;

/// <summary>
/// macOS web view host: a native WKWebView in a borderless child window of the engine window.
/// Transient surfaces (the default) are torn down on Hide. Persistent surfaces are detached
/// and kept by name instead, and the SAME native view (with its loaded page) is reused on the
/// next Show of that name.
/// </summary>
internal class MacWebViewHost : NSObject
{
	const string BridgeName = "zalsabex";

	readonly BrooOpenGLView _view;
	// The single live surface; _kept holds Hidden-but-persistent surfaces by name.
	// A new Show retires (tears down / detaches) whatever is current, then either reuses
	// a kept instance of the same name or builds fresh.
	MacWebViewInstance? _cur;
	readonly Dictionary<string, MacWebViewInstance> _kept = new(StringComparer.Ordinal);

	public MacWebViewHost(BrooOpenGLView view)
	{
		this._view = view;
	}

	/// <summary>
	/// Returns true only when an existing surface was reused, so the page is already loaded and the
	/// url argument is ignored; false means a fresh surface was built and url, if non-empty, is
	/// being loaded.
	/// </summary>
	public bool Show(System.Drawing.PointF p, System.Drawing.SizeF s, string url, WebViewMessageHandler onMessage,
	                 Func<string, ExternalNavigationPolicy>? decideNavigation, string? name, WebViewPolicy policy)
	{
		var persistent = policy == WebViewPolicy.Persistent;
		var rect       = new System.Drawing.RectangleF(p.X, p.Y, s.Width, s.Height);

		// Re-Show of the surface already displayed: just refresh; nothing recreated.
		if (_cur != null && !string.IsNullOrEmpty(name) && _cur.Name == name)
		{
			_cur.OnMessage       = onMessage;
			_cur.NavigationDecision = decideNavigation;
			_cur.ViewRect        = rect;
			Reposition();
			return true;
		}

		// Persistent reuse: bring back the kept surface for this name (page intact)
		// instead of loading from scratch.
		if (persistent && !string.IsNullOrEmpty(name) && _kept.TryGetValue(name!, out var kept))
		{
			// Remove from _kept before RetireCurrent, or a persistent current surface of another
			// name could be re-added while this one is still listed.
			_kept.Remove(name!);
			RetireCurrent();
			_cur = kept;
			_cur.OnMessage       = onMessage;
			_cur.NavigationDecision = decideNavigation;
			_cur.ViewRect        = rect;
			// The kept window was unlinked from the parent by Detach, so it must be re-added as a
			// child before it follows the main window again.
			if (_view.Window != null)
			{
				_view.Window.AddChildWindow(_cur.ChildWindow!, NSWindowOrderingMode.Above);
			}
			Reposition();
			_cur.ChildWindow!.OrderFront(null);
			Log.WriteInfo("[WebView] Mac reuse persistent surface '{0}'", name);
			return true;
		}

		// Fresh surface: whatever is currently live is retired first.
		RetireCurrent();

		// Create already attaches the child window, so only positioning and ordering remain here.
		_cur = Create(onMessage, decideNavigation, name, policy);
		_cur.ViewRect = rect;
		Reposition();
		_cur.ChildWindow!.OrderFront(null);
		// Navigate acts on _cur, so it must run after _cur is assigned.
		if (!string.IsNullOrEmpty(url)) Navigate(url);
		return false;
	}

	/// <summary>Tear the current surface down, or — for Persistent — detach and keep
	/// it under its name so the next Show can reuse it.
	/// Idempotent: a second call finds nothing current.</summary>
	void RetireCurrent()
	{
		if (_cur == null) return;
		// A Persistent surface with no name cannot be found again, so it is torn down like a
		// Transient one.
		if (_cur.Policy == WebViewPolicy.Persistent && !string.IsNullOrEmpty(_cur.Name))
		{
			Detach(_cur);
			_kept[_cur.Name!] = _cur;
		}
		else
		{
			Teardown(_cur);
		}
		_cur = null;
	}

	public void Change(System.Nullable<System.Drawing.PointF> p, System.Nullable<System.Drawing.SizeF> s)
	{
		// The position and size updates are independent: passing only one keeps the other half of
		// the current rect.
		if (_cur?.ChildWindow is not { } win) return;
		if (p.HasValue) _cur.ViewRect = new System.Drawing.RectangleF(p.Value.X, p.Value.Y, _cur.ViewRect.Width, _cur.ViewRect.Height);
		if (s.HasValue) _cur.ViewRect = new System.Drawing.RectangleF(_cur.ViewRect.X, _cur.ViewRect.Y, s.Value.Width, s.Value.Height);
		Reposition();
	}

	public string? CurrentUrl(string? name)
	{
		if (_cur == null || string.IsNullOrEmpty(name) || _cur.Name != name) return null;
		return _cur.WebView?.Url?.AbsoluteString;
	}

	public void Navigate(string url)
	{
		if (_cur?.WebView == null || string.IsNullOrEmpty(url)) return;
		_cur.WebView.LoadRequest(new NSUrlRequest(new NSUrl(url)));
	}

	public void ExecuteJs(string code)
	{
		if (_cur?.WebView == null || string.IsNullOrEmpty(code)) return;
		_cur.WebView.EvaluateJavaScript(code, (result, error) => { });
	}

	public void LoadHtml(string html, string? baseUrl)
	{
		if (_cur?.WebView == null || string.IsNullOrEmpty(html)) return;
		var nsBase = string.IsNullOrEmpty(baseUrl) ? null : new NSUrl(baseUrl!);
		// A null base URL is passed through when baseUrl is null or empty.
		_cur.WebView.LoadHtmlString(new NSString(html), nsBase!);
	}

	public void Suspend()
	{
		if (_cur?.ChildWindow is not { } win) return;
		if (_view.Window != null) _view.Window.RemoveChildWindow(win);
		win.OrderOut(null);
	}

	public void Resume()
	{
		if (_cur?.ChildWindow is not { } win) return;
		if (_view.Window != null) _view.Window.AddChildWindow(win, NSWindowOrderingMode.Above);
		Reposition();
		win.OrderFront(null);
	}

	public void Snapshot(Action<byte[]?> done)
	{
		// With no live web view the callback still fires, with null, so callers always get exactly
		// one reply.
		if (_cur?.WebView == null) { done?.Invoke(null); return; }
		_cur.WebView.TakeSnapshot(new WKSnapshotConfiguration(), (NSImage? img, NSError? err) =>
		{
			byte[]? png = null;
			try
			{
				// The snapshot arrives as an NSImage and is converted through TIFF to a bitmap
				// representation, then encoded as PNG; any failure along the way yields null
				// rather than an exception.
				var tiff = img?.AsTiff();
				var rep  = tiff != null ? new NSBitmapImageRep(tiff) : null;
				var data = rep?.RepresentationUsingTypeProperties(NSBitmapImageFileType.Png, new NSDictionary());
				png = data?.ToArray();
			}
			catch (Exception ex)
			{
				Log.WriteInfo("[WebView] snapshot failed: {0}", ex.Message);
			}
			done?.Invoke(png);
		});
	}

	/// <summary>Hide the current surface: a Transient one is torn down;
	/// a Persistent one is detached and orderOut — alive and reusable on the next Show.</summary>
	public void Hide()
	{
		// The same retire rule as RetireCurrent: a named Persistent surface is kept, anything else
		// is torn down.
		if (_cur == null) { Log.WriteInfo("[WebView] Hide() nothing shown"); return; }
		Log.WriteInfo("[WebView] Hide() surface='{0}' policy={1}", _cur.Name, _cur.Policy);
		if (_cur.Policy == WebViewPolicy.Persistent && !string.IsNullOrEmpty(_cur.Name))
		{
			Detach(_cur);
			_kept[_cur.Name!] = _cur;
		}
		else
		{
			Teardown(_cur);
		}
		_cur = null;
	}

	/// <summary>Unlink a surface's child window from the parent and orderOut, keeping
	/// the window object and its WKWebView intact so a later Show can reattach and reuse it.</summary>
	void Detach(MacWebViewInstance? inst)
	{
		if (inst?.ChildWindow is not { } win) return;
		if (_view.Window != null) _view.Window.RemoveChildWindow(win);
		win.OrderOut(null);
	}

	void Teardown(MacWebViewInstance? inst)
	{
		if (inst?.ChildWindow is not { } win) return;
		if (inst.WebView is { } wv)
		{
			// Stop and blank the page so it does not keep running after teardown.
			wv.StopLoading();
			// Loading about:blank stops scripts and media on the page, which could otherwise keep
			// running after the window closes.
			wv.LoadRequest(new NSUrlRequest(new NSUrl("about:blank")));
			// The user-content controller retains its handler; unregister it.
			wv.Configuration.UserContentController.RemoveScriptMessageHandler(BridgeName);
		}
		if (_view.Window != null) _view.Window.RemoveChildWindow(win);
		// The content view is cleared before Close, releasing the web view from the window before
		// it is disposed.
		win.ContentView = null;
		win.OrderOut(null);
		win.Close();
		if (inst.WebView != null)
		{
			inst.WebView.Dispose();
			inst.WebView = null;
		}
		inst.ChildWindow = null;
	}

	MacWebViewInstance Create(WebViewMessageHandler? onMessage, Func<string, ExternalNavigationPolicy>? decideNavigation, string? name, WebViewPolicy policy)
	{
		var inst = new MacWebViewInstance { OnMessage = onMessage, NavigationDecision = decideNavigation, Name = name, Policy = policy };

		var configuration = new WKWebViewConfiguration();
		// Page-to-host bridge via script-message postMessage.
		configuration.UserContentController.AddScriptMessageHandler(inst, BridgeName);
		// Allow media playback without a user gesture.
		configuration.MediaTypesRequiringUserActionForPlayback = WKAudiovisualMediaTypes.None;

		// The 100x100 frame is a placeholder; Reposition sets the real frame, and the autoresizing
		// mask lets the web view follow the container.
		inst.WebView = new WKWebView(new CGRect(0, 0, 100, 100), configuration);
		inst.WebView.NavigationDelegate = inst;
		// Track the host container's size.
		inst.WebView.AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.HeightSizable;
		MacWebViewChrome.Apply(inst.WebView);
		MacWebViewChrome.EnableWebInspectorInDev(inst.WebView);

		var container = new TrackingContainer(new CGRect(0, 0, 100, 100))
		{
			AutoresizesSubviews = true,
			OnEnter = () => { if (inst.ChildWindow != null && !inst.ChildWindow.IsKeyWindow) inst.ChildWindow.MakeKeyWindow(); },
			OnExit  = () => _view.Window?.MakeKeyWindow()
		};
		container.AddSubview(inst.WebView);

		inst.ChildWindow = new WebViewChildWindow(new CGRect(0, 0, 100, 100), NSWindowStyle.Borderless, NSBackingStore.Buffered, false)
		{
			IsOpaque = true,
			BackgroundColor = NSColor.Black,
			ReleasedWhenClosed = false,
			ContentView = container
		};
		if (_view.Window != null) _view.Window.AddChildWindow(inst.ChildWindow, NSWindowOrderingMode.Above);

		return inst;
	}

	void Reposition()
	{
		if (_cur?.ChildWindow is not { } win || _view.Window == null) return;
		// ViewRect uses a top-left origin, while AppKit uses bottom-left, so Y is flipped.
		// Example: a 600-high view with Y=100 and Height=200 gives 600-100-200 = 300.
		var onBrooWindow = new CGRect(_cur.ViewRect.X, _view.Frame.Height - _cur.ViewRect.Y - _cur.ViewRect.Height, _cur.ViewRect.Width, _cur.ViewRect.Height);
		var inView   = _view.ConvertRectToView(onBrooWindow, null);
		var onScreen = _view.Window.ConvertRectToScreen(inView);
		win.SetFrame(onScreen, true);
	}
}
