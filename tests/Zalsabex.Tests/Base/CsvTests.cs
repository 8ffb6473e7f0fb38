/*
 * Writes three rows with CSVWriter and reads them back with CSVParser, checking that fields
 * holding the separator, quotes or a line break each come back as one field.
 */
using System.IO;
using System.Linq;
using Base;
using Xunit;

namespace Zalsabex.Tests.Foundation
{
    public class CsvTests
    {
        [Fact]
        public void RowsWrittenWithSeparatorsQuotesAndLineBreaksReadBackAsTheSameFields()
        {
            var sw = new StringWriter();
            using (var csv = new CSVWriter(sw, ','))
            {
                csv.WriteLine("name", "broad", "note");
                csv.WriteLine("Rock, Classic", "true", "said \"loud\"\nand long");
                // Both empty and null fields are written as empty, so null reads back as an empty
                // string.
                csv.WriteLine("", null, "x");
            }

            var rows = CSVParser.Parse(new StringReader(sw.ToString())).ToList();

            Assert.Equal(3, rows.Count);
            Assert.Equal(new[] { "name", "broad", "note" }, rows[0]);
            Assert.Equal(new[] { "Rock, Classic", "true", "said \"loud\"\nand long" }, rows[1]);
            Assert.Equal(new[] { "", "", "x" }, rows[2]);
        }
    }
}
