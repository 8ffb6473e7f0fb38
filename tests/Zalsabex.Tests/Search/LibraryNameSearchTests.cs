using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Zalsabex.Broker;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Music;
using Xunit;

namespace Zalsabex.Tests.Search
{
    public class LibraryNameSearchTests
    {
        /// <summary>
        /// Searching the library's named entries: the query's article is dropped like the names',
        /// so "the beatles" is an exact hit on "The Beatles" and ranks above a name that only holds
        /// the word; a name holding the word only inside another ("Beatlemania") is no hit, and
        /// every word of the query must be found in one name.
        /// </summary>
        [Fact]
        public void ExactNameRanksAboveWordMatch_AllWordsRequired()
        {
            var env = new LibraryMutationEnv(null);
            var labels = new[] { "Beatles Revival Band", "The Beatles", "Beatlemania", "Rolling Stones" }
                .Select(name => new LibraryLabel(env, name)).ToList();

            var ranked = TextSearch<LibraryLabel, object>.Search(labels, null, "the beatles")
                .OrderByDescending(r => r.Score).Select(r => r.Node.Name);

            Assert.Equal(new[] { "The Beatles", "Beatles Revival Band" }, ranked);
            Assert.Empty(TextSearch<LibraryLabel, object>.Search(labels, null, "beatles stones"));
        }

        /// <summary>
        /// The label list's text filter: a letter outside ASCII in a name matches itself, not any
        /// other letter, so "Øresund" finds the label and "xresund" does not.
        /// </summary>
        [Fact]
        public void LabelFilter_MatchesALetterOutsideAsciiOnlyByItself()
        {
            var label = new LibraryLabel(new LibraryMutationEnv(null), "Øresund") { RefCount = 1 };

            Assert.True(new LibraryLabelFocusQuery(null, default, new LabelQueryCriteria { TextFilter = "Øresund" }).Accepts(label));
            Assert.False(new LibraryLabelFocusQuery(null, default, new LabelQueryCriteria { TextFilter = "xresund" }).Accepts(label));
        }
    }

    public class LibrarySearchCancelTests
    {
        /// <summary>
        /// A search whose token is cancelled (a newer keystroke) still ends: its task completes
        /// instead of waiting forever.
        /// </summary>
        [Fact]
        public async Task ACancelledSearchStillCompletes()
        {
            using var search = new LibrarySearch(null);
            using var cts = new CancellationTokenSource();
            cts.Cancel();

            var task = search.SearchLibrary2("beatles", 10, new Zalsabex.Broker.Api.SearchTrace(), cts.Token);

            Assert.Same(task, await Task.WhenAny(task, Task.Delay(TimeSpan.FromSeconds(10))));
        }
    }
}
