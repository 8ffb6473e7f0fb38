using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using QuameRio.WebView;
using Foundation;
using WebKit;

namespace QuameRio;

/// <summary>
/// Serves the app:// scheme for WKWebView surfaces. Every request resolves through
/// <see cref="WebViewRegistry.ResolveAssetAsync"/>; the reply is marshaled back to
/// the main thread for the WKUrlSchemeTask callbacks. Replies are guarded against a
/// task WebKit already stopped (HashSet of live task handles).
/// </summary>
[Register]
internal class AppleAppSchemeHandler : NSObject, IWKUrlSchemeHandler
{
	/// <summary>
	/// Keyed by native task handle; a handle is present only from start until the reply finishes,
	/// the reply fails, or WebKit stops the task.
	/// </summary>
	readonly HashSet<nint> _live = new();

	[Export("webView:startURLSchemeTask:")]
	public void StartUrlSchemeTask(WKWebView webView, IWKUrlSchemeTask urlSchemeTask)
	{
		var handle = urlSchemeTask.Handle.Handle;
		_live.Add(handle);
		string url = urlSchemeTask.Request?.Url?.AbsoluteString ?? "";
		WebViewRegistry.ResolveAssetAsync(url, response =>
		{
			// Callbacks on WKUrlSchemeTask are made on the main thread, so an off-main reply is
			// marshaled back.
			if (NSThread.IsMain) Serve(urlSchemeTask, handle, url, response);
			else InvokeOnMainThread(() => Serve(urlSchemeTask, handle, url, response));
		});
	}

	void Serve(IWKUrlSchemeTask urlSchemeTask, nint handle, string url, WebViewAssetResponse? response)
	{
		if (!_live.Contains(handle)) return; // task was stopped — drop the bytes
		// A null response is treated as not found and answered with a 404.
		response ??= WebViewAssetResponse.NotFound;
		try
		{
			if (!response.IsFound)
			{
				Base.Log.WriteWarning("[WebView] app:// 404 for '{0}'", url);
				Respond(urlSchemeTask, url, 404, "text/plain; charset=utf-8", Array.Empty<byte>());
				return;
			}
			Respond(urlSchemeTask, url, 200, response.ContentType, response.Body);
		}
		catch (Exception ex)
		{
			Base.Log.WriteWarning("[WebView] app:// serve failed for '{0}': {1}", url, ex.Message);
			// Fail only if this call removed the handle, so a task never gets both a stop and a
			// failure.
			if (_live.Remove(handle))
			{
				try { urlSchemeTask.DidFailWithError(new NSError(new NSString("ZalsabexWebView"), 1)); }
				catch { /* task already stopped */ }
			}
		}
	}

	void Respond(IWKUrlSchemeTask task, string url, int status, string? contentType, byte[] body)
	{
		var handle = task.Handle.Handle;
		if (!_live.Contains(handle)) return; // task already stopped

		using (var headers = new NSMutableDictionary())
		{
			if (contentType != null) headers["Content-Type"] = new NSString(contentType);
			headers["Content-Length"] = new NSString((body?.Length ?? 0).ToString());
			headers["Cache-Control"] = new NSString("no-store");
			using (var nsUrl = new NSUrl(url))
			using (var response = new NSHttpUrlResponse(nsUrl, status, "HTTP/1.1", headers))
				task.DidReceiveResponse(response);
		}
		// Each callback can be followed by a stop, so liveness is checked again before the next
		// callback.
		if (!_live.Contains(handle)) return;

		if (body is { Length: > 0 })
		{
			using (var data = NSData.FromArray(body))
				task.DidReceiveData(data);
			if (!_live.Contains(handle)) return;
		}
		// Removing the handle before DidFinish means no later Serve can reply to this task again.
		if (_live.Remove(handle))
			task.DidFinish();
	}

	[Export("webView:stopURLSchemeTask:")]
	public void StopUrlSchemeTask(WKWebView webView, IWKUrlSchemeTask urlSchemeTask)
	{
		// Cancels the pending completion effectively: Serve/Respond check _live.
		_live.Remove(urlSchemeTask.Handle.Handle);
	}
}
