/*
 * Returns reflected instance members of DrooGradient, one per entry, for the Zendazo runtime to
 * invoke; nothing here is called directly.
 */
using System;
using Zendazo.Runtime;

public static class TypeAdapter_QuameRio_DrooGradient
{
    /// <summary>
    /// Selects the overload of Discard that takes no parameters.
    /// </summary>
    public static System.Reflection.MethodBase[] method_discard()
    {
        return new System.Reflection.MethodBase[] {
            typeof(global::QuameRio.DrooGradient).GetMethod("Discard", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] {  }, null)
        };
    }

    /// <summary>
    /// Selects AddStop taking a Double then a String; with no such overload the array's single
    /// entry is null.
    /// </summary>
    public static System.Reflection.MethodBase[] method_add_stop()
    {
        return new System.Reflection.MethodBase[] {
            typeof(global::QuameRio.DrooGradient).GetMethod("AddStop", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] { typeof(System.Double), typeof(System.String) }, null)
        };
    }
}
