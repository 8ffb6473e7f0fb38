/*
 * Builds a Classicalness scorer from a glossary holding one entry per list and checks its scores.
 * A guaranteed phrase fixes the score at 1 or -1, a query with no known words scores -1, and a
 * composer combined with a term scores above zero.
 */
using Base;
using Xunit;
using Zalsabex.Search.Utils;

namespace Zalsabex.Tests.Search
{
    public class ClassicalnessTests
    {
        static JList List(params string[] items)
        {
            var list = new JList();
            foreach (var item in items)
                list.Add(item);
            return list;
        }

        /// <summary>
        /// The keys are the list names the scorer reads. "Moonlight Sonata live" still matches the
        /// lower-case entry, so matching ignores case.
        /// </summary>
        static Classicalness FromGlossary() => new Classicalness(new JDictionary
        {
            ["StopWords"] = List("the"),
            ["Terms"] = List("concerto"),
            ["Composers"] = List("johann sebastian bach"),
            ["NonClassicalTerms"] = List("remix"),
            ["GuaranteedClassical"] = List("moonlight sonata"),
            ["GuaranteedNonClassical"] = List("taylor swift"),
        });

        [Fact]
        public void Score_ReadsTheGlossaryListsAndRanksQueries()
        {
            var classicalness = FromGlossary();

            Assert.Equal(1, classicalness.Score("Moonlight Sonata live"));
            Assert.Equal(-1, classicalness.Score("taylor swift live"));
            Assert.Equal(-1, classicalness.Score("pop song"));
            Assert.True(classicalness.Score("bach concerto") > 0);
        }
    }
}
