/*
 * Returns CoverImagesEnable from an IPlaylistsBits receiver, converted to a Value by the supplied
 * binding.
 */
using Zendazo.Runtime;
using Zalsabex.BitsManagement.Contracts.Declarations;

public static class TypeAdapter_Zalsabex_BitsManagement_Contracts_Declarations_IPlaylistsBits
{
    public static Value property_get_CoverImagesEnable(Binding lbinding, object @this) => lbinding.MakeDynamic(((IPlaylistsBits)@this).CoverImagesEnable);
}
