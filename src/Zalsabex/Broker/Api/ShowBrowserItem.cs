/*
 * Browser item that lists its media sources, with LibrarySources kept as a separate list.
 */
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
  [ByRef]
  public interface ShowBrowserItem : Api.BrowserItem
  {
    DataList<MediaSource> Sources {get;}
    DataList<MediaSource> LibrarySources {get;}
  }
}
