/*
 * Reads members of an Eldelin.Client.TwitterInfo receiver and wraps each value through the given
 * Binding's MakeDynamic.
 */
using Zendazo.Runtime;

public static class TypeAdapter_Eldelin_Client_TwitterInfo
{
    public static Value property_get_image(Binding arg0, object thisObj)
    {
        // A receiver of any other type makes this cast throw InvalidCastException.
        Eldelin.Client.TwitterInfo _object = (Eldelin.Client.TwitterInfo)thisObj;
        return arg0.MakeDynamic(_object.image);
    }

    public static Value property_get_name(Binding arg0, object thisObj)
    {
        Eldelin.Client.TwitterInfo _object = (Eldelin.Client.TwitterInfo)thisObj;
        return arg0.MakeDynamic(_object.name);
    }
}
