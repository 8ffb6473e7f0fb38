using IMessage2 = global::IMessage2;
using System;
using Zalsabex.Audio;
using Meltelio;
using Zalsabex.Logging;
using Zalsabex.Metadata;
using System;
using Zalsabex.FileSystem;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Migration;
using Zalsabex.Broker.ZalsabexApi;
using Zalsabex.ServiceProxies.DiscoveryService;
using Zalsabex.ServiceProxies.MetadataService2;
using CalriRio.PlatformTools.Messages;
using Base;
using MusicDb;
using MusicDb;
using Zalsabex.Broker.Transport;
using Zalsabex.Storage.Interface;
using Tagging.Messages.Swim;
using IMessage = global::Messaging.IMessage;
using Zalsabex.BitsManagement;
using System.Collections.Concurrent;
using Zalsabex.Audio.Interface.Messages;
using TransportClient = CalriRio.Transport.ZalsabexTransportClient;
using Zalsabex.Broker.Music;
using Zalsabex.Core;
using LevelDb.Database;
using Microsoft.Data.Sqlite;
using Zalsabex.Core.OrderedCache;
using Zalsabex.Lalafu;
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
using Zalsabex.Services.DiscoveryService;
using Zalsabex.Services.MetadataService2;
using CalriRio;
using Eldelin;
using Zalsabex.Settings.Migrator;
using Zalsabex.Storage.Core;
using Zalsabex.Storage.Directory;
using Zalsabex.Storage.ITunes;
using Zalsabex.Storage.CollectionDump;
using Zalsabex.ServiceProxies;
using CalriRio.Transport;
using CalriRio.Transport.Messages;
using CalriRio.Services.Broker;
using CalriRio.Services.Broker.Messages;
using CalriRio.Services.Settings;
using Sqlite.Kv;
using Sqlite.KvMigration;
using Sqlite.Schema;
using ServiceManager;
using new_TagRelationships = Sqlite.Schema.new_TagRelationships;
using new_Credits = Sqlite.Schema.new_Credits;
using new_Works = Sqlite.Schema.new_Works;
using new_TrackList = Sqlite.Schema.new_TrackList;
using new_SynchronizedTrackLists = Sqlite.Schema.new_SynchronizedTrackLists;
using new_Composers = Sqlite.Schema.new_Composers;
using new_Performances = Sqlite.Schema.new_Performances;
using new_performancelocations = Sqlite.Schema.new_performancelocations;
using new_Albums = Sqlite.Schema.new_Albums;
using new_Tags_fts = Sqlite.Schema.new_Tags_fts;
using new_Tags = Sqlite.Schema.new_Tags;
using new_MainPerformers = Sqlite.Schema.new_MainPerformers;
using new_Tracks = Sqlite.Schema.new_Tracks;
using new_Performers_fts = Sqlite.Schema.new_Performers_fts;
using new_Performers = Sqlite.Schema.new_Performers;
using new_ComposerItems = Sqlite.Schema.new_ComposerItems;
using MusicDbSong = MusicDb.Song;
namespace Zalsabex.Broker.Music
{
  /// <summary>
  /// Single current version number for tag extraction; a change to the extraction rules goes with a
  /// new value here.
  /// </summary>
  public static class TagExtraction { public const int CurrentVersion = 28; }

  /// <summary>
  /// Bit flags: Has | PreferLocal = 1 + 2 = 3, and ClearBase is bit 2, value 4.
  /// </summary>
  [Flags]
  public enum TrackLyricsFlags
  {
    Has = 1 << 0,
    PreferLocal = 1 << 1,
    ClearBase = 1 << 2,
  }
}
