/// <summary>
/// Exposes a QuameRio.ListDataSource of DropsDeckCard items to the Zendazo runtime. Count and an
/// integer subscript are read through a Binding, two lookups return reflected index_of methods, and
/// subscribe/unsubscribe attach the binding's Handler1 to the list's Changed event. Each entry
/// first casts obj to the list type, so any other type throws InvalidCastException.
/// </summary>
public static class TypeAdapter_QuameRio_ListDataSource_bt_1l_Zalsabex_Client_DropsDeckCard_l
{
    public static Zendazo.Runtime.Value
    property_get_count(Zendazo.Runtime.Binding binding, System.Object obj)
    {
        return binding.MakeDynamic((object)((QuameRio.ListDataSource<Zalsabex.Client.DropsDeckCard>)obj).property_count);
    }

    /// <summary>
    /// Resolves constmethod_index_of with a single DropsDeckCard parameter, the same lookup as the
    /// method below. If no such method exists, GetMethod yields null and the array holds one null
    /// entry.
    /// </summary>
    public static System.Reflection.MethodBase[]
    method_index_of()
    {
        return new System.Reflection.MethodBase[]{
            typeof(QuameRio.ListDataSource<Zalsabex.Client.DropsDeckCard>).GetMethod("constmethod_index_of", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[]{typeof(Zalsabex.Client.DropsDeckCard) }, null),
        };
    }

    public static System.Reflection.MethodBase[]
    constmethod_index_of()
    {
        return new System.Reflection.MethodBase[]{
            typeof(QuameRio.ListDataSource<Zalsabex.Client.DropsDeckCard>).GetMethod("constmethod_index_of", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[]{typeof(Zalsabex.Client.DropsDeckCard) }, null),
        };
    }

    public static Zendazo.Runtime.Value
    subscript_get(Zendazo.Runtime.Binding binding, System.Object obj, Zendazo.Runtime.Value argument0)
    {
        // The (int) cast unboxes CoerceValue's result, so it throws unless that result is a boxed
        // int. No range check on the index happens here.
        return binding.MakeDynamic((object)((QuameRio.ListDataSource<Zalsabex.Client.DropsDeckCard>)obj).subscript_get((int)binding.CoerceValue(argument0, typeof(int))));
    }

    public static void
    subscribe(Zendazo.Runtime.Binding binding, System.Object obj)
    {
        ((QuameRio.ListDataSource<Zalsabex.Client.DropsDeckCard>)obj).Changed += (System.DataSourceChangedDelegate)System.Delegate.CreateDelegate(typeof(System.DataSourceChangedDelegate), binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[]{typeof(System.Object)}, null));
    }

    /// <summary>
    /// A new delegate is built here, yet removal still works because delegates with equal target
    /// and method compare equal. It only detaches when given the same binding that subscribed.
    /// </summary>
    public static void
    unsubscribe(Zendazo.Runtime.Binding binding, System.Object obj)
    {
        ((QuameRio.ListDataSource<Zalsabex.Client.DropsDeckCard>)obj).Changed -= (System.DataSourceChangedDelegate)System.Delegate.CreateDelegate(typeof(System.DataSourceChangedDelegate), binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[]{typeof(System.Object)}, null));
    }
}
