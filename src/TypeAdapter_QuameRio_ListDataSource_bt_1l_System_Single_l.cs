/// <summary>
/// Exposes a ListDataSource&lt;float&gt; to the Zendazo runtime binding. A count getter and an
/// integer-indexed subscript pass their results through the binding's MakeDynamic. Two lookups
/// return reflection handles for the float-taking index-of method. A subscribe/unsubscribe pair
/// attaches the binding's Handler1 to the list's Changed event and detaches it again. Every member
/// receives the target as object and casts it, so passing an object of another type throws
/// InvalidCastException.
/// </summary>
public static class TypeAdapter_QuameRio_ListDataSource_bt_1l_System_Single_l
{
    public static Zendazo.Runtime.Value property_get_count(Zendazo.Runtime.Binding _binding, object _object)
    {
        return _binding.MakeDynamic(((QuameRio.ListDataSource<float>) _object).property_count);
    }
    public static System.Reflection.MethodBase[] method_index_of()
    {
        System.Reflection.MethodBase[] _overloads = new System.Reflection.MethodBase[1];
        // Resolves the instance method constmethod_index_of(float), the same method that
        // constmethod_index_of below returns. GetMethod yields null, leaving a null entry in the
        // one-element array, if no method with that exact parameter list exists.
        _overloads[0] = typeof(QuameRio.ListDataSource<float>).GetMethod("constmethod_index_of", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] {typeof(float)}, null);
        return _overloads;
    }
    public static System.Reflection.MethodBase[] constmethod_index_of()
    {
        System.Reflection.MethodBase[] _overloads = new System.Reflection.MethodBase[1];
        _overloads[0] = typeof(QuameRio.ListDataSource<float>).GetMethod("constmethod_index_of", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] {typeof(float)}, null);
        return _overloads;
    }
    public static Zendazo.Runtime.Value subscript_get(Zendazo.Runtime.Binding _binding, object _object, Zendazo.Runtime.Value arg0)
    {
        // The script value is coerced to int through the binding first, so that subscript_get
        // receives an int index whatever numeric form the script passed.
        return _binding.MakeDynamic(((QuameRio.ListDataSource<float>) _object).subscript_get((int) _binding.CoerceValue(arg0, typeof(int))));
    }
    /// <summary>
    /// The delegate's target is the binding instance and its method is the binding's
    /// Handler1(object), so list changes call Handler1 on this particular binding.
    /// </summary>
    public static void subscribe(Zendazo.Runtime.Binding _binding, object _object)
    {
        ((QuameRio.ListDataSource<float>) _object).Changed += (System.DataSourceChangedDelegate) (object) System.Delegate.CreateDelegate(typeof(System.DataSourceChangedDelegate), _binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] {typeof(object)}, null));
    }
    /// <summary>
    /// This builds a fresh delegate instead of reusing the one from subscribe. Removal still works
    /// because delegates compare equal when their target and method match, so pass the same binding
    /// that was given to subscribe.
    /// </summary>
    public static void unsubscribe(Zendazo.Runtime.Binding _binding, object _object)
    {
        ((QuameRio.ListDataSource<float>) _object).Changed -= (System.DataSourceChangedDelegate) (object) System.Delegate.CreateDelegate(typeof(System.DataSourceChangedDelegate), _binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] {typeof(object)}, null));
    }
}
