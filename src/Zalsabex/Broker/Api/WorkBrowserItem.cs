/*
 * Browser row wrapping one WorkLite.
 */
using System.Runtime.CompilerServices;

namespace Zalsabex.Broker.Api {
[Remoting.ByRef]
public interface WorkBrowserItem : BrowserItem {
    WorkLite Work { get; }
}

}
