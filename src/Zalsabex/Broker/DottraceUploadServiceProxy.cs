using Zalsabex.ServiceProxies;

namespace Zalsabex.Broker
{
    /// <summary>
    /// Endpoint of the dotTrace upload proxy. Only its address is used: the broker posts the
    /// capture archive to UploadUrl itself. The -dottraceuploadproxy command line argument comes
    /// first, then OverrideBaseUrl (the zalsabex.broker.services.dottraceuploadproxy_base_url
    /// bit), then the compiled-in endpoint.
    /// </summary>
    internal class DottraceUploadServiceProxy : BaseProxy
    {
        public DottraceUploadServiceProxy(string baseurl = null) : base(
            defaultbaseurl: "https://dottraceupload.services.example/",
            protocolversion: 1,
            commandlinearg: "dottraceuploadproxy",
            getoverridebaseurl:     () => OverrideBaseUrl,
            getenvironment:         () => Environment,
            proxybaseurl: baseurl
        )
        {}

        public string UploadUrl => BaseUrl + "/upload";

        public static string OverrideBaseUrl = null;

        public static string Environment = null;
    }
}
