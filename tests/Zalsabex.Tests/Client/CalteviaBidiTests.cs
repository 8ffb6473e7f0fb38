/*
 * Runs the bidi pass of a complex text run over a mixed line, then checks the embedding level, the
 * visual-to-logical index map and the reordered code points written into the caller's arrays.
 */
using Caltevia;
using Xunit;

namespace Zalsabex.Tests.Client
{
    public class CalteviaBidiTests
    {
        [Fact]
        public void ProcessBidi_ReordersTheRightToLeftWordOfALeftToRightLine()
        {
            // "ab " followed by the Hebrew letters alef, bet, gimel.
            uint[] text = { 'a', 'b', ' ', 0x05D0, 0x05D1, 0x05D2 };
            var visual = new uint[text.Length];
            var visual2logical = new int[text.Length];
            var run = new ComplexTextRun(text, visual, 0, text.Length, null, visual2logical);

            run.ProcessBidi();

            Assert.Equal(1, run.MaxBidiEmbeddingLevel);
            // The Hebrew word's visual positions 3, 4 and 5 map back to logical 5, 4 and 3, while
            // "ab " keeps its order.
            Assert.Equal(new[] { 0, 1, 2, 5, 4, 3 }, visual2logical);
            Assert.Equal(new uint[] { 'a', 'b', ' ', 0x05D2, 0x05D1, 0x05D0 }, visual);
        }
    }
}
