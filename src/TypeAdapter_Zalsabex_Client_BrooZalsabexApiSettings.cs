/*
 * Lets the script binding read two members of the API settings object and find three of its
 * instance methods by reflection. Each method_ function returns a one-element MethodBase array
 * from Type.GetMethod, which searches public and non-public instance methods for an exact
 * parameter list. If no overload matches, that single element is null.
 */
using System;
using System.Reflection;
using Zendazo.Runtime;

public static class TypeAdapter_Zalsabex_Client_BrooZalsabexApiSettings
{
    public static Value property_get_settings (Binding binding, object arg__)
    {
        return binding.MakeDynamic (((Zalsabex.Client.BrooZalsabexApiSettings)(arg__)).property_settings);
    }

    public static Value property_get_layout (Binding binding, object arg__)
    {
        return binding.MakeDynamic (((Zalsabex.Client.BrooZalsabexApiSettings)(arg__)).property_layout);
    }

    /// <summary>
    /// The empty Type array selects only the parameterless overload.
    /// </summary>
    public static MethodBase[] method_discard ()
    {
        return new MethodBase[] { typeof (Zalsabex.Client.BrooZalsabexApiSettings).GetMethod ("method_discard", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new System.Type[] { }, null) };
    }

    /// <summary>
    /// The lookup matches a string, the ExtensionSettings and a callback taking a string and a
    /// button-press result, in that order. If the target's signature changes and this array does
    /// not, the lookup misses.
    /// </summary>
    public static MethodBase[] method_button_press ()
    {
        return new MethodBase[] { typeof (Zalsabex.Client.BrooZalsabexApiSettings).GetMethod ("method_button_press", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new System.Type[] { typeof (string), typeof (Zalsabex.Client.ExtensionSettings), typeof (System.Action<string, Zalsabex.Broker.Api.ZalsabexApiSettingsButtonPressResult>) }, null) };
    }

    /// <summary>
    /// Save takes the settings, a ZendazoMap of values and a flag, then reports a string and a save
    /// result through the callback.
    /// </summary>
    public static MethodBase[] method_save ()
    {
        return new MethodBase[] { typeof (Zalsabex.Client.BrooZalsabexApiSettings).GetMethod ("method_save", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new System.Type[] { typeof (Zalsabex.Client.ExtensionSettings), typeof (Zendazo.Runtime.ZendazoMap), typeof (bool), typeof (System.Action<string, Zalsabex.Broker.Api.ZalsabexApiSettingsSaveResult>) }, null) };
    }
}
