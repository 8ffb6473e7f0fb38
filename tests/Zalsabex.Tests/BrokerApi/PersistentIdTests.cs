/*
 * Checks that persistent track ids survive a round trip through their binary form. A full id reads
 * back field by field. An empty id reads back with a null broker id and signature and an empty
 * external-id list. FromBinary for a track id rejects the bytes an album id writes, with a
 * FormatException.
 */
using System;
using System.Collections.Generic;
using Zalsabex.Broker.Api;
using Xunit;

namespace Zalsabex.Tests.BrokerApi
{
    public class PersistentIdTests
    {
        [Fact]
        public void TrackId_ReadsBackWhatItWrote()
        {
            var id = new PersistentTrackId
            {
                BrokerId = Guid.NewGuid(),
                LibraryTrackId = new Sooid(0xc0, 42L),
                ServiceTrackId = null,
                Signature = new byte[] { 1, 2, 3 },
                ExternalTrackIds = new List<Sooid> { new Sooid(0xa5, 7L), new Sooid(0xa5, 8L) },
            };

            var back = PersistentTrackId.FromBinary(id.ToBinary());

            Assert.Equal(id.BrokerId, back.BrokerId);
            Assert.Equal(id.LibraryTrackId, back.LibraryTrackId);
            Assert.Null(back.ServiceTrackId);
            Assert.Equal(id.Signature, back.Signature);
            Assert.Equal(id.ExternalTrackIds, back.ExternalTrackIds);
        }

        [Fact]
        public void TrackId_WithoutSignatureOrExternalIds_ReadsBackEmpty()
        {
            var back = PersistentTrackId.FromBinary(new PersistentTrackId().ToBinary());

            Assert.Null(back.BrokerId);
            Assert.Null(back.Signature);
            // An id that never set ExternalTrackIds reads back with an empty list, not null;
            // Assert.Empty would throw on null.
            Assert.Empty(back.ExternalTrackIds);
        }

        [Fact]
        public void TrackId_RefusesTheBytesOfAnAlbumId()
        {
            var album = new PersistentAlbumId { LibraryAlbumId = new Sooid(0xc3, 5L) };

            Assert.Throws<FormatException>(() => PersistentTrackId.FromBinary(album.ToBinary()));
        }
    }
}
