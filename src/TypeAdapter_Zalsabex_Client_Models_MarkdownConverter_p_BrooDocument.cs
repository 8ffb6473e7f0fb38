/*
 * Exposes a BrooDocument's chunks and first display chunk to scripts. chunks comes from the static
 * property_get_chunks helper on brooexposure_MarkdownConverterBrooDocument, which is given the
 * document. first_display_chunk reads FirstDisplayChunk directly.
 */
using Zendazo.Runtime;
using Zalsabex.Client.Models;
public static class TypeAdapter_Zalsabex_Client_Models_MarkdownConverter_p_BrooDocument
{
    public static Value property_get_chunks(Binding binding, object boxedThis)
    {
        return binding.MakeDynamic(Zalsabex.Client.Models.MarkdownConverter.brooexposure_MarkdownConverterBrooDocument.property_get_chunks((Zalsabex.Client.Models.MarkdownConverter.BrooDocument)boxedThis));
    }
    public static Value property_get_first_display_chunk(Binding binding, object boxedThis)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.MarkdownConverter.BrooDocument)boxedThis).FirstDisplayChunk);
    }
}
