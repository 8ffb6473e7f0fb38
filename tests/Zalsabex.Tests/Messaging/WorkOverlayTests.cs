/*
 * A WorkOverlay carrying a replacement description and the ClearBaseDescription flag keeps both
 * through a binary round trip and through Clone. The clone holds its own Description object rather
 * than sharing the decoded one.
 */
using System;
using Messaging;
using Xunit;

namespace Zalsabex.Tests.Messaging
{
    public class WorkOverlayTests
    {
        [Fact]
        public void DescriptionEdit_IsStoredAndReadBackWithItsClearFlag()
        {
            var m = new MusicDb.WorkOverlay
            {
                WorkId = new Sooid(116, Guid.NewGuid()),
                ClearBaseDescription = true,
                Description = new Eldelin.Msg.Metadata.Description { Text = "A mass in five parts.", Author = "Editor" },
            };

            var back = (MusicDb.WorkOverlay)PELRAVIAMessageHelper.DecodeBinaryMessage(PELRAVIAMessageHelper.EncodeBinaryMessage(m));
            var copy = (MusicDb.WorkOverlay)back.Clone();

            Assert.False(back.HasUnknownFields);
            Assert.True(copy.ClearBaseDescription);
            Assert.Equal("A mass in five parts.", copy.Description.Text);
            Assert.Equal("Editor", copy.Description.Author);
            // NotSame shows that Clone copies the nested Description instead of sharing it.
            Assert.NotSame(back.Description, copy.Description);
        }
    }
}
