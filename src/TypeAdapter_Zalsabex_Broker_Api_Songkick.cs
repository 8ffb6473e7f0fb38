/*
 * Publishes one static helper for a Songkick object, looked up by its exact signature (a Songkick
 * instance, a long, and a callback taking two ListDataSource<SongkickEvent> values) and returned
 * in a one-element array.
 */
using System;
using Zendazo.Runtime;
using System.Runtime.CompilerServices;
using System.Reflection;

public static class TypeAdapter_Zalsabex_Broker_Api_Songkick
{
  public static MethodBase[] method_get_performer_concerts()
  {
    return new MethodBase[] {typeof(Zalsabex.Client.brooexposure_BROKERSongkick).GetMethod("method_get_performer_concerts", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null, new Type[] {typeof(Zalsabex.Broker.Api.Songkick), typeof(long), typeof(System.Action<QuameRio.ListDataSource<Zalsabex.Broker.Api.SongkickEvent>,QuameRio.ListDataSource<Zalsabex.Broker.Api.SongkickEvent>>)}, null)};
  }
}
