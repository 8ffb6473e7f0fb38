namespace QuameRio.WebView;

/// <summary>
/// Which way a webview failed. HandshakeTimeout and ContentNeverArrived are NoHandshake and
/// NoContentReady under the names the connection's watchdog uses.
/// </summary>
public enum WebViewBridgeFault
{
    None = 0,
    NoHandshake,
    HandshakeTimeout = NoHandshake,
    IncompatibleContract,
    ContentUnavailable,
    NoContentReady,
    ContentNeverArrived = NoContentReady,
    PageReportedFailure,
}
