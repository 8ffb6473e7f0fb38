/*
 * Bridges subscript reads and writes on a ZendazoTuple to runtime Values, coercing each key to int
 * through the binding.
 */
using Zendazo.Runtime;

public static class TypeAdapter_Zendazo_Runtime_ZendazoTuple
{
    // Derived opaque subscript
    public static Zendazo.Runtime.Value subscript_get(Zendazo.Runtime.Binding binding, object target, Zendazo.Runtime.Value arg0)
    {
        // Throws InvalidCastException unless target is a ZendazoTuple.
        var targetValue = (Zendazo.Runtime.ZendazoTuple)target;
        var key = (int)binding.CoerceValue(arg0, typeof(int));
        // The tuple element is wrapped with MakeDynamic before it is returned.
        return binding.MakeDynamic(targetValue.subscript_get(key));
    }

    public static void subscript_set(Zendazo.Runtime.Binding binding, object target, Zendazo.Runtime.Value arg0, Zendazo.Runtime.Value arg1)
    {
        var targetValue = (Zendazo.Runtime.ZendazoTuple)target;
        var key = (int)binding.CoerceValue(arg0, typeof(int));
        // The assigned element is coerced to Value before it is stored in the tuple.
        var value = (Zendazo.Runtime.Value)binding.CoerceValue(arg1, typeof(Zendazo.Runtime.Value));
        targetValue.subscript_set(key, value);
    }
}
