/*
 * Heartbeat channel on the default sender and receiver ids. It sends PING or PONG on request and
 * reports the type string of each incoming heartbeat through HeartBeatMessageReceived, leaving any
 * reply to subscribers.
 */
using System;
using Base;
using Zalsabex.Audio.Cast.Protobuf;
using Zalsabex.JSONExtensions;

namespace Eldelin.Audio.Cast
{
    public class CastHeartbeatChannel : CastChannel
    {
        public event Action<string> HeartBeatMessageReceived;

        public CastHeartbeatChannel(CastClient client)
            : base(client, "urn:x-cast:com.google.cast.tp.heartbeat", "sender-0", "receiver-0")
        { }

        public void SendPing()
        {
            var msg = CreateMessage(CreateTypedPayload("PING"));
            _client.SendCastMessage(msg);
        }

        public void SendPong()
        {
            var msg = CreateMessage(CreateTypedPayload("PONG"));
            _client.SendCastMessage(msg);
        }

        public override void HandleCastMessage(CastMessage msg)
        {
            // Payloads that are not a JSON object, or that lack a string type, raise no event.
            var json = JSON.JsonDecode(msg.PayloadUtf8) as JDictionary;
            if (json?.GetOptString("type") is {} type)
            {
                HeartBeatMessageReceived?.Invoke(type);
            }
        }
    }
}
