/*
 * Gives the script binding read-only access to a scrobbler's image, name and username, each cast
 * from the untyped instance and wrapped by binding.MakeDynamic.
 */
using Zendazo.Runtime;

public static class TypeAdapter_Zalsabex_Client_ScrobblerInfo
{
    public static Value property_get_image (Binding binding, object arg__)
    {
        return binding.MakeDynamic (((Zalsabex.Client.ScrobblerInfo)(arg__)).property_image);
    }

    public static Value property_get_name (Binding binding, object arg__)
    {
        return binding.MakeDynamic (((Zalsabex.Client.ScrobblerInfo)(arg__)).property_name);
    }

    public static Value property_get_username (Binding binding, object arg__)
    {
        return binding.MakeDynamic (((Zalsabex.Client.ScrobblerInfo)(arg__)).property_username);
    }
}
