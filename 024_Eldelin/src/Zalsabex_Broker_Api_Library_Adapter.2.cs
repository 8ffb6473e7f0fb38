using Zalsabex;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Broadcasting;
using Zalsabex.Broker.Concurrency;
using Zalsabex.Broker.Core;
using Zalsabex.Broker.Messages;
using Zalsabex.Broker.Remoting;
using Zalsabex.Broker.Type;
using Zalsabex.Primitives;

public partial class Zalsabex_Broker_Api_Library_Adapter : ITypeAdapter
{
    /// <summary>
    /// Accepts any argument, including null, and has no effect.
    /// </summary>
    public void Bind(object obj)
    {
    }
    /// <summary>
    /// Like Bind, ignores its argument and changes no state.
    /// </summary>
    public void Unbind(object obj)
    {
    }
}
