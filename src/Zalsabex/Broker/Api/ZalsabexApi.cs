/*
 * Lists API extensions and API authorizations.
 */
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
  [ByRef]
  public interface ZalsabexApi
  {
    DataList<ZalsabexApiExtension> Extensions {get;}
    DataList<ZalsabexApiAuthorization> Authorizations {get;}
  }
}
