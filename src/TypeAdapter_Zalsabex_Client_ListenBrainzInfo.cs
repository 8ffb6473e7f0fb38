/*
 * Gives the script binding read-only access to the name and username members of the ListenBrainz
 * info object, each converted through binding.MakeDynamic.
 */
using Zendazo.Runtime;

public static class TypeAdapter_Zalsabex_Client_ListenBrainzInfo
{
    public static Value property_get_name (Binding binding, object arg__)
    {
        return binding.MakeDynamic (((Zalsabex.Client.ListenBrainzInfo)(arg__)).property_name);
    }

    public static Value property_get_username (Binding binding, object arg__)
    {
        return binding.MakeDynamic (((Zalsabex.Client.ListenBrainzInfo)(arg__)).property_username);
    }
}
