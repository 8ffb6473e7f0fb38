/*
 * Exposes System.DateTime values to the Zendazo runtime through static adapter members. Property
 * getters unbox the incoming object to DateTime, pass it to a matching static helper on
 * Zalsabex.Client.brooexposure_DateTime, and wrap the helper's result with binding.MakeDynamic.
 * Method entries instead return reflected MethodBase arrays pointing at static constmethod_
 * helpers on the same class. Those helpers take the DateTime as their first parameter and any call
 * arguments after it. Each method_ entry and its constmethod_ twin resolve the very same helper.
 * Nothing here holds state, and every call repeats its lookup or computation from scratch.
 */
using System;
using System.Reflection;
using Zendazo.Runtime;

/// <summary>
/// Getters share the (Binding, object) to Value signature, and method entries take no arguments and
/// return MethodBase[].
/// </summary>
public static class TypeAdapter_System_DateTime {
    /// <summary>
    /// The cast is an unboxing conversion, so obj must be a boxed DateTime. A null obj throws
    /// NullReferenceException, and a boxed value of another type throws InvalidCastException,
    /// before the helper runs. The helper's return value is handed to binding.MakeDynamic to
    /// produce the Value the caller receives.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_total_milliseconds(global::Zendazo.Runtime.Binding binding, object obj) {
        return binding.MakeDynamic(Zalsabex.Client.brooexposure_DateTime.property_get_total_milliseconds((System.DateTime)obj));
    }
    public static Zendazo.Runtime.Value property_get_total_seconds(global::Zendazo.Runtime.Binding binding, object obj) {
        return binding.MakeDynamic(Zalsabex.Client.brooexposure_DateTime.property_get_total_seconds((System.DateTime)obj));
    }
    /// <summary>
    /// Whatever the helper returns, string or number, is wrapped by MakeDynamic the same way; the
    /// adapter does no conversion of its own.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_time_as_string(global::Zendazo.Runtime.Binding binding, object obj) {
        return binding.MakeDynamic(Zalsabex.Client.brooexposure_DateTime.property_get_time_as_string((System.DateTime)obj));
    }
    public static Zendazo.Runtime.Value property_get_days_ago(global::Zendazo.Runtime.Binding binding, object obj) {
        return binding.MakeDynamic(Zalsabex.Client.brooexposure_DateTime.property_get_days_ago((System.DateTime)obj));
    }
    /// <summary>
    /// Same unbox, compute and wrap pattern as the millisecond getter; only the
    /// brooexposure_DateTime helper being called differs.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_second(global::Zendazo.Runtime.Binding binding, object obj) {
        return binding.MakeDynamic(Zalsabex.Client.brooexposure_DateTime.property_get_second((System.DateTime)obj));
    }
    public static Zendazo.Runtime.Value property_get_minute(global::Zendazo.Runtime.Binding binding, object obj) {
        return binding.MakeDynamic(Zalsabex.Client.brooexposure_DateTime.property_get_minute((System.DateTime)obj));
    }
    public static Zendazo.Runtime.Value property_get_hour(global::Zendazo.Runtime.Binding binding, object obj) {
        return binding.MakeDynamic(Zalsabex.Client.brooexposure_DateTime.property_get_hour((System.DateTime)obj));
    }
    public static Zendazo.Runtime.Value property_get_day_of_week(global::Zendazo.Runtime.Binding binding, object obj) {
        return binding.MakeDynamic(Zalsabex.Client.brooexposure_DateTime.property_get_day_of_week((System.DateTime)obj));
    }
    public static Zendazo.Runtime.Value property_get_day(global::Zendazo.Runtime.Binding binding, object obj) {
        return binding.MakeDynamic(Zalsabex.Client.brooexposure_DateTime.property_get_day((System.DateTime)obj));
    }
    public static Zendazo.Runtime.Value property_get_month(global::Zendazo.Runtime.Binding binding, object obj) {
        return binding.MakeDynamic(Zalsabex.Client.brooexposure_DateTime.property_get_month((System.DateTime)obj));
    }
    public static Zendazo.Runtime.Value property_get_year(global::Zendazo.Runtime.Binding binding, object obj) {
        return binding.MakeDynamic(Zalsabex.Client.brooexposure_DateTime.property_get_year((System.DateTime)obj));
    }

    /// <summary>
    /// GetMethod matches by name, by static binding flags that cover both public and non-public
    /// members, and by the exact parameter list (DateTime). The helper's visibility therefore does
    /// not matter, but its signature does. If no static constmethod_to_iso_string(DateTime) exists,
    /// GetMethod returns null, and the array holds one null element rather than throwing. Every
    /// call builds a new array and repeats the reflection lookup.
    /// </summary>
    public static MethodBase[] method_to_iso_string() {
        return new MethodBase[] { typeof(Zalsabex.Client.brooexposure_DateTime).GetMethod("constmethod_to_iso_string", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static, null, new Type[] { typeof(System.DateTime) }, null) };
    }
    /// <summary>
    /// Identical to method_to_iso_string, since both names resolve to the one
    /// constmethod_to_iso_string helper. Editing one lookup without the other makes the two names
    /// call different code.
    /// </summary>
    public static MethodBase[] constmethod_to_iso_string() {
        return new MethodBase[] { typeof(Zalsabex.Client.brooexposure_DateTime).GetMethod("constmethod_to_iso_string", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static, null, new Type[] { typeof(System.DateTime) }, null) };
    }
    /// <summary>
    /// The parameter list is (DateTime, int), with the receiver first and the amount second. A
    /// helper taking long or double would not match and would leave a null entry. The add_hours,
    /// add_minutes and add_seconds pairs below use the same (DateTime, int) shape.
    /// </summary>
    public static MethodBase[] method_add_days() {
        return new MethodBase[] { typeof(Zalsabex.Client.brooexposure_DateTime).GetMethod("constmethod_add_days", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static, null, new Type[] { typeof(System.DateTime), typeof(int) }, null) };
    }
    public static MethodBase[] constmethod_add_days() {
        return new MethodBase[] { typeof(Zalsabex.Client.brooexposure_DateTime).GetMethod("constmethod_add_days", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static, null, new Type[] { typeof(System.DateTime), typeof(int) }, null) };
    }
    public static MethodBase[] method_add_hours() {
        return new MethodBase[] { typeof(Zalsabex.Client.brooexposure_DateTime).GetMethod("constmethod_add_hours", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static, null, new Type[] { typeof(System.DateTime), typeof(int) }, null) };
    }
    public static MethodBase[] constmethod_add_hours() {
        return new MethodBase[] { typeof(Zalsabex.Client.brooexposure_DateTime).GetMethod("constmethod_add_hours", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static, null, new Type[] { typeof(System.DateTime), typeof(int) }, null) };
    }
    public static MethodBase[] method_add_minutes() {
        return new MethodBase[] { typeof(Zalsabex.Client.brooexposure_DateTime).GetMethod("constmethod_add_minutes", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static, null, new Type[] { typeof(System.DateTime), typeof(int) }, null) };
    }
    public static MethodBase[] constmethod_add_minutes() {
        return new MethodBase[] { typeof(Zalsabex.Client.brooexposure_DateTime).GetMethod("constmethod_add_minutes", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static, null, new Type[] { typeof(System.DateTime), typeof(int) }, null) };
    }
    public static MethodBase[] method_add_seconds() {
        return new MethodBase[] { typeof(Zalsabex.Client.brooexposure_DateTime).GetMethod("constmethod_add_seconds", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static, null, new Type[] { typeof(System.DateTime), typeof(int) }, null) };
    }
    public static MethodBase[] constmethod_add_seconds() {
        return new MethodBase[] { typeof(Zalsabex.Client.brooexposure_DateTime).GetMethod("constmethod_add_seconds", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static, null, new Type[] { typeof(System.DateTime), typeof(int) }, null) };
    }
    /// <summary>
    /// Takes only the DateTime, unlike tostring_cs below, which adds a string parameter.
    /// </summary>
    public static MethodBase[] method_to_string() {
        return new MethodBase[] { typeof(Zalsabex.Client.brooexposure_DateTime).GetMethod("constmethod_to_string", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static, null, new Type[] { typeof(System.DateTime) }, null) };
    }
    public static MethodBase[] constmethod_to_string() {
        return new MethodBase[] { typeof(Zalsabex.Client.brooexposure_DateTime).GetMethod("constmethod_to_string", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static, null, new Type[] { typeof(System.DateTime) }, null) };
    }
    /// <summary>
    /// Looks up constmethod_tostring_cs(DateTime, string). The string argument goes to the helper
    /// as is, and its meaning is up to that helper.
    /// </summary>
    public static MethodBase[] method_tostring_cs() {
        return new MethodBase[] { typeof(Zalsabex.Client.brooexposure_DateTime).GetMethod("constmethod_tostring_cs", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static, null, new Type[] { typeof(System.DateTime), typeof(string) }, null) };
    }
    public static MethodBase[] constmethod_tostring_cs() {
        return new MethodBase[] { typeof(Zalsabex.Client.brooexposure_DateTime).GetMethod("constmethod_tostring_cs", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static, null, new Type[] { typeof(System.DateTime), typeof(string) }, null) };
    }
    /// <summary>
    /// The second parameter is DateTime?, so the helper accepts a missing comparison value. A
    /// helper declared with plain DateTime would not match this lookup, and the entry would be
    /// null.
    /// </summary>
    public static MethodBase[] method_is_equal() {
        return new MethodBase[] { typeof(Zalsabex.Client.brooexposure_DateTime).GetMethod("constmethod_is_equal", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static, null, new Type[] { typeof(System.DateTime), typeof(System.DateTime?) }, null) };
    }
    public static MethodBase[] constmethod_is_equal() {
        return new MethodBase[] { typeof(Zalsabex.Client.brooexposure_DateTime).GetMethod("constmethod_is_equal", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static, null, new Type[] { typeof(System.DateTime), typeof(System.DateTime?) }, null) };
    }
    /// <summary>
    /// Same (DateTime, DateTime?) signature as is_equal; only the helper name differs.
    /// </summary>
    public static MethodBase[] method_is_after() {
        return new MethodBase[] { typeof(Zalsabex.Client.brooexposure_DateTime).GetMethod("constmethod_is_after", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static, null, new Type[] { typeof(System.DateTime), typeof(System.DateTime?) }, null) };
    }
    public static MethodBase[] constmethod_is_after() {
        return new MethodBase[] { typeof(Zalsabex.Client.brooexposure_DateTime).GetMethod("constmethod_is_after", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static, null, new Type[] { typeof(System.DateTime), typeof(System.DateTime?) }, null) };
    }
    /// <summary>
    /// Same (DateTime, DateTime?) signature again, resolved to constmethod_is_before.
    /// </summary>
    public static MethodBase[] method_is_before() {
        return new MethodBase[] { typeof(Zalsabex.Client.brooexposure_DateTime).GetMethod("constmethod_is_before", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static, null, new Type[] { typeof(System.DateTime), typeof(System.DateTime?) }, null) };
    }
    public static MethodBase[] constmethod_is_before() {
        return new MethodBase[] { typeof(Zalsabex.Client.brooexposure_DateTime).GetMethod("constmethod_is_before", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static, null, new Type[] { typeof(System.DateTime), typeof(System.DateTime?) }, null) };
    }
}
