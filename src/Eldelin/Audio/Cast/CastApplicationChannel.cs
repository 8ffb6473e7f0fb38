/*
 * Base for channels that talk to a launched receiver application: messages go to the application's
 * transport id rather than the platform receiver, the sender id is random, and incoming messages
 * are ignored.
 */
using System;
using Zalsabex.Audio.Cast.Protobuf;

namespace Eldelin.Audio.Cast
{
    public class CastApplicationChannel : CastChannel
    {
        private static readonly Random _random = new();
        /// <summary>
        /// Yields ids such as "sender-4821"; because Next excludes its upper bound, the number runs
        /// from 1 to 99998.
        /// </summary>
        private static string GenerateSenderId() => "sender-" + _random.Next(1, 99999);
        public string AppId { get; }
        public string SessionId { get; }

        public CastApplicationChannel(CastClient client, string[] namespaces, CastReceiverChannel.ApplicationStatus appStatus)
            : base(client, namespaces, GenerateSenderId(), appStatus.TransportId)
        {
            AppId = appStatus.AppId;
            SessionId = appStatus.SessionId;
        }

        public override void HandleCastMessage(CastMessage msg)
        { }
    }
}
