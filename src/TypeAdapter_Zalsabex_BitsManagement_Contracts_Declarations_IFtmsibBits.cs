/*
 * Returns EnableExtraLogging from an IFtmsibBits receiver as a Value; a receiver of another type
 * makes the cast throw.
 */
using Zendazo.Runtime;
using Zalsabex.BitsManagement.Contracts.Declarations;

public static class TypeAdapter_Zalsabex_BitsManagement_Contracts_Declarations_IFtmsibBits
{
    public static Value property_get_EnableExtraLogging(Binding lbinding, object @this) => lbinding.MakeDynamic(((IFtmsibBits)@this).EnableExtraLogging);
}
