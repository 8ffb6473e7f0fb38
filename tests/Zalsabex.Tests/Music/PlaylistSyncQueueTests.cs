using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Messaging;
using Xunit;
using Zalsabex.Broker.Music;

namespace Zalsabex.Tests.Music
{
    public class PlaylistSyncQueueTests
    {
        // A Qobuz edit still waiting to reach the service is stored with the playlist; read back,
        // it is the full track list that replaces the service's.
        [Fact]
        public void QobuzUpdate_StoredAndReadBack_IsAnUpdateWithItsTracks()
        {
            var tracks = new List<Sooid> { new Sooid(1, "t1"), new Sooid(1, "t2") };
            var type = typeof(PlaylistSyncQueue).GetNestedType("QobuzUpdateItem", BindingFlags.NonPublic);
            var update = Activator.CreateInstance(type, new object[] { null, new Sooid(1, "f1"), tracks });
            var stored = new MusicDb.PlaylistSyncQueue();
            stored.Items.Add((MusicDb.PlaylistSyncQueueItem)type.GetMethod("ToDataMessage").Invoke(update, null));

            var loaded = new LoadPlaylistSyncQueue(stored.EncodeBinaryMessage().DecodeBinaryMessage<MusicDb.PlaylistSyncQueue>());

            var item = Assert.Single(loaded.Items);
            Assert.Equal(LoadPlaylistSyncQueueOp.Update, item.Op);
            Assert.Equal(tracks, item.InsertItems);
        }
    }
}
