/// <summary>
/// Exposes a DiscOpenableAlbums to the binding layer. The ready getter casts the target and wraps
/// property_ready with MakeDynamic. album and contains each return a one-element array holding the
/// instance method of the same name, found by reflection.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_DiscOpenableAlbums {
  public static Zendazo.Runtime.Value property_get_ready(Zendazo.Runtime.Binding binding, System.Object obj) {
    var tobj = (Zalsabex.Client.Models.DiscOpenableAlbums)obj;
    return binding.MakeDynamic(tobj.property_ready);
  }


  public static System.Reflection.MethodBase[] method_album() {
    var methods = new System.Reflection.MethodBase[1];
    // Both lookups require exactly one Int64 parameter, so an overload taking another integer type
    // won't match and the slot would hold null.
    methods[0] = typeof(Zalsabex.Client.Models.DiscOpenableAlbums).GetMethod("method_album", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(System.Int64) }, null);
    return methods;
  }



  public static System.Reflection.MethodBase[] method_contains() {
    var methods = new System.Reflection.MethodBase[1];
    methods[0] = typeof(Zalsabex.Client.Models.DiscOpenableAlbums).GetMethod("method_contains", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(System.Int64) }, null);
    return methods;
  }
}
