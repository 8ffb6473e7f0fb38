/*
 * Holds the tag-extraction version number and the lyrics flag set.
 */
using System;
using Zalsabex.Audio;
using Meltelio;
using Zalsabex.Logging;
using Zalsabex.Metadata;
using System;
using Zalsabex.FileSystem;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.ZalsabexApi;
using Zalsabex.ServiceProxies.DiscoveryService;
using Zalsabex.ServiceProxies.MetadataService2;
using Base;
using MusicDb;
using MusicDb;
using Zalsabex.Broker.Transport;
using IMessage = global::Messaging.IMessage;
using Zalsabex.BitsManagement;
using System.Collections.Concurrent;
using Zalsabex.Broker.Music;
using Zalsabex.Core;
using Microsoft.Data.Sqlite;
using Zalsabex.Core.OrderedCache;
using Zalsabex.Moo;
using Zalsabex.Http;
using PribeNia;
using Zalsabex.Media;
using Zalsabex.Broker;
using Zalsabex;
using Zalsabex.Broker.Radio;
using Zalsabex.Broker.Remoting;
using Zalsabex.Broker.Qobuz;
using Zalsabex.ServiceProxies;
using Zalsabex.ServiceProxies.MelveTro;
using CalriRio;
using Eldelin;
using Zalsabex.ServiceProxies;
using Sqlite.Kv;
using Sqlite.KvMigration;
using Sqlite.Schema;
namespace Zalsabex.Broker.Music
{
  /// <summary>
  /// As a const, 28 is copied into each assembly that references it when that assembly compiles, so
  /// they see a new number only after a rebuild.
  /// </summary>
  public static class TagExtraction { public const int CurrentVersion = 28; }

  /// <summary>
  /// Single bits Has 1, PreferLocal 2, ClearBase 4, so any mix lies in 0 to 7; no member names 0.
  /// </summary>
  [Flags]
  public enum TrackLyricsFlags
  {
    Has = 1 << 0,
    PreferLocal = 1 << 1,
    ClearBase = 1 << 2,
  }
}
