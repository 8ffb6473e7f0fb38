/*
 * Exposes EnableControl and Install from an IDotTraceBits receiver. Both getters cast the object
 * argument and hand the property value to the binding's MakeDynamic.
 */
using Zendazo.Runtime;
using Zalsabex.BitsManagement.Contracts.Declarations;

public static class TypeAdapter_Zalsabex_BitsManagement_Contracts_Declarations_IDotTraceBits
{
    public static Value property_get_EnableControl(Binding lbinding, object @this) => lbinding.MakeDynamic(((IDotTraceBits)@this).EnableControl);
    public static Value property_get_Install(Binding lbinding, object @this) => lbinding.MakeDynamic(((IDotTraceBits)@this).Install);
}
