/*
 * Exposes the two string items of a Tuple<string, string> to the Binding as read-only values. Each
 * getter casts the untyped data to that exact tuple type and passes the item through
 * binding.MakeDynamic.
 */
using System;
using System.Collections.Immutable;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Linq.Expressions;
using System.Net.Http;
using System.Net.Http.Headers;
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

public static class TypeAdapter_System_Tuple_bt_2l_System_String_c_System_String_l
{

    /// <summary>
    /// The cast throws InvalidCastException if data is any other type, including a tuple with
    /// different type arguments. A null item is handed to MakeDynamic unchanged.
    /// </summary>
    public static Value property_get_item2(Binding binding, object data) { return binding.MakeDynamic(((global::System.Tuple<System.String, System.String>)data).Item2); }

    public static Value property_get_item1(Binding binding, object data) { return binding.MakeDynamic(((global::System.Tuple<System.String, System.String>)data).Item1); }
}
