using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
    /// <summary>
    /// Tag list view of a smart tag.
    /// </summary>
    [ByRef]
    public interface SmartTagLite : TagLite
    {
    }
}
