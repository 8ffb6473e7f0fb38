/*
 * Builds the in-memory adapter. It records the spelling flag and creates one shared spelling
 * corrector only when the flag is on. It then creates all seven indexes, each receiving the same
 * flag and corrector.
 */
using Zalsabex.Search.PetitSearch;
using Zalsabex.Search.PetitSearch.SpellingCorrection;

namespace Eldelin.Broker.Music
{
    /// <summary>
    /// Search adapter using PetitSearch (in-memory).
    /// Simplest construction — just instantiates 7 in-memory search indexes.
    /// </summary>
    public class PetitSearchLibrarySearchAdapter : LibrarySearchEngineAdapter
    {
        /// <summary>
        /// Stays null when spelling correction is off; otherwise this single instance is shared by
        /// every index.
        /// </summary>
        private readonly PetitSpellingCorrector? spellingCorrector;

        public PetitSearchLibrarySearchAdapter(bool useSpellingCorrection = true)
        {
            UseSpellingCorrection = useSpellingCorrection;

            var withSpellingCorrection = useSpellingCorrection;
            spellingCorrector = null;

            // The test group is read once and feeds both the corrector and the analytics override.
            // The override is applied even when spelling correction is off.
            var testGroup = SearchApiConverter.GetTestGroup();

            if (withSpellingCorrection)
            {
                spellingCorrector = new PetitSpellingCorrector("shared", testGroup);
            }

            SearchApiConverter.SetTestGroupAnalyticsOverride(testGroup);

            // The first argument is false for albums, tracks and works, and true for the four
            // remaining indexes.
            _albumIndex = SearchIndex<LibraryAlbumDocument>.Create(false, withSpellingCorrection, spellingCorrector);
            _trackIndex = SearchIndex<LibraryTrackDocument>.Create(false, withSpellingCorrection, spellingCorrector);
            _workIndex = SearchIndex<LibraryWorkDocument>.Create(false, withSpellingCorrection, spellingCorrector);
            _performerIndex = SearchIndex<LibraryPerformerDocument>.Create(true, withSpellingCorrection, spellingCorrector);
            _genreIndex = SearchIndex<LibraryGenreDocument>.Create(true, withSpellingCorrection, spellingCorrector);
            _labelIndex = SearchIndex<LibraryLabelDocument>.Create(true, withSpellingCorrection, spellingCorrector);
            _tagIndex = SearchIndex<LibraryTagDocument>.Create(true, withSpellingCorrection, spellingCorrector);
        }
    }
}
