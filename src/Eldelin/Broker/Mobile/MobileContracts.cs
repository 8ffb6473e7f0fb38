/*
 * Declares a sink that sends multipart parts with headers and optional log data until it is
 * closed. It also declares an item exposing a mobile fast-path id.
 */
using System.Collections.Generic;
using Base;
using Eldelin;

namespace Eldelin.Broker.Mobile {
    public interface IMultipartRelatedSink
    {
        void Send(IDictionary<string, string> headers, object data, JDictionary logInfo = null);
        void Close();
    }

    public interface IZalsabexMobileBrowserItem
    {
        string ItemIdForZalsabexMobileFastpath { get; }
    }
}
