/*
 * Declares a disposable session contract. Callers act on lists of track ids, request more items
 * asynchronously through a result callback, check optional feedback and log support, and subscribe
 * to Changed and Persist events, where Persist also carries a message.
 */
using System;
using System.Collections.Generic;
using Base;
using Zalsabex.Broker.Api;
using IMessage = global::Messaging.IMessage;

namespace Zalsabex.Broker.Music
{
    public interface ISwimSession : IDisposable
    {
        string SwimType { get; }
        string SwimStatus { get; }
        void ThumbsUp(IList<long> trackid, bool value);
        void ThumbsDown(IList<long> trackid);
        void PickAnother(IList<long> trackid);
        /// <summary>
        /// Items are delivered through cb_result, not returned.
        /// </summary>
        void GetNextItems(int nitems, IList<long> flush_trackids, ResultCallback<IList<SwimSessionItem>> cb_result);
        void NotifyPicked(IList<long> trackids);

        /// <summary>
        /// Check SupportsFeedback before calling Feedback, and SupportsGetLog before GetLog.
        /// </summary>
        bool SupportsFeedback { get; }
        void Feedback(IList<long> trackids, string feedback);

        bool SupportsGetLog { get; }
        /// <summary>
        /// The log text is delivered through cb_log rather than returned.
        /// </summary>
        void GetLog(ResultCallback<string> cb_log);

        string DebugId { get; }
        SwimDescription Description { get; }

        event Action<ISwimSession> Changed;
        /// <summary>
        /// Handlers receive the session that raised the event along with the message.
        /// </summary>
        event Action<ISwimSession, IMessage> Persist;
    }
}
