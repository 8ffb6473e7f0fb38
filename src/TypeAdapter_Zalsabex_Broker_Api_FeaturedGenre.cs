/*
 * Gives the Binding read and write access to a FeaturedGenre's genre and image. Reads are wrapped
 * with MakeDynamic, and writes are converted through CoerceValue to the property's type.
 */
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

public static class TypeAdapter_Zalsabex_Broker_Api_FeaturedGenre
{

    /// <summary>
    /// The binding name is imageobj, while the property read is Image. The setter below uses the
    /// same pairing of names.
    /// </summary>
    public static Value property_get_imageobj(Binding binding, object data) { return binding.MakeDynamic(((global::Zalsabex.Broker.Api.FeaturedGenre)data).Image); }

    public static Value property_get_genre(Binding binding, object data) { return binding.MakeDynamic(((global::Zalsabex.Broker.Api.FeaturedGenre)data).Genre); }

    /// <summary>
    /// The Value is coerced to Image and then cast. If CoerceValue returns null, the reference cast
    /// still succeeds and Image becomes null.
    /// </summary>
    public static void property_set_imageobj(Binding binding, object data, Value val) { ((global::Zalsabex.Broker.Api.FeaturedGenre)data).Image = (global::Zalsabex.Broker.Api.Image)binding.CoerceValue(val, typeof(global::Zalsabex.Broker.Api.Image)); }

    public static void property_set_genre(Binding binding, object data, Value val) { ((global::Zalsabex.Broker.Api.FeaturedGenre)data).Genre = (global::Zalsabex.Broker.Api.GenreLite)binding.CoerceValue(val, typeof(global::Zalsabex.Broker.Api.GenreLite)); }
}
