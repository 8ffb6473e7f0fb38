using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
    /// <summary>
    /// Tag list view of an explicit tag.
    /// </summary>
    [ByRef]
    public interface ExplicitTagLite : TagLite
    {
    }
}
