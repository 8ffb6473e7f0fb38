/*
 * Checks that Tag's AnalyticsState survives a binary round trip. It also walks a stored record
 * field by field with PELRAVIA.BinaryReader. Read moves to the next field until it returns false,
 * DataType tells what that field holds, and Name gives its field name.
 */
using System.Collections.Generic;
using Messaging;
using MusicDb;
using Xunit;

namespace Zalsabex.Tests.Music
{
    public class MusicDbWalkTests
    {
        [Fact]
        public void Tag_StoredAndReadBack_KeepsItsAnalyticsState()
        {
            var tag = new Tag { TagId = new Sooid(53, "t1"), Name = "Evening", AnalyticsState = "reported" };

            var back = tag.EncodeBinaryMessage().DecodeBinaryMessage<Tag>();

            Assert.Equal(("Evening", "reported"), (back.Name, back.AnalyticsState));
        }

        [Fact]
        public void StoredRecord_WalkedField_ByField_GivesItsSooidsAndNamedNumbers()
        {
            // The vacuum's walk: every Sooid is a referenced id, and a whole number is an image
            // only by its field's name.
            var tag = new Tag { TagId = new Sooid(53, "t1"), Name = "Evening", ImageId = 42, CreateTimestamp = 7 };
            var reader = new PELRAVIA.BinaryReader(tag.EncodeBinaryMessage());

            var sooids = new List<Sooid>();
            var numbers = new Dictionary<string, long>();
            // The loop ends when Read returns false at the end of the data.
            while (reader.Read())
            {
                if (reader.DataType == PELRAVIA.DataType.Sooid)
                    sooids.Add(reader.Sooid);
                if (reader.DataType == PELRAVIA.DataType.Int64)
                    numbers[reader.Name] = reader.Int64;
            }

            // Only TagId is a Sooid; the Name string matches neither check and is skipped.
            Assert.Equal(new[] { new Sooid(53, "t1") }, sooids);
            Assert.Equal(new Dictionary<string, long> { ["ImageId"] = 42, ["CreateTimestamp"] = 7 }, numbers);
            // Read keeps returning false once the end has been reached.
            Assert.False(reader.Read());
        }
    }
}
