/*
 * Exposes a tag result's selected and tag members to the script binding. Only selected has a
 * setter, so tag stays read-only from scripts.
 */
using Zendazo.Runtime;

public static class TypeAdapter_Zalsabex_Client_TagRet
{
    public static Value property_get_selected (Binding binding, object arg__)
    {
        return binding.MakeDynamic (((Zalsabex.Client.TagRet)(arg__)).property_selected);
    }

    public static Value property_get_tag (Binding binding, object arg__)
    {
        return binding.MakeDynamic (((Zalsabex.Client.TagRet)(arg__)).property_tag);
    }

    public static void property_set_selected (Binding binding, object arg__, Value arg_)
    {
        ((Zalsabex.Client.TagRet)(arg__)).property_selected = (string)(binding.CoerceValue (arg_, typeof (string)));
    }
}
