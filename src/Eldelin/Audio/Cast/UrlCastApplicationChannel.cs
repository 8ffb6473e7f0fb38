/*
 * Application channel for a URL-loading receiver app. RequestUrlLoad sends the url with a type
 * taken from the lowercased LoadType name, so Iframe becomes "iframe" and Loc becomes "loc". It
 * registers no callback and does not wait for a reply.
 */
using Base;
using Zalsabex.Audio.Cast.Protobuf;

namespace Eldelin.Audio.Cast
{
    public class UrlCastApplicationChannel : CastApplicationChannel
    {
        public enum LoadType { Iframe, Loc }
        public UrlCastApplicationChannel(CastClient client, CastReceiverChannel.ApplicationStatus appStatus)
            : base(client, new string[]{ "urn:x-cast:com.url.cast"}, appStatus)
        { }

        public void RequestUrlLoad(LoadType loadType, string url)
        {
            var requestPayload = CreateTypedRequestPayload(loadType.ToString().ToLower(), out var requestId);
            requestPayload["url"] = url;
            var msg = CreateMessage(requestPayload);
            _client.SendCastMessage(msg);
        }
    }
}
