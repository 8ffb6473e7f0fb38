/*
 * Reads ImageRetryCooldownSec from an IDeviceDbBits receiver on each call and wraps it with the
 * binding's MakeDynamic.
 */
using Zendazo.Runtime;
using Zalsabex.BitsManagement.Contracts.Declarations;

public static class TypeAdapter_Zalsabex_BitsManagement_Contracts_Declarations_IDeviceDbBits
{
    public static Value property_get_ImageRetryCooldownSec(Binding lbinding, object @this) => lbinding.MakeDynamic(((IDeviceDbBits)@this).ImageRetryCooldownSec);
}
