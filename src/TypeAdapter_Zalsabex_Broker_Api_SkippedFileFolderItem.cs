/*
 * Exposes only the Reason of a SkippedFileFolderItem, read-only and wrapped with
 * binding.MakeDynamic.
 */
using Zendazo.Runtime;

public static class TypeAdapter_Zalsabex_Broker_Api_SkippedFileFolderItem
{
    public static Value property_get_reason(Binding binding, object arg0)
    {
            return binding.MakeDynamic((object) ( ( (Zalsabex.Broker.Api.SkippedFileFolderItem)arg0 ).Reason ));
    }
}
