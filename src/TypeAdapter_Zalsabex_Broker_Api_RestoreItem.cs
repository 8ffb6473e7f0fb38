/*
 * Gives the Binding access to a RestoreItem's backup, machine and description fields. The date is
 * read through brooexposure_BROKERRestoreItem.property_get_date rather than from RestoreItem
 * directly, and it has no setter. The four string properties each have a getter and a setter that
 * converts values with CoerceValue. This adapter offers no subscribe or unsubscribe members.
 */
using System;
using System.Collections.Immutable;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Linq.Expressions;
using System.Net.Http;
using System.Net.Http.Headers;
using System.ComponentModel;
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

public static class TypeAdapter_Zalsabex_Broker_Api_RestoreItem
{

    /// <summary>
    /// The exposure helper receives the cast RestoreItem, and whatever it returns is wrapped by
    /// MakeDynamic unchanged.
    /// </summary>
    public static Value property_get_date(Binding binding, object data) { return binding.MakeDynamic(global::Zalsabex.Client.brooexposure_BROKERRestoreItem.property_get_date((global::Zalsabex.Broker.Api.RestoreItem)data)); }

    /// <summary>
    /// Each plain getter casts data to RestoreItem. Any other object throws InvalidCastException
    /// before MakeDynamic runs.
    /// </summary>
    public static Value property_get_machine_name(Binding binding, object data) { return binding.MakeDynamic(((global::Zalsabex.Broker.Api.RestoreItem)data).MachineName); }

    public static Value property_get_machine_id(Binding binding, object data) { return binding.MakeDynamic(((global::Zalsabex.Broker.Api.RestoreItem)data).MachineId); }

    public static Value property_get_description(Binding binding, object data) { return binding.MakeDynamic(((global::Zalsabex.Broker.Api.RestoreItem)data).Description); }

    public static Value property_get_backup_name(Binding binding, object data) { return binding.MakeDynamic(((global::Zalsabex.Broker.Api.RestoreItem)data).BackupName); }

    /// <summary>
    /// The Value is coerced to string and then cast. Each of the four setters follows this pattern
    /// and writes directly to the RestoreItem.
    /// </summary>
    public static void property_set_machine_name(Binding binding, object data, Value val) { ((global::Zalsabex.Broker.Api.RestoreItem)data).MachineName = (System.String)binding.CoerceValue(val, typeof(System.String)); }

    public static void property_set_machine_id(Binding binding, object data, Value val) { ((global::Zalsabex.Broker.Api.RestoreItem)data).MachineId = (System.String)binding.CoerceValue(val, typeof(System.String)); }

    public static void property_set_description(Binding binding, object data, Value val) { ((global::Zalsabex.Broker.Api.RestoreItem)data).Description = (System.String)binding.CoerceValue(val, typeof(System.String)); }

    public static void property_set_backup_name(Binding binding, object data, Value val) { ((global::Zalsabex.Broker.Api.RestoreItem)data).BackupName = (System.String)binding.CoerceValue(val, typeof(System.String)); }
}
