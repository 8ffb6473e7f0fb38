/*
 * Connects EditListUnit<Credit> to the Zendazo runtime through static accessors. Each getter casts
 * the untyped self to the closed generic type, reads one property and passes it to
 * binding.MakeDynamic. The preference setter works the other way: it runs the incoming Value
 * through binding.CoerceValue before assigning. The has_ getters come in pairs with value_ getters
 * for edit, base, meta and file, and adds and removes are also exposed. method_revert invokes
 * nothing; it only returns reflection metadata. No state is kept here, so every call acts only on
 * the object it is given.
 */
using Zendazo.Runtime;
using Zalsabex.Broker.Api;
using System;
using System.Reflection;

public static class TypeAdapter_Zalsabex_Client_Models_EditListUnit_bt_1l_Zalsabex_Broker_Api_Credit_l
{
    /// <summary>
    /// The cast fails with InvalidCastException for any other type, including an EditListUnit with
    /// a different type argument. A null self passes the cast but fails on the property read.
    /// </summary>
    public static Value property_get_changed(Binding binding, Object self)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.EditListUnit<Credit>)self).property_changed);
    }
    /// <summary>
    /// The Value is coerced with typeof(EditUnitChoice) as the target and then cast. The unit is
    /// changed in place and nothing is returned.
    /// </summary>
    public static void property_set_preference(Binding binding, Object self, Value value)
    {
        ((Zalsabex.Client.Models.EditListUnit<Credit>)self).property_preference = (Zalsabex.Client.Models.EditUnitChoice)binding.CoerceValue(value, typeof(Zalsabex.Client.Models.EditUnitChoice));
    }
    public static Value property_get_preference(Binding binding, Object self)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.EditListUnit<Credit>)self).property_preference);
    }
    public static Value property_get_has_edit(Binding binding, Object self)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.EditListUnit<Credit>)self).property_has_edit);
    }
    public static Value property_get_has_base(Binding binding, Object self)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.EditListUnit<Credit>)self).property_has_base);
    }
    public static Value property_get_has_meta(Binding binding, Object self)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.EditListUnit<Credit>)self).property_has_meta);
    }
    public static Value property_get_has_file(Binding binding, Object self)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.EditListUnit<Credit>)self).property_has_file);
    }
    /// <summary>
    /// removes and adds are read-only here; the adapter has no setter for either list.
    /// </summary>
    public static Value property_get_value_removes(Binding binding, Object self)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.EditListUnit<Credit>)self).property_value_removes);
    }
    public static Value property_get_value_adds(Binding binding, Object self)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.EditListUnit<Credit>)self).property_value_adds);
    }
    public static Value property_get_value_edit(Binding binding, Object self)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.EditListUnit<Credit>)self).property_value_edit);
    }
    public static Value property_get_value_base(Binding binding, Object self)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.EditListUnit<Credit>)self).property_value_base);
    }
    public static Value property_get_value_meta(Binding binding, Object self)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.EditListUnit<Credit>)self).property_value_meta);
    }
    public static Value property_get_value_file(Binding binding, Object self)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.EditListUnit<Credit>)self).property_value_file);
    }
    /// <summary>
    /// System.Type.EmptyTypes means only a parameterless method_revert can match. If there is none,
    /// the array still has one element, and that element is null.
    /// </summary>
    public static MethodBase[] method_revert()
    {
        return new MethodBase[] {
            typeof(Zalsabex.Client.Models.EditListUnit<Credit>).GetMethod("method_revert", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, System.Type.EmptyTypes)};
    }
}
