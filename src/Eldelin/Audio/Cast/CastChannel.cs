/*
 * Abstract base for Cast protocol channels. Each instance holds a namespace list and fixed source
 * and destination ids, and builds CastMessage envelopes from them. Subclasses build JSON payloads
 * with CreateTypedPayload or CreateTypedRequestPayload and wrap them with CreateMessage. They then
 * send through the shared CastClient and parse incoming messages in HandleCastMessage.
 */
using Base;
using Zalsabex.Audio.Cast.Protobuf;
using Eldelin;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Eldelin.Audio.Cast
{
    public abstract class CastChannel
    {
        /// <summary>
        /// Static, so request ids are shared by every channel instance rather than counted per
        /// channel; the first id handed out is 1.
        /// </summary>
        static int _requestId = 0;
        protected readonly Logger _logger;
        /// <summary>
        /// The client to which this channel is attached.
        /// </summary>
        protected readonly CastClient _client;

        public abstract void HandleCastMessage(CastMessage msg);

        /// <summary>
        /// The Cast-specific namespaces that this channel represents.
        /// </summary>
        public List<string> Namespaces { get; }
        /// <summary>
        /// The sourceId of messages sent to the device.
        /// </summary>
        public string Sender { get; }
        /// <summary>
        /// The destinationId of messages sent to the device.
        /// </summary>
        public string Receiver { get; }

        protected CastChannel(CastClient client, IEnumerable<string> namespaces, string sender, string receiver)
        {
            _logger = new Logger(null, "castdebug", "zalsabex.broker.transport.cast_debug", new[] { "cast/client", GetType().Name });
            _client = client;
            Namespaces = new List<string>(namespaces);
            Sender = sender;
            Receiver = receiver;
        }

        protected CastChannel(CastClient client, string ns, string sender, string receiver)
            : this(client, new[] { ns }, sender, receiver)
        { }

        /// <summary>
        /// Stamps protocol version CASTV2_1_0 and the channel's own sender id. A null ns falls back
        /// to the first registered namespace, so a channel built with an empty namespace list
        /// throws here. A null receiver falls back to Receiver.
        /// </summary>
        protected CastMessage CreateMessage(CastMessage.Types.PayloadType payloadType, string? ns, string? receiver = null) =>
            new CastMessage
            {
                ProtocolVersion = CastMessage.Types.ProtocolVersion.Castv210,
                SourceId = Sender,
                DestinationId = receiver ?? Receiver,
                Namespace = ns ?? Namespaces.First(),
                PayloadType = payloadType,
            };

        protected CastMessage CreateMessage(JDictionary json, string? ns = null, string? receiver = null)
        {
            var msg = CreateMessage(CastMessage.Types.PayloadType.String, ns, receiver);
            msg.PayloadUtf8 = json.ToOneLine();
            return msg;
        }

        protected CastMessage CreateMessage(byte[] payload, string? ns = null, string? receiver = null)
        {
            var msg = CreateMessage(CastMessage.Types.PayloadType.Binary, ns, receiver);
            // CopyFrom copies the bytes, so later changes to the caller's array do not alter the
            // message.
            msg.PayloadBinary = Google.Protobuf.ByteString.CopyFrom(payload);
            return msg;
        }



        protected JDictionary CreateTypedPayload(string type)
        {
            return new JDictionary
            {
                ["type"] = type
            };
        }

        /// <summary>
        /// Interlocked.Increment keeps ids unique when channels send from several threads. The id
        /// comes back through requestId so callers can hand it to CastClient together with a reply
        /// callback.
        /// </summary>
        protected virtual JDictionary CreateTypedRequestPayload(string type, out int requestId)
        {
            requestId = Interlocked.Increment(ref _requestId);
            return new JDictionary
            {
                ["requestId"] = requestId,
                ["type"] = type,
            };
        }
    }
}
