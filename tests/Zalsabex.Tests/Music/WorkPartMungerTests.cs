/*
 * Exercises WorkPartMunger.Munge, which walks a list of tracks and fills in munged work and part
 * names where adjacent titles share a work prefix. The test track type supplies the title,
 * composer ids and catalog numbers as inputs and records the two munged names as outputs. The
 * first case shows what joins a run: the same prefix, even with different letter case and a dash
 * instead of a colon. The second shows what ends a run: a different composer, a title without a
 * separator, or a different catalog number.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;
using Zalsabex.Metadata;

namespace Zalsabex.Tests.Music
{
    /// <summary>
    /// The work/part split the library's compute applies to untagged tracks of an album.
    /// </summary>
    public class WorkPartMungerTests
    {
        /// <summary>
        /// Composers become Sooid values built from the byte 'p' and the given number, so tracks
        /// made with the same number share a composer id.
        /// </summary>
        sealed class T : WorkPartMunger.ITrack
        {
            public T(string title, params long[] composers)
            {
                Title = title;
                ComposerIds = composers.Select(x => new Sooid((byte)'p', x)).ToList();
            }
            public string Title { get; }
            public IList<Sooid> ComposerIds { get; }
            public IList<CatalogNumber> CatalogNumbers { get; set; } = new List<CatalogNumber>();
            public bool IsDuplicate { get; set; }
            public string MungedWorkName { get; set; }
            public string MungedPartName { get; set; }
        }

        [Fact]
        public void AdjacentTitlesSharingAWorkBecomeItsParts()
        {
            // Intro has no composer and no separator. The duplicate sits inside the run. Egmont
            // shares the composer but not the work prefix.
            var tracks = new List<T>
            {
                new T("Intro"),
                new T("Symphony No. 5 in C minor, Op. 67: I. Allegro con brio", 1),
                new T("Symphony No. 5 in C minor, Op. 67: II. Andante con moto", 1),
                new T("Symphony No. 5 in C minor, Op. 67: III. Allegro", 1) { IsDuplicate = true },
                new T("symphony no. 5 in C minor, Op. 67 - IV. Allegro", 1),
                new T("Egmont, Op. 84: Overture", 1),
            };
            WorkPartMunger.Munge(tracks);

            Assert.Null(tracks[0].MungedWorkName);
            // Tracks 1, 2 and 4 all take the first track's spelling of the work, even though track
            // 4 is lower-cased and uses " - " instead of ": ".
            Assert.Equal(new[] { "Symphony No. 5 in C minor, Op. 67" }, new[] { 1, 2, 4 }.Select(i => tracks[i].MungedWorkName).Distinct());
            Assert.Equal(new[] { "I. Allegro con brio", "II. Andante con moto", "IV. Allegro" }, new[] { 1, 2, 4 }.Select(i => tracks[i].MungedPartName));
            // The duplicate gets no part name, yet the tracks on either side of it still form one
            // run.
            Assert.Null(tracks[3].MungedPartName);
            // A lone track with its own work prefix is left without a work name.
            Assert.Null(tracks[5].MungedWorkName);
        }

        [Fact]
        public void DifferentComposersOrCatalogNumbersEndTheRun()
        {
            // Each neighbouring pair differs in composer, is split by a title without a separator,
            // or carries a different catalog number (K. 331 against K. 332), so no run forms.
            var tracks = new List<T>
            {
                new T("Sonata: I. Allegro", 1),
                new T("Sonata: II. Adagio", 2),
                new T("Interlude", 2),
                new T("Sonata: I. Allegro", 2) { CatalogNumbers = { new CatalogNumber("K.", "331", false) } },
                new T("Sonata: II. Andante", 2) { CatalogNumbers = { new CatalogNumber("K.", "332", false) } },
            };
            WorkPartMunger.Munge(tracks);

            Assert.All(tracks, x => Assert.Null(x.MungedWorkName));
        }
    }
}
