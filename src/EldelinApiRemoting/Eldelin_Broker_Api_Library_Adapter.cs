/*
 * Adapts the broker API library to ITypeAdapter; binding and unbinding leave objects untouched.
 */
using Zalsabex.Broker.Api.V3.Interface;
using Zalsabex.Broker.Remoting;

public partial class Eldelin_Broker_Api_Library_Adapter : ITypeAdapter
{
    public void Bind(object obj)
    {
    }

    public void Unbind(object obj)
    {
    }
}
