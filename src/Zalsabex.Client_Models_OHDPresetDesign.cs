/*
 * Resolves the plotting method of OHDPresetDesign so the Zendazo runtime can invoke it.
 */
using System;
using System.Collections.Generic;
using Zendazo.Runtime;

public static class TypeAdapter_Zalsabex_Client_Models_OHDPresetDesign
{
    /// <summary>
    /// The overload is chosen by its eight parameters: a DrooSurface, a DrooGradient, four Doubles
    /// and two IList&lt;Int32&gt;, in that order.
    /// </summary>
    public static System.Reflection.MethodBase[] method_plot()
    {
        return new System.Reflection.MethodBase[] {
            typeof(global::Zalsabex.Client.Models.OHDPresetDesign).GetMethod("method_plot", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] { typeof(global::QuameRio.DrooSurface), typeof(global::QuameRio.DrooGradient), typeof(System.Double), typeof(System.Double), typeof(System.Double), typeof(System.Double), typeof(System.Collections.Generic.IList<System.Int32>), typeof(System.Collections.Generic.IList<System.Int32>) }, null)
        };
    }
}
