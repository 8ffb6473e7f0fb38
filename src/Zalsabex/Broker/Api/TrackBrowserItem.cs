/*
 * A browser entry holding one TrackLite and a list of MediaSource values.
 */
using Zalsabex.Broker.Remoting;
using Base;

namespace Zalsabex.Broker.Api
{
    [ByRef]
    public interface TrackBrowserItem : BrowserItem
    {
        DataList<MediaSource> Sources { get; }
        TrackLite Track { get; }
    }
}
