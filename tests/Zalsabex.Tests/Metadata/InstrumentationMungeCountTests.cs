using System.Linq;
using Xunit;
using Zalsabex.Metadata;

namespace Zalsabex.Tests.Metadata
{
    public class InstrumentationMungeCountTests
    {
        /// <summary>
        /// A multiplier word before a single instrument name counts once: "double" gives 2 players
        /// and "triple" 3.
        /// </summary>
        [Fact]
        public void MultiplierBeforeInstrument_GivesThatManyPlayers()
        {
            var doubled = InstrumentationMunge.GetInstrumentation("Concerto for double violin");
            var tripled = InstrumentationMunge.GetInstrumentation("Concerto for triple violin");

            Assert.Equal(2, doubled.Details.Single(x => x.Name == "violin").Count);
            Assert.Equal(3, tripled.Details.Single(x => x.Name == "violin").Count);
        }
    }
}
