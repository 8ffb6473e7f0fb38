/*
 * Sends connection-namespace CONNECT messages between any sender and receiver ids the caller
 * names, and ignores incoming messages.
 */
using Base;
using Zalsabex.Audio.Cast.Protobuf;
using Zalsabex.JSONExtensions;

namespace Eldelin.Audio.Cast
{
    public class CastConnectionChannel : CastChannel
    {
        private static string KCastConnectionNamespace = "urn:x-cast:com.google.cast.tp.connection";

        public CastConnectionChannel(CastClient client)
            : base(client, KCastConnectionNamespace, "sender-0", "receiver-0")
        { }

        public void Connect(string sender, string receiver)
        {
            var msg = CreateMessage(CreateTypedPayload("CONNECT"), KCastConnectionNamespace, receiver);
            // CreateMessage always stamps this channel's own "sender-0", so the requested sender
            // overwrites it afterwards.
            msg.SourceId = sender;
            _client.SendCastMessage(msg);
        }

        public override void HandleCastMessage(CastMessage msg)
        { }
    }
}
