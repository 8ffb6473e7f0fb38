using Zalsabex.Broker.Music;
using Xunit;

namespace Zalsabex.Tests.Music
{
    public class AlbumSearchDocumentEqualityTests
    {
        /// <summary>
        /// The search index takes a changed album document only when it differs from the pending
        /// one: two documents of one album that differ only in their catalog numbers are not equal.
        /// </summary>
        [Fact]
        public void AlbumDocuments_WithOtherCatalogNumbers_AreNotEqual()
        {
            LibraryAlbumDocument Doc(params string[] catalognumbers) => new LibraryAlbumDocument
            {
                AlbumId = "42", Title = "Small Tones", PerformedBy = "Ada Quill",
                MainPerformers = new[] { "Ada Quill" }, ClassicalComposers = new string[0],
                CatalogNumbers = catalognumbers, Credits = new string[0],
            };

            Assert.Equal(Doc("BWV 1007"), Doc("BWV 1007"));
            Assert.NotEqual(Doc("BWV 1007"), Doc("BWV 1008"));
        }
    }
}
