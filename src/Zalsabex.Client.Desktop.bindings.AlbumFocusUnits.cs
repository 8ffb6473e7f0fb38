/// <summary>
/// Exposes members of several focus-unit model types to the Zendazo runtime through static adapter
/// functions that take a Binding and an untyped target object. Each getter casts the object to its
/// concrete model type, reads one member and wraps the result with Binding.MakeDynamic. Subscript
/// getters first convert the runtime index into a nullable enum with Binding.CoerceValue and then
/// call the model's subscript_get. The method_ functions invoke nothing; they return reflection
/// handles to model methods for the caller to use. The generic SetFocusUnit gets one adapter class
/// per closed element type, ImageSize and AlbumType, and both classes have the same shape.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_AlbumMainImageSizesFocusUnit {
    public static Zendazo.Runtime.Value subscript_get(Zendazo.Runtime.Binding b, object obj, Zendazo.Runtime.Value idx) {
        // The cast throws InvalidCastException if obj is not an AlbumMainImageSizesFocusUnit.
        // Unboxing the coerced index to ImageSize? accepts a null result as well as a boxed
        // ImageSize, so the model can receive either.
        return b.MakeDynamic(((Zalsabex.Client.Models.AlbumMainImageSizesFocusUnit)obj).subscript_get((System.Nullable<Zalsabex.Broker.Api.ImageSize>)b.CoerceValue(idx, typeof(System.Nullable<Zalsabex.Broker.Api.ImageSize>))));
    }
}
public static class TypeAdapter_Zalsabex_Client_Models_SetFocusUnit_bt_1l_Zalsabex_Broker_Api_ImageSize_l {
    public static Zendazo.Runtime.Value property_get_list(Zendazo.Runtime.Binding b, object obj) {
        // property_list is read from the model on every call and nothing is cached here, so the
        // runtime sees the set's current contents.
        return b.MakeDynamic(((Zalsabex.Client.Models.SetFocusUnit<Zalsabex.Broker.Api.ImageSize>)obj).property_list);
    }
    public static Zendazo.Runtime.Value property_get_count(Zendazo.Runtime.Binding b, object obj) {
        // Wraps the model's count as-is, with no conversion beyond MakeDynamic.
        return b.MakeDynamic(((Zalsabex.Client.Models.SetFocusUnit<Zalsabex.Broker.Api.ImageSize>)obj).property_count);
    }
    public static System.Reflection.MethodBase[] method_add() {
        // GetMethod with an exact one-element Type[] matches only an overload taking a single
        // ImageSize, and the flags let it find non-public instance methods too. If nothing
        // matches, GetMethod returns null and the array holds that null rather than being empty.
        return new System.Reflection.MethodBase[] { typeof(Zalsabex.Client.Models.SetFocusUnit<Zalsabex.Broker.Api.ImageSize>).GetMethod("method_add", System.Reflection.BindingFlags.FlattenHierarchy | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(Zalsabex.Broker.Api.ImageSize) }, null) };
    }
    public static System.Reflection.MethodBase[] method_toggle() {
        // This lookup works like method_add. If the model's parameter type changes, this Type[]
        // must change with it, or the lookup finds nothing.
        return new System.Reflection.MethodBase[] { typeof(Zalsabex.Client.Models.SetFocusUnit<Zalsabex.Broker.Api.ImageSize>).GetMethod("method_toggle", System.Reflection.BindingFlags.FlattenHierarchy | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(Zalsabex.Broker.Api.ImageSize) }, null) };
    }
    public static System.Reflection.MethodBase[] method_remove() {
        // The lookup is repeated on every call; the MethodBase array is not stored between calls.
        return new System.Reflection.MethodBase[] { typeof(Zalsabex.Client.Models.SetFocusUnit<Zalsabex.Broker.Api.ImageSize>).GetMethod("method_remove", System.Reflection.BindingFlags.FlattenHierarchy | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(Zalsabex.Broker.Api.ImageSize) }, null) };
    }
}
public static class TypeAdapter_Zalsabex_Client_Models_AlbumTypesFocusUnit {
    public static Zendazo.Runtime.Value subscript_get(Zendazo.Runtime.Binding b, object obj, Zendazo.Runtime.Value idx) {
        // This is the AlbumType counterpart of the image-size subscript. The index is coerced to
        // AlbumType? before the model sees it.
        return b.MakeDynamic(((Zalsabex.Client.Models.AlbumTypesFocusUnit)obj).subscript_get((System.Nullable<Zalsabex.Broker.Api.AlbumType>)b.CoerceValue(idx, typeof(System.Nullable<Zalsabex.Broker.Api.AlbumType>))));
    }
}
public static class TypeAdapter_Zalsabex_Client_Models_SetFocusUnit_bt_1l_Zalsabex_Broker_Api_AlbumType_l {
    public static Zendazo.Runtime.Value property_get_list(Zendazo.Runtime.Binding b, object obj) {
        return b.MakeDynamic(((Zalsabex.Client.Models.SetFocusUnit<Zalsabex.Broker.Api.AlbumType>)obj).property_list);
    }
    public static Zendazo.Runtime.Value property_get_count(Zendazo.Runtime.Binding b, object obj) {
        return b.MakeDynamic(((Zalsabex.Client.Models.SetFocusUnit<Zalsabex.Broker.Api.AlbumType>)obj).property_count);
    }
    public static System.Reflection.MethodBase[] method_add() {
        // This mirrors the ImageSize adapter, but the argument type here is AlbumType, so each
        // closed generic type resolves its own method.
        return new System.Reflection.MethodBase[] { typeof(Zalsabex.Client.Models.SetFocusUnit<Zalsabex.Broker.Api.AlbumType>).GetMethod("method_add", System.Reflection.BindingFlags.FlattenHierarchy | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(Zalsabex.Broker.Api.AlbumType) }, null) };
    }
    public static System.Reflection.MethodBase[] method_toggle() {
        return new System.Reflection.MethodBase[] { typeof(Zalsabex.Client.Models.SetFocusUnit<Zalsabex.Broker.Api.AlbumType>).GetMethod("method_toggle", System.Reflection.BindingFlags.FlattenHierarchy | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(Zalsabex.Broker.Api.AlbumType) }, null) };
    }
    public static System.Reflection.MethodBase[] method_remove() {
        return new System.Reflection.MethodBase[] { typeof(Zalsabex.Client.Models.SetFocusUnit<Zalsabex.Broker.Api.AlbumType>).GetMethod("method_remove", System.Reflection.BindingFlags.FlattenHierarchy | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(Zalsabex.Broker.Api.AlbumType) }, null) };
    }
}
public static class TypeAdapter_Zalsabex_Client_Models_AlbumLiteFocusUnit {
    public static Zendazo.Runtime.Value property_get_value(Zendazo.Runtime.Binding b, object obj) {
        // Reads the member named Value, not a property_ accessor like the set adapters use.
        return b.MakeDynamic(((Zalsabex.Client.Models.AlbumLiteFocusUnit)obj).Value);
    }
}
