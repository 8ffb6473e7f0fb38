/// <summary>
/// Reflection lookups for Checks: both functions return a one-element array holding the instance
/// method constmethod_can_xls(object), matched by exact signature among public and non-public
/// members. The element is null if no such method exists.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_Checks
{
    public static System.Reflection.MethodBase[] method_can_xls()
    {
        return new System.Reflection.MethodBase[]{ typeof(global::Zalsabex.Client.Models.Checks).GetMethod("constmethod_can_xls", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[]{ typeof(object) }, null ) };
    }
    public static System.Reflection.MethodBase[] constmethod_can_xls()
    {
        return new System.Reflection.MethodBase[]{ typeof(global::Zalsabex.Client.Models.Checks).GetMethod("constmethod_can_xls", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[]{ typeof(object) }, null ) };
    }
}
