/*
 * Maps a Review's Text and Author strings to runtime getters and setters. Setters coerce the
 * incoming Value to string before assigning it, and an object that is not a Review fails at the
 * cast.
 */
using Zendazo.Runtime;
using Zalsabex.Broker.Api;

public static class TypeAdapter_Zalsabex_Broker_Api_Review {
    public static Value property_get_text(Binding _cx, object _obj) {
        return _cx.MakeDynamic(((Review)_obj).Text);
    }
    public static Value property_get_author(Binding _cx, object _obj) {
        return _cx.MakeDynamic(((Review)_obj).Author);
    }
    public static void property_set_text(Binding _cx, object _obj, Value _newValue) {
        ((Review)_obj).Text = (string)_cx.CoerceValue(_newValue, typeof(string));
    }
    public static void property_set_author(Binding _cx, object _obj, Value _newValue) {
        ((Review)_obj).Author = (string)_cx.CoerceValue(_newValue, typeof(string));
    }
}
