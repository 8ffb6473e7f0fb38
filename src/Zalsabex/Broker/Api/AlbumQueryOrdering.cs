/*
 * Holds the options that order an album query: the sort key, its direction, name-order and
 * various-artists flags, a date preference, a random seed and a various-artists sort key, plus a
 * shallow Clone.
 */
namespace Zalsabex.Broker.Api {
    using Zalsabex.Broker.Remoting;

    [ByVal]
    public sealed class AlbumQueryOrdering {
        public AlbumOrdering Ordering {
            get;
            set;
        }

        public OrderingDirection Direction {
            get;
            set;
        }

        public bool OrderByLastFirstName {
            get;
            set;
        }

        public bool OrderComposersByLastFirstName {
            get;
            set;
        }

        public bool OrderVariousArtistsByAlbumTitle {
            get;
            set;
        }

        public AlbumDatePreference AlbumDatePreference {
            get;
            set;
        }

        public int RandomSeed {
            get;
            set;
        }

        public string VariousArtistsSortKey {
            get;
            set;
        }

        /// <summary>
        /// MemberwiseClone copies every backing field at once, so the clone's setters never touch
        /// the original; the VariousArtistsSortKey string reference is shared rather than copied.
        /// </summary>
        public AlbumQueryOrdering Clone() {
            return (AlbumQueryOrdering) this.MemberwiseClone();
        }
    }
}
