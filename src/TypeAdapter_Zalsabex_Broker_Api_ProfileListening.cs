/*
 * Lets the Binding read the play-time figures and dates of a ProfileListening, reach two of its
 * operations and follow its Changed event. Getters wrap each property with MakeDynamic. The
 * method_ members run nothing themselves: each returns a one-element MethodBase array found by
 * reflection. One entry is a static helper on brooexposure_BROKERProfileListening, and the other
 * is the instance method Discard. subscribe and unsubscribe pair up on Changed through binding's
 * Handler1.
 */
using System;
using System.Collections.Immutable;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Linq.Expressions;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using Zalsabex.Client;
using Zalsabex.Broker.Api;
using Zalsabex.Platform;
using Zalsabex.Client;
using Zalsabex.BitsManagement;
using Zendazo.Runtime;
using Zalsabex.Client;
using Zalsabex.Broker.Api;
using Zalsabex.Platform;
using Zalsabex.Client;
using Zalsabex.BitsManagement;

public static class TypeAdapter_Zalsabex_Broker_Api_ProfileListening
{

    public static Value property_get_weekly_play_time_minutes(Binding binding, object data) { return binding.MakeDynamic(((global::Zalsabex.Broker.Api.ProfileListening)data).WeeklyPlayTimeMinutes); }

    public static Value property_get_total_play_time_minutes(Binding binding, object data) { return binding.MakeDynamic(((global::Zalsabex.Broker.Api.ProfileListening)data).TotalPlayTimeMinutes); }

    public static Value property_get_max_weekly_play_time_minutes(Binding binding, object data) { return binding.MakeDynamic(((global::Zalsabex.Broker.Api.ProfileListening)data).MaxWeeklyPlayTimeMinutes); }

    public static Value property_get_max_daily_play_time_minutes(Binding binding, object data) { return binding.MakeDynamic(((global::Zalsabex.Broker.Api.ProfileListening)data).MaxDailyPlayTimeMinutes); }

    /// <summary>
    /// Dates is handed to MakeDynamic in whatever form the property holds; no conversion happens
    /// here.
    /// </summary>
    public static Value property_get_dates(Binding binding, object data) { return binding.MakeDynamic(((global::Zalsabex.Broker.Api.ProfileListening)data).Dates); }

    public static Value property_get_daily_play_time_minutes(Binding binding, object data) { return binding.MakeDynamic(((global::Zalsabex.Broker.Api.ProfileListening)data).DailyPlayTimeMinutes); }

    /// <summary>
    /// The helper is static and takes the ProfileListening first, then two Int32 values and an
    /// Action&lt;string, ProfileListeningDetails&gt; callback. GetMethod matches these exact types
    /// in this order. If no such overload exists, it yields null, which leaves a null element in
    /// the array.
    /// </summary>
    public static MethodBase[] method_get_details()
    {
            var methods = new MethodBase[1];

            methods[0] = typeof(global::Zalsabex.Client.brooexposure_BROKERProfileListening).GetMethod("method_get_details", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null, new Type[] { typeof(global::Zalsabex.Broker.Api.ProfileListening),typeof(System.Int32),typeof(System.Int32),typeof(global::System.Action<System.String,global::Zalsabex.Broker.Api.ProfileListeningDetails>) }, null);

            return methods;
    }

    public static MethodBase[] method_discard()
    {
            var methods = new MethodBase[1];

            // An empty Type array selects the parameterless Discard overload. Because the Instance
            // flag is used, whoever invokes it must supply a ProfileListening as the target.
            methods[0] = typeof(global::Zalsabex.Broker.Api.ProfileListening).GetMethod("Discard", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { }, null);

            return methods;
    }

    /// <summary>
    /// Each call adds another Handler1 delegate bound to binding. The delegate receives the
    /// ProfileListening through Handler1's object parameter.
    /// </summary>
    public static void subscribe(Binding binding, object data) { ((global::Zalsabex.Broker.Api.ProfileListening)data).Changed += (System.Action<global::Zalsabex.Broker.Api.ProfileListening>)Delegate.CreateDelegate(typeof(global::System.Action<global::Zalsabex.Broker.Api.ProfileListening>), binding, typeof(global::Zendazo.Runtime.Binding).GetMethod("Handler1", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { typeof(object) }, null)); }

    /// <summary>
    /// Removal works with a newly created delegate because delegates with the same target and
    /// method compare equal.
    /// </summary>
    public static void unsubscribe(Binding binding, object data) { ((global::Zalsabex.Broker.Api.ProfileListening)data).Changed -= (System.Action<global::Zalsabex.Broker.Api.ProfileListening>)Delegate.CreateDelegate(typeof(global::System.Action<global::Zalsabex.Broker.Api.ProfileListening>), binding, typeof(global::Zendazo.Runtime.Binding).GetMethod("Handler1", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { typeof(object) }, null)); }
}
