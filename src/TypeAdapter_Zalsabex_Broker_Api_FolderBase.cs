/*
 * Gives read-only access to a FolderBase's Source and Broker, each wrapped with
 * binding.MakeDynamic. Any object that casts to FolderBase is accepted.
 */
using Zendazo.Runtime;

public static class TypeAdapter_Zalsabex_Broker_Api_FolderBase
{
    public static Value property_get_source(Binding binding, object arg0)
    {
            return binding.MakeDynamic((object) ( ( (Zalsabex.Broker.Api.FolderBase)arg0 ).Source ));
    }
    public static Value property_get_broker(Binding binding, object arg0)
    {
            return binding.MakeDynamic((object) ( ( (Zalsabex.Broker.Api.FolderBase)arg0 ).Broker ));
    }
}
