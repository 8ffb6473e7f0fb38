using System;
using Messaging;
using Xunit;

namespace Zalsabex.Tests.Music
{
    public class MusicQueryCriteriaTests
    {
        // A saved smart filter is stored as this message: its id lists, modes and optional limits
        // must come back as written, and fields left at their default must stay absent.
        [Fact]
        public void AlbumCriteria_RoundTripsThroughStoredForm()
        {
            var tag = new Sooid(12, Guid.NewGuid());
            var m = new MusicQuery.AlbumCriteria { Version = 3, LabelsMode = MusicQuery.CriteriaMode.Or, MinDate = 20240101, RequireIsLive = true };
            m.RequireMainPerformers.Add(new byte[] { 1, 2, 3 });
            m.RequireMainPerformers.Add(new byte[] { 4 });
            m.RequireTagIds.Add(tag);
            m.RequireLabels.Add("ECM");

            var back = (MusicQuery.AlbumCriteria)PELRAVIAMessageHelper.DecodeBinaryMessage(PELRAVIAMessageHelper.EncodeBinaryMessage(m));

            Assert.Equal(3, back.Version);
            Assert.Equal(MusicQuery.CriteriaMode.Or, back.LabelsMode);
            Assert.Null(back.GenresMode);
            Assert.Equal(20240101, back.MinDate);
            Assert.True(back.RequireIsLive);
            Assert.Null(back.ExcludeIsLive);
            Assert.Equal(new[] { new byte[] { 1, 2, 3 }, new byte[] { 4 } }, back.RequireMainPerformers);
            Assert.Equal(new[] { tag }, back.RequireTagIds);
            Assert.Equal(new[] { "ECM" }, back.RequireLabels);
            Assert.Empty(back.ExcludeLabels);
        }
    }
}
