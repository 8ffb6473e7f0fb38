/*
 * Exposes GenreRulesCsvUrl and Randomness from an IRadioV2Bits receiver. The URL is returned as
 * read; nothing here fetches or validates it.
 */
using Zendazo.Runtime;
using Zalsabex.BitsManagement.Contracts.Declarations;

public static class TypeAdapter_Zalsabex_BitsManagement_Contracts_Declarations_IRadioV2Bits
{
    public static Value property_get_GenreRulesCsvUrl(Binding lbinding, object @this) => lbinding.MakeDynamic(((IRadioV2Bits)@this).GenreRulesCsvUrl);
    public static Value property_get_Randomness(Binding lbinding, object @this) => lbinding.MakeDynamic(((IRadioV2Bits)@this).Randomness);
}
