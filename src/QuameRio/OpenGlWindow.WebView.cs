/*
 * Creates web view surfaces drawn on openGLView with the given options.
 */
using QuameRio.WebView;

namespace QuameRio;

public partial class OpenGlWindow : IWebViewSurfaceFactory
{
    public IWebViewSurface CreateWebViewSurface (WebViewSurfaceOptions options)
    {
        return new MacWebViewSurface (openGLView, options);
    }
}
