/*
 * Tag whose criteria type can be read directly, while the criteria themselves arrive through a
 * callback.
 */
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
  [ByRef]
  public interface SmartTag : Api.Tag, SmartTagLite
  {
    string CriteriaType {get;}
    void GetCriteria(Base.ResultCallback<SmartTagCriteria> cb_result);
  }
}
