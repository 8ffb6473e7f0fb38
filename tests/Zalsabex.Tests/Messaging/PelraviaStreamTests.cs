/*
 * Two Credit messages written one after another by a single PELRAVIAMessageEncoder are read back
 * by a PELRAVIAMessageDecoder in the order they were written. Once the bytes are used up,
 * DecodeMessage returns null instead of throwing.
 */
using System.IO;
using Eldelin.Msg.Metadata;
using Messaging;
using Xunit;

namespace Zalsabex.Tests.Messaging
{
    public class PelraviaStreamTests
    {
        [Fact]
        public void MessagesWrittenOneAfterAnother_ReadBackInOrder_ThenNull()
        {
            MetadataMessages.Init();
            var stream = new MemoryStream();
            var encoder = new PELRAVIAMessageEncoder(new PELRAVIA.BinaryWriter(stream));
            encoder.EncodeMessage(new Credit { PerformerId = new Sooid(1, "p1"), Role = "Piano" });
            encoder.EncodeMessage(new Credit { PerformerId = new Sooid(1, "p2"), Role = "Violin" });

            // stream.ToArray hands over everything written, so the stream never needs rewinding.
            var decoder = new PELRAVIAMessageDecoder(new PELRAVIA.BinaryReader(stream.ToArray()));

            Assert.Equal("Piano", ((Credit)decoder.DecodeMessage()).Role);
            Assert.Equal("Violin", ((Credit)decoder.DecodeMessage()).Role);
            Assert.Null(decoder.DecodeMessage());
        }
    }
}
