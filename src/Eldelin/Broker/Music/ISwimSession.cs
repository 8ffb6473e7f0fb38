/*
 * Declares a disposable recommendation session identified by type, status and debug id. It takes
 * thumbs up, thumbs down and pick-another feedback on track ids. It fetches further items through
 * a callback while passing track ids to flush. Free-text feedback and a log are optional and
 * paired with Supports flags. Events fire when the session changes or has a message to persist.
 */
using System;
using System.Collections.Generic;
using Eldelin.Broker.Api;

namespace Eldelin.Broker.Music {

    public interface ISwimSession : IDisposable
    {
        string SwimType { get; }
        string SwimStatus { get; }

        void ThumbsUp(IList<long> trackid, bool value);
        void ThumbsDown(IList<long> trackid);
        void PickAnother(IList<long> trackid);

        void GetNextItems(int nitems, IList<long> flush_trackids, Base.ResultCallback<IList<SwimSessionItem>> cb_result);

        void NotifyPicked(IList<long> trackids);

        bool SupportsFeedback { get; }
        void Feedback(IList<long> trackids, string feedback);

        bool SupportsGetLog { get; }
        void GetLog(Base.ResultCallback<string> cb_log);

        string DebugId { get; }
        
        SwimDescription Description { get; }

        event Action<ISwimSession> Changed;
        event Action<ISwimSession, global::Messaging.IMessage> Persist;
    }
}
