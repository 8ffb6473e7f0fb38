/// <summary>
/// Exposes a ZendazoMap to a dynamic binding layer through static entry points that take the
/// binding and an untyped target object. Getters cast the target, read a member and wrap the result
/// with binding.MakeDynamic. Setters and subscript access coerce incoming Value arguments through
/// binding.CoerceValue before forwarding them to the map. Method entries invoke nothing; each
/// returns a one-element MethodBase array holding an instance method of ZendazoMap, found by
/// reflection by name and exact parameter types. Several script names resolve to the same
/// constmethod_ target. No state is kept between calls.
/// </summary>
public static class TypeAdapter_Zendazo_Runtime_ZendazoMap {
  /// <summary>
  /// Reads the map's count member and hands it to MakeDynamic, which decides how the raw value
  /// becomes a Value.
  /// </summary>
  public static Zendazo.Runtime.Value property_get_count(Zendazo.Runtime.Binding binding, System.Object obj) {
    // The cast throws InvalidCastException when obj is another type; a null obj passes the cast
    // and then fails on member access.
    var tobj = (Zendazo.Runtime.ZendazoMap)obj;
    return binding.MakeDynamic(tobj.property_count);
  }


  /// <summary>
  /// Resolves to the same instance method as constmethod_contains below, so both script names call
  /// one implementation.
  /// </summary>
  public static System.Reflection.MethodBase[] method_contains() {
    // A one-element array, so a caller choosing among overloads sees exactly one candidate.
    var methods = new System.Reflection.MethodBase[1];
    // Instance with Public and NonPublic finds the method whatever its visibility but skips static
    // ones. The one-Value Type[] demands an exact single-parameter signature, and GetMethod leaves
    // null in the slot when nothing matches.
    methods[0] = typeof(Zendazo.Runtime.ZendazoMap).GetMethod("constmethod_contains", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(Zendazo.Runtime.Value) }, null);
    return methods;
  }

  public static System.Reflection.MethodBase[] constmethod_contains() {
    var methods = new System.Reflection.MethodBase[1];
    methods[0] = typeof(Zendazo.Runtime.ZendazoMap).GetMethod("constmethod_contains", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(Zendazo.Runtime.Value) }, null);
    return methods;
  }

  /// <summary>
  /// values and keys take no arguments, so their lookups pass an empty Type[] and match only the
  /// parameterless overload.
  /// </summary>
  public static System.Reflection.MethodBase[] method_values() {
    var methods = new System.Reflection.MethodBase[1];
    methods[0] = typeof(Zendazo.Runtime.ZendazoMap).GetMethod("constmethod_values", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] {  }, null);
    return methods;
  }

  public static System.Reflection.MethodBase[] constmethod_values() {
    var methods = new System.Reflection.MethodBase[1];
    methods[0] = typeof(Zendazo.Runtime.ZendazoMap).GetMethod("constmethod_values", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] {  }, null);
    return methods;
  }

  public static System.Reflection.MethodBase[] method_keys() {
    var methods = new System.Reflection.MethodBase[1];
    methods[0] = typeof(Zendazo.Runtime.ZendazoMap).GetMethod("constmethod_keys", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] {  }, null);
    return methods;
  }

  public static System.Reflection.MethodBase[] constmethod_keys() {
    var methods = new System.Reflection.MethodBase[1];
    methods[0] = typeof(Zendazo.Runtime.ZendazoMap).GetMethod("constmethod_keys", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] {  }, null);
    return methods;
  }

  /// <summary>
  /// get pairs with constmethod_get and, like contains, takes one Value key.
  /// </summary>
  public static System.Reflection.MethodBase[] method_get() {
    var methods = new System.Reflection.MethodBase[1];
    methods[0] = typeof(Zendazo.Runtime.ZendazoMap).GetMethod("constmethod_get", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(Zendazo.Runtime.Value) }, null);
    return methods;
  }

  public static System.Reflection.MethodBase[] constmethod_get() {
    var methods = new System.Reflection.MethodBase[1];
    methods[0] = typeof(Zendazo.Runtime.ZendazoMap).GetMethod("constmethod_get", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(Zendazo.Runtime.Value) }, null);
    return methods;
  }

  /// <summary>
  /// Unlike the pairs above, clear and remove have no constmethod_ twin and look up method_clear
  /// and method_remove themselves.
  /// </summary>
  public static System.Reflection.MethodBase[] method_clear() {
    var methods = new System.Reflection.MethodBase[1];
    methods[0] = typeof(Zendazo.Runtime.ZendazoMap).GetMethod("method_clear", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] {  }, null);
    return methods;
  }

  public static System.Reflection.MethodBase[] method_remove() {
    var methods = new System.Reflection.MethodBase[1];
    methods[0] = typeof(Zendazo.Runtime.ZendazoMap).GetMethod("method_remove", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(Zendazo.Runtime.Value) }, null);
    return methods;
  }

  /// <summary>
  /// clone pairs with the parameterless constmethod_clone.
  /// </summary>
  public static System.Reflection.MethodBase[] method_clone() {
    var methods = new System.Reflection.MethodBase[1];
    methods[0] = typeof(Zendazo.Runtime.ZendazoMap).GetMethod("constmethod_clone", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] {  }, null);
    return methods;
  }

  public static System.Reflection.MethodBase[] constmethod_clone() {
    var methods = new System.Reflection.MethodBase[1];
    methods[0] = typeof(Zendazo.Runtime.ZendazoMap).GetMethod("constmethod_clone", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] {  }, null);
    return methods;
  }

  /// <summary>
  /// Reads a named property: the name string goes to the map unchanged and its result is wrapped.
  /// </summary>
  public static Zendazo.Runtime.Value property_get(Zendazo.Runtime.Binding binding, System.Object obj, string property) {
    var tobj = (Zendazo.Runtime.ZendazoMap)obj;
    return binding.MakeDynamic(tobj.property_get(property));
  }

  public static void property_set(Zendazo.Runtime.Binding binding, System.Object obj, string property, Zendazo.Runtime.Value value) {
    var tobj = (Zendazo.Runtime.ZendazoMap)obj;
    // Casting through System.Object lets this compile whatever CoerceValue's declared return type
    // is; if the coerced result isn't a Value, it throws InvalidCastException at run time, before
    // property_set runs.
    tobj.property_set(property, (Zendazo.Runtime.Value)(System.Object)binding.CoerceValue(value, typeof(Zendazo.Runtime.Value)));
  }

  public static Zendazo.Runtime.Value subscript_get(Zendazo.Runtime.Binding binding, System.Object obj, Zendazo.Runtime.Value key) {
    var tobj = (Zendazo.Runtime.ZendazoMap)obj;
    // The key is coerced before the lookup, so a coercion failure throws before subscript_get is
    // reached.
    return binding.MakeDynamic(tobj.subscript_get((Zendazo.Runtime.Value)(System.Object)binding.CoerceValue(key, typeof(Zendazo.Runtime.Value))));
  }

  public static void subscript_set(Zendazo.Runtime.Binding binding, System.Object obj, Zendazo.Runtime.Value key, Zendazo.Runtime.Value value) {
    var tobj = (Zendazo.Runtime.ZendazoMap)obj;
    // The key is coerced before the value, since C# evaluates arguments left to right, and both
    // happen before subscript_set runs, so a failure in either leaves this call without effect on
    // the map.
    tobj.subscript_set((Zendazo.Runtime.Value)(System.Object)binding.CoerceValue(key, typeof(Zendazo.Runtime.Value)), (Zendazo.Runtime.Value)(System.Object)binding.CoerceValue(value, typeof(Zendazo.Runtime.Value)));
  }
}
