/*
 * Exposes AudioextractionserviceDebug and TagextractionserviceDebug of an IMediaLogBits receiver
 * as Value results. The two getters share nothing and can be called in any order.
 */
using Zendazo.Runtime;
using Zalsabex.BitsManagement.Contracts.Declarations;

public static class TypeAdapter_Zalsabex_BitsManagement_Contracts_Declarations_IMediaLogBits
{
    public static Value property_get_AudioextractionserviceDebug(Binding lbinding, object @this) => lbinding.MakeDynamic(((IMediaLogBits)@this).AudioextractionserviceDebug);
    public static Value property_get_TagextractionserviceDebug(Binding lbinding, object @this) => lbinding.MakeDynamic(((IMediaLogBits)@this).TagextractionserviceDebug);
}
