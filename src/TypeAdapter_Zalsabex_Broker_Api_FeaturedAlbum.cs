/*
 * Gives the Binding read and write access to the Review and Album of a FeaturedAlbum. Getters wrap
 * the property with MakeDynamic, and setters convert the incoming Value with CoerceValue before
 * assigning it.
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

public static class TypeAdapter_Zalsabex_Broker_Api_FeaturedAlbum
{

    public static Value property_get_review(Binding binding, object data) { return binding.MakeDynamic(((global::Zalsabex.Broker.Api.FeaturedAlbum)data).Review); }

    public static Value property_get_album(Binding binding, object data) { return binding.MakeDynamic(((global::Zalsabex.Broker.Api.FeaturedAlbum)data).Album); }

    /// <summary>
    /// CoerceValue is asked for System.String and its object result is then cast. A result of
    /// another type throws InvalidCastException before Review changes.
    /// </summary>
    public static void property_set_review(Binding binding, object data, Value val) { ((global::Zalsabex.Broker.Api.FeaturedAlbum)data).Review = (System.String)binding.CoerceValue(val, typeof(System.String)); }

    /// <summary>
    /// The target type here is AlbumLite, and the same coerce-then-cast step applies.
    /// </summary>
    public static void property_set_album(Binding binding, object data, Value val) { ((global::Zalsabex.Broker.Api.FeaturedAlbum)data).Album = (global::Zalsabex.Broker.Api.AlbumLite)binding.CoerceValue(val, typeof(global::Zalsabex.Broker.Api.AlbumLite)); }
}
