/*
 * Adapts EditRefUnit<string> for the Zendazo runtime with static accessors that take the target as
 * an untyped object and cast it to the closed generic type. Getters pass the value they read
 * through binding.MakeDynamic. Two setters, preference and value_edit, first run the incoming
 * Value through binding.CoerceValue, targeting the property's own type, and then assign it. Every
 * other property can only be read from here. method_revert returns MethodBase metadata and does
 * not call the method.
 */
using Zendazo.Runtime;
using System;
using System.Reflection;

public static class TypeAdapter_Zalsabex_Client_Models_EditRefUnit_bt_1l_System_String_l
{
    /// <summary>
    /// A null self passes the reference cast unchanged, so the NullReferenceException only comes on
    /// the property read.
    /// </summary>
    public static Value property_get_changed(Binding binding, Object self)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.EditRefUnit<string>)self).property_changed);
    }
    /// <summary>
    /// The target type given to CoerceValue and the cast both name EditUnitChoice; the result is
    /// assigned on the unit itself.
    /// </summary>
    public static void property_set_preference(Binding binding, Object self, Value value)
    {
        ((Zalsabex.Client.Models.EditRefUnit<string>)self).property_preference = (Zalsabex.Client.Models.EditUnitChoice)binding.CoerceValue(value, typeof(Zalsabex.Client.Models.EditUnitChoice));
    }
    public static Value property_get_preference(Binding binding, Object self)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.EditRefUnit<string>)self).property_preference);
    }
    public static Value property_get_has_final(Binding binding, Object self)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.EditRefUnit<string>)self).property_has_final);
    }
    public static Value property_get_has_edit(Binding binding, Object self)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.EditRefUnit<string>)self).property_has_edit);
    }
    public static Value property_get_has_meta(Binding binding, Object self)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.EditRefUnit<string>)self).property_has_meta);
    }
    public static Value property_get_has_base(Binding binding, Object self)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.EditRefUnit<string>)self).property_has_base);
    }
    public static Value property_get_has_file(Binding binding, Object self)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.EditRefUnit<string>)self).property_has_file);
    }
    /// <summary>
    /// value_final and has_final have getters only, so the runtime cannot assign the final value
    /// directly through this adapter.
    /// </summary>
    public static Value property_get_value_final(Binding binding, Object self)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.EditRefUnit<string>)self).property_value_final);
    }
    /// <summary>
    /// The coerced value is cast to string. If the type argument of this adapter changes, the
    /// typeof target and the cast must change with it.
    /// </summary>
    public static void property_set_value_edit(Binding binding, Object self, Value value)
    {
        ((Zalsabex.Client.Models.EditRefUnit<string>)self).property_value_edit = (string)binding.CoerceValue(value, typeof(string));
    }
    public static Value property_get_value_edit(Binding binding, Object self)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.EditRefUnit<string>)self).property_value_edit);
    }
    public static Value property_get_value_meta(Binding binding, Object self)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.EditRefUnit<string>)self).property_value_meta);
    }
    public static Value property_get_value_file(Binding binding, Object self)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.EditRefUnit<string>)self).property_value_file);
    }
    public static Value property_get_value_base(Binding binding, Object self)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.EditRefUnit<string>)self).property_value_base);
    }
    /// <summary>
    /// The lookup runs on the closed type EditRefUnit&lt;string&gt;, so the MethodBase it returns
    /// belongs to that instantiation. Invoking it on an EditRefUnit with another type argument does
    /// not match its declaring type.
    /// </summary>
    public static MethodBase[] method_revert()
    {
        return new MethodBase[] {
            typeof(Zalsabex.Client.Models.EditRefUnit<string>).GetMethod("method_revert", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, System.Type.EmptyTypes)};
    }
}
