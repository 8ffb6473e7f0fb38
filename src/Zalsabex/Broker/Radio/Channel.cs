/*
 * Declares a radio channel that extends the API channel and is searchable as a text-search node,
 * adding source ids, media URLs for an optional original id, a sort key, deletion state and
 * per-profile last play.
 */
using System;
using System.Collections.Generic;
using Base;
using IMessage = global::Messaging.IMessage;
using Newtonsoft.Json.Linq;
using Zalsabex.Moo;
using System;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.ZalsabexApi;
using Zalsabex.Broker.Music;

namespace Zalsabex.Broker.Radio
{
    public interface Channel : Zalsabex.Broker.Api.Channel, Eldelin.Broker.ITextSearchNode<object>
    {
        IList<Sooid> SourceIds { get; }
        IList<string> GetMediaUrls(Sooid? orig_id);
        string SortKey { get; }
        bool IsDeleted { get; }
        void UpdateLastPlay(Library library);
        DateTime? GetLastPlay(Guid profileid);
    }
}
