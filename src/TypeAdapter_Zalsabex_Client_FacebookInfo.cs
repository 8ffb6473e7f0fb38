/*
 * Gives scripts read-only access to the image and name members of the Facebook info object, with
 * each value wrapped by binding.MakeDynamic.
 */
using Zendazo.Runtime;

public static class TypeAdapter_Zalsabex_Client_FacebookInfo
{
    public static Value property_get_image (Binding binding, object arg__)
    {
        return binding.MakeDynamic (((Zalsabex.Client.FacebookInfo)(arg__)).property_image);
    }

    public static Value property_get_name (Binding binding, object arg__)
    {
        return binding.MakeDynamic (((Zalsabex.Client.FacebookInfo)(arg__)).property_name);
    }
}
