using Zalsabex.Logging;

namespace Zalsabex.Audio.AirPlay;

/// <summary>
/// Helpers for the RTSP request path the pairing and SETUP handling share: the request
/// envelope and the pairing send-then-reply step with fault isolation.
/// </summary>
internal static class AirPlayRequests
{
    /// <summary>
    /// The request envelope the receiver expects. The sender headers identify the sender to
    /// every receiver; pairing requests stay quiet in the diagnostics.
    /// </summary>
    public static RTSPRequest Create(string method, string path, bool quiet, RequestSender sender)
    {
        // Paths starting with /pair- are always quiet, whatever the caller passes.
        var request = new RTSPRequest(method, path) { Quiet = quiet || path.StartsWith("/pair-", StringComparison.Ordinal) };
        request.Headers["Client-Instance"] = sender.ClientInstance;
        // DACP-ID and Active-Remote are sent only when the sender has them.
        if (sender.DacpId != null) request.Headers["DACP-ID"] = sender.DacpId;
        if (sender.ActiveRemote != null) request.Headers["Active-Remote"] = sender.ActiveRemote;
        request.Headers["User-Agent"] = sender.UserAgent;
        request.Headers["X-Apple-Client-Name"] = sender.SenderName;
        return request;
    }

    /// <summary>
    /// Sends one pairing request. A fault while handling the reply fails the pairing cleanly
    /// instead of escaping into the RTSP client.
    /// </summary>
    public static void SendPairingStep(IRTSPClient client, Logger log, RTSPRequest request, Action<Base.Status> fail, Base.ResultCallback<RTSPResponse> onReply) =>
        client.Request(request, result =>
        {
            // This callback runs inside the RTSP client. An exception escaping here would reach
            // that client instead of failing this pairing.
            try
            {
                onReply(result);
            }
            catch (Exception e)
            {
                log.WriteWarning("{0} {1}: could not handle the reply: {2}", request.Method, request.Path, e.Message);
                // Any handler fault is reported as InvalidRemoteData.
                fail(Base.Status.InvalidRemoteData);
            }
        });
}
