/*
 * Checks that converting an edited API instrumentation to its stored form keeps the summary list
 * and the details list apart. Each element keeps its name, and a detail element also keeps its
 * count.
 */
using System.Collections.Generic;
using Zalsabex.Broker;
using Xunit;
using Api = Zalsabex.Broker.Api;

namespace Zalsabex.Tests.Music
{
    public class WorkInstrumentationEditTests
    {
        // A work edit's instrumentation goes into the work's overlay through this conversion.
        [Fact]
        public void EditedInstrumentation_KeepsItsDetailsApartFromItsSummary()
        {
            var edited = new Api.Instrumentation
            {
                Summary = new List<Api.InstrumentationElement> { new Api.InstrumentationElement { Type = Api.InstrumentationElementType.Ensemble, Name = "String Quartet" } },
                Details = new List<Api.InstrumentationElement> { new Api.InstrumentationElement { Type = Api.InstrumentationElementType.Instrument, Name = "Violin", Count = 2 } },
            };

            // One ensemble in Summary and one instrument in Details must come out as exactly one
            // element in each list, not merged into one list or swapped between them.
            var stored = edited.ToMusicDb();

            Assert.Equal("String Quartet", Assert.Single(stored.Summary).Name);
            var detail = Assert.Single(stored.Details);
            Assert.Equal("Violin", detail.Name);
            Assert.Equal(2, detail.Count);
        }
    }
}
