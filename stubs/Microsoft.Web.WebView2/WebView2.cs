// Stand-in for the WebView2 WinForms control and its core: the WebView2 runtime is a host this
// machine lacks, so creating an environment fails as it does where no runtime is installed, and
// no environment or core is ever made (their members do nothing); the control itself is a plain
// control holding its bounds.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Web.WebView2.Core;

namespace Microsoft.Web.WebView2.WinForms
{
    public class WebView2 : System.Windows.Forms.Control
    {
        public CoreWebView2 CoreWebView2 { get; }

        public Color DefaultBackgroundColor { get; set; }

        /// <summary>
        /// Always returns a faulted task with PlatformNotSupportedException, and CoreWebView2
        /// always stays null. The real control builds its core here, and when no runtime is
        /// installed it fails with WebView2RuntimeNotFoundException instead.
        /// </summary>
        public Task EnsureCoreWebView2Async(CoreWebView2Environment environment)
        {
            return Task.FromException(new PlatformNotSupportedException());
        }
    }
}

namespace Microsoft.Web.WebView2.Core
{
    public enum CoreWebView2WebResourceContext
    {
        All = 0,
        Document = 1,
    }

    public enum CoreWebView2CapturePreviewImageFormat
    {
        Png = 0,
    }

    public class CoreWebView2CustomSchemeRegistration
    {
        public CoreWebView2CustomSchemeRegistration(string schemeName)
        {
        }

        public bool TreatAsSecure { get; set; }

        public bool HasAuthorityComponent { get; set; }
    }

    public class CoreWebView2EnvironmentOptions
    {
        public CoreWebView2EnvironmentOptions(string additionalBrowserArguments, string language, string targetCompatibleBrowserVersion, bool allowSingleSignOnUsingOSPrimaryAccount, List<CoreWebView2CustomSchemeRegistration> customSchemeRegistrations)
        {
        }
    }

    public class CoreWebView2Environment
    {
        private CoreWebView2Environment()
        {
        }

        /// <summary>
        /// Always faults with PlatformNotSupportedException, so no environment is ever made. The
        /// real method reports a missing runtime as WebView2RuntimeNotFoundException.
        /// </summary>
        public static Task<CoreWebView2Environment> CreateAsync(string browserExecutableFolder, string userDataFolder, CoreWebView2EnvironmentOptions options)
        {
            return Task.FromException<CoreWebView2Environment>(new PlatformNotSupportedException());
        }

        public CoreWebView2WebResourceResponse CreateWebResourceResponse(Stream content, int statusCode, string reasonPhrase, string headers) => null;
    }

    public class CoreWebView2WebResourceResponse
    {
    }

    public class CoreWebView2WebResourceRequest
    {
        public string Uri { get; }
    }

    public class CoreWebView2Deferral
    {
        public void Complete()
        {
        }
    }

    public class CoreWebView2Settings
    {
        public bool IsWebMessageEnabled { get; set; }
    }

    public class CoreWebView2WebMessageReceivedEventArgs : EventArgs
    {
        public string Source { get; }

        public string WebMessageAsJson { get; }

        public string TryGetWebMessageAsString() => null;
    }

    public class CoreWebView2NavigationStartingEventArgs : EventArgs
    {
        public string Uri { get; }

        public bool Cancel { get; set; }
    }

    public class CoreWebView2NewWindowRequestedEventArgs : EventArgs
    {
        public string Uri { get; }

        public bool Handled { get; set; }
    }

    public class CoreWebView2WebResourceRequestedEventArgs : EventArgs
    {
        public CoreWebView2WebResourceRequest Request { get; }

        public CoreWebView2WebResourceContext ResourceContext { get; }

        public CoreWebView2WebResourceResponse Response { get; set; }

        public CoreWebView2Deferral GetDeferral() => null;
    }

    public class CoreWebView2FrameCreatedEventArgs : EventArgs
    {
        public CoreWebView2Frame Frame { get; }
    }

    public class CoreWebView2Frame
    {
        public event EventHandler<CoreWebView2WebMessageReceivedEventArgs> WebMessageReceived;

        public event EventHandler<object> Destroyed;

        public event EventHandler<CoreWebView2FrameCreatedEventArgs> FrameCreated;

        public void PostWebMessageAsString(string webMessageAsString)
        {
        }
    }

    public class CoreWebView2
    {
        private CoreWebView2()
        {
        }

        public event EventHandler<CoreWebView2WebMessageReceivedEventArgs> WebMessageReceived;

        public event EventHandler<CoreWebView2NavigationStartingEventArgs> NavigationStarting;

        public event EventHandler<CoreWebView2NewWindowRequestedEventArgs> NewWindowRequested;

        public event EventHandler<CoreWebView2WebResourceRequestedEventArgs> WebResourceRequested;

        public event EventHandler<CoreWebView2FrameCreatedEventArgs> FrameCreated;

        public CoreWebView2Settings Settings { get; } = new CoreWebView2Settings();

        public string Source { get; }

        public void Navigate(string uri)
        {
        }

        public void NavigateToString(string htmlContent)
        {
        }

        public void Stop()
        {
        }

        /// <summary>
        /// Returns a null task instead of one that runs the script, so awaiting it throws
        /// NullReferenceException. The other Task-returning members of this class behave the same
        /// way.
        /// </summary>
        public Task<string> ExecuteScriptAsync(string javaScript) => null;

        public Task<string> AddScriptToExecuteOnDocumentCreatedAsync(string javaScript) => null;

        public void RemoveScriptToExecuteOnDocumentCreated(string id)
        {
        }

        public void PostWebMessageAsString(string webMessageAsString)
        {
        }

        public void AddWebResourceRequestedFilter(string uri, CoreWebView2WebResourceContext resourceContext)
        {
        }

        public void RemoveWebResourceRequestedFilter(string uri, CoreWebView2WebResourceContext resourceContext)
        {
        }

        public Task CapturePreviewAsync(CoreWebView2CapturePreviewImageFormat imageFormat, Stream imageStream) => null;
    }
}
