/*
 * Finds methods of Eldelin.Client.TwitterAuth by reflection, public or not but instance only, and
 * returns each in a one-element MethodBase array.
 */
using Zendazo.Runtime;
using System;
using System.Reflection;

public static class TypeAdapter_Eldelin_Client_TwitterAuth
{
    public static MethodBase[] method_enter_code()
    {
        MethodBase[] _bases = new MethodBase[1];
        // The Type array picks the overload by exact parameter types; if no method matches,
        // GetMethod returns null and the array holds that null.
        _bases[0] = typeof(Eldelin.Client.TwitterAuth).GetMethod("enter_code", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[2]{typeof(string), typeof(Action<string>)}, null);
        return _bases;
    }

    public static MethodBase[] method_get_launch_url()
    {
        MethodBase[] _bases = new MethodBase[1];
        _bases[0] = typeof(Eldelin.Client.TwitterAuth).GetMethod("get_launch_url", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[1]{typeof(Action<string, string>)}, null);
        return _bases;
    }
}
