using System;

namespace QuameRio.WebView;

/// <summary>The platform's web view as a window hosts it: placed over the engine's drawing, pointed
/// at a page, and talking to that page by script.</summary>
public interface IWebViewSurface : IDisposable
{
    bool IsAttached { get; }

    /// <summary>The URL of the document the surface shows now.</summary>
    string CurrentUrl { get; }

    /// <summary>True where the platform stamps each message with the origin of the frame that sent it.</summary>
    bool ReportsPerFrameOrigin { get; }

    void Attach(RectangleF bounds, int z);
    void Detach();
    void Change(RectangleF bounds, int z);
    void Navigate(string url);
    void LoadHtml(string html, string baseUrl);
    void ExecuteJs(string code);

    /// <summary>Runs <paramref name="js"/> at the start of every document the surface loads.</summary>
    void InjectAtDocumentStart(string js);

    /// <summary>The current render as an image, or null.</summary>
    void Snapshot(Action<byte[]> done);
}

/// <summary>A window that can host web view surfaces.</summary>
public interface IWebViewSurfaceFactory
{
    IWebViewSurface CreateWebViewSurface(WebViewSurfaceOptions options);
}

/// <summary>A surface that can be hidden without stopping the media its page plays.</summary>
public interface IWebViewMediaPreservingSurface
{
    void SuspendPreservingMedia();
    void ResumePreservingMedia(RectangleF bounds, int z);
}

/// <summary>Whether a surface outlives its host being hidden (persistent) or is closed then (ephemeral).</summary>
public enum WebViewPolicy
{
    Ephemeral,
    Persistent,
}
