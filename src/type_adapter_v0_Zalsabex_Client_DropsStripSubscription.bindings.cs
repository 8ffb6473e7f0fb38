/// <summary>
/// Gives the Zendazo runtime reflected handles to three instance methods of
/// Zalsabex.Client.DropsStripSubscription. No properties or Changed event are exposed here, so the
/// runtime can call these methods but cannot read or observe any subscription state through this
/// adapter.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_DropsStripSubscription
{
    public static System.Reflection.MethodBase[]
    method_cancel()
    {
        return new System.Reflection.MethodBase[]{
            typeof(Zalsabex.Client.DropsStripSubscription).GetMethod("method_cancel", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[]{}, null),
        };
    }

    public static System.Reflection.MethodBase[]
    method_leave()
    {
        return new System.Reflection.MethodBase[]{
            typeof(Zalsabex.Client.DropsStripSubscription).GetMethod("method_leave", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[]{}, null),
        };
    }

    public static System.Reflection.MethodBase[]
    method_visit()
    {
        // Matches only a method_visit taking a bool and then an int, in that order. Each call
        // reruns the reflection lookup and returns a new array.
        return new System.Reflection.MethodBase[]{
            typeof(Zalsabex.Client.DropsStripSubscription).GetMethod("method_visit", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[]{typeof(bool), typeof(int) }, null),
        };
    }
}
