/*
 * Holds the settings and library statistics that every builder shares: genre rules, per-level
 * genre factors, and inverse document frequencies for genres, labels, performer countries and
 * places. The constructor computes these once by scanning all albums and performers. Each idf is
 * the log of the number of counted items over the item's frequency, and each norm is the largest
 * idf of its kind. KEY builds value-equal composite keys, so terms made separately from the same
 * parts land in the same SparseVector entry. Describe turns keys back into text for debugging, and
 * the ignore checks filter performer countries and places.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zalsabex;

namespace Zalsabex.Broker.Music.Radio
{
    class BuilderEnv
    {
        public RadioGenreRules GenreRules { get; private set; }
        public Library Library { get; private set; }

        private Dictionary<LibraryLabel, double> _label_idf = new Dictionary<LibraryLabel, double>();
        private Dictionary<LibraryGenre, double> _genre_idf = new Dictionary<LibraryGenre, double>();
        private Dictionary<LibraryCountry, double> _country_idf = new Dictionary<LibraryCountry, double>();
        private Dictionary<LibraryPlace, double> _place_idf = new Dictionary<LibraryPlace, double>();

        private readonly Zalsabex.Logging.Logger Log;

        /// <summary>
        /// Multipliers applied by genre level in the genre builders; the setters allow tuning after
        /// construction, and the level-3 value also covers any deeper level.
        /// </summary>
        public double GenreWeightLevel0 { get; set;} = 0.1;
        public double GenreWeightLevel1 { get; set;} = 0.2;
        public double GenreWeightLevel2 { get; set;} = 0.3;
        public double GenreWeightLevel3 { get; set;} = 0.5;

        /// <summary>
        /// Each norm is the largest idf of its kind, starting from 0, so it stays 0 when no entry
        /// has a positive idf.
        /// </summary>
        private double _label_idf_norm;
        private double _genre_idf_norm;
        private double _country_idf_norm;
        private double _place_idf_norm;

        /// <summary>
        /// Composite key of two strings compared by value, with its hash computed once in the
        /// constructor; a null part throws there, because GetHashCode is called on it.
        /// </summary>
        class StringString
        {
            string _a;
            string _b;
            int _hc;
            public StringString(string a, string b) { _a = a; _b = b; _hc = _a.GetHashCode() ^ _b.GetHashCode(); }
            public override string ToString() { return _a + ":" + _b; }
            public override int GetHashCode() { return _hc; }
            public override bool Equals(Object other) {
                if (other is StringString) {
                    var oo = (StringString) other;
                    return oo._a == _a && oo._b == _b;
                }
                return false;
            }
        }

        /// <summary>
        /// Like StringString but with an int second part, as used for tag-plus-year keys.
        /// </summary>
        class StringInt
        {
            string _a;
            int _b;
            int _hc;
            public StringInt(string a, int b) { _a = a; _b = b; _hc = _a.GetHashCode() ^ _b.GetHashCode(); }
            public override string ToString() { return _a + ":" + _b; }
            public override int GetHashCode() { return _hc; }
            public override bool Equals(Object other) {
                if (other is StringInt) {
                    var oo = (StringInt) other;
                    return oo._a == _a && oo._b == _b;
                }
                return false;
            }
        }

        /// <summary>
        /// Three-part key, as used for a tag, a second tag and a year.
        /// </summary>
        class StringStringInt
        {
            string _a;
            string _b;
            int _c;
            int _hc;
            public StringStringInt(string a, string b, int c) { _a = a; _b = b; _c = c; _hc = _a.GetHashCode() ^ _b.GetHashCode() ^ _c.GetHashCode(); }
            public override string ToString() { return _a + ":" + _b + ":" + _c; }
            public override int GetHashCode() { return _hc; }
            public override bool Equals(Object other) {
                if (other is StringStringInt) {
                    var oo = (StringStringInt) other;
                    return oo._a == _a && oo._b == _b && oo._c == _c;
                }
                return false;
            }
        }

        /// <summary>
        /// A single part is the string itself, which already compares by value; keys of different
        /// shapes never compare equal, since each Equals checks its own type.
        /// </summary>
        public object KEY(string a) { return a; }
        public object KEY(string a, string b) { return new StringString(a, b); }
        public object KEY(string a, int b) { return new StringInt(a, b); }
        public object KEY(string a, string b, int c) { return new StringStringInt(a, b, c); }

        public BuilderEnv(Zalsabex.Logging.Logger log, Library library, RadioGenreRules rules)
        {
            this.Log = log;
            this.Library = library;
            this.GenreRules = rules;
            // Generate label idf
            var c_label_values = new Dictionary<LibraryLabel, double>();
            var c_genre_values = new Dictionary<LibraryGenre, double>();
            var c_country_values = new Dictionary<LibraryCountry, double>();
            var c_place_values = new Dictionary<LibraryPlace, double>();

            int genrecount = 0, countrycount = 0, placecount = 0, labelcount = 0;

            foreach (var album in library.Albums)
            {
                // All generes in the album are worth equal ammounts to the document, normalized
                int gc = album.Genres.Count();
                foreach (var genre in album.Genres)
                {
                    double val;
                    c_genre_values.TryGetValue(genre, out val);
                    // Each album splits one unit across its genres, so an album with four genres
                    // adds 0.25 to each. An album with no genres adds nothing and is not counted
                    // in genrecount.
                    c_genre_values[genre] = val + 1.0 / gc;
                }
                if (gc > 0) {
                    genrecount++;
                }

                // Labels use the same fractional counting, and labelcount counts only albums with
                // at least one label.
                int labelgc = album.Labels.Count;
                foreach (var label in album.Labels)
                {
                    double val;
                    c_label_values.TryGetValue(label, out val);
                    c_label_values[label] = val + 1.0 / labelgc;
                }
                if (labelgc > 0) {
                    labelcount++;
                }

            }

            foreach (var genre_entry in c_genre_values)
            {
                var genre = genre_entry.Key;
                var freq = genre_entry.Value;
                // Example: 10 albums with genres and a genre frequency of 2.5 give log(10 / 2.5),
                // about 1.39; a genre that is the only genre on every album gets log(1) = 0.
                var idf = Math.Log(((double)genrecount) / freq);

                _genre_idf[genre] = idf;
                _genre_idf_norm = Math.Max(idf, _genre_idf_norm);
            }

            foreach (var label_entry in c_label_values)
            {
                var label = label_entry.Key;
                var freq = label_entry.Value;
                var idf = Math.Log(((double)labelcount) / freq);
                _label_idf[label] = idf;
                _label_idf_norm = Math.Max(idf, _label_idf_norm);
            }

            // Countries and places count whole performers, not fractions. A performer with both a
            // birth and a death place adds two to placecount, and adds twice to one place when
            // both are the same.
            foreach (var performer in library.Performers)
            {
                if (performer.Country != null) {
                    var c = performer.Country;
                    double val;
                    c_country_values.TryGetValue(c, out val);
                    c_country_values[c] = val + 1;

                    countrycount++;
                }

                if (performer.BirthPlace != null) {
                    var c = performer.BirthPlace;
                    double val;
                    c_place_values.TryGetValue(c, out val);
                    c_place_values[c] = val + 1;
                    placecount++;
                }

                if (performer.DeathPlace != null) {
                    var c = performer.DeathPlace;
                    double val;
                    c_place_values.TryGetValue(c, out val);
                    c_place_values[c] = val + 1;
                    placecount++;
                }
            }

            foreach (var country_entry in c_country_values)
            {
                var country = country_entry.Key;
                var freq = country_entry.Value;
                var idf = Math.Log(((double)countrycount) / freq);

                _country_idf[country] = idf;
                _country_idf_norm = Math.Max(idf, _country_idf_norm);
            }

            foreach (var place_entry in c_place_values)
            {
                var place = place_entry.Key;
                var freq = place_entry.Value;
                var idf = Math.Log(((double)placecount) / freq);

                _place_idf[place] = idf;
                _place_idf_norm = Math.Max(idf, _place_idf_norm);
            }
        }

        /// <summary>
        /// The dictionaries are returned directly, so a caller that changes one changes the shared
        /// statistics.
        /// </summary>
        public Dictionary<LibraryLabel, double> LabelIdf { get { return _label_idf; } }
        public double LabelIdfNorm { get { return _label_idf_norm;  } }

        public Dictionary<LibraryGenre, double> GenreIdf { get { return _genre_idf; } }
        public double GenreIdfNorm { get { return _genre_idf_norm; } }

        public Dictionary<LibraryCountry, double> CountryIdf { get { return _country_idf; } }
        public double CountryIdfNorm { get { return _country_idf_norm; } }

        public Dictionary<LibraryPlace, double> PlaceIdf { get { return _place_idf; } }
        public double PlaceIdfNorm { get { return _place_idf_norm; } }




        /// <summary>
        /// Debug method to convert keys into their human-readable equivilents.
        /// Note the dependency on different item types.
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public string Describe(object key)
        {
            // Types are tried in order and the first match wins; anything else falls back to
            // ToString, which gives the colon-joined text for composite keys. The object casts
            // make each null test a reference comparison.
            string str = key as string;
            if ((object)str != null) { return str; }
            var performer = key as LibraryPerformer;
            if ((object)performer != null) { return performer.Name; }
            var album = key as LibraryAlbum;
            if ((object)album != null) { return album.PerformedBy + " - " + album.Title; }
            var track = key as LibraryTrack;
            if ((object)track != null) { return track.Album.PerformedBy + " - " + track.Album.Title + " - " + track.Title; }
            var work = key as LibraryWork;
            if ((object)work != null) { return "work:" + string.Join(" / ", work.Composers.Select(x => x.Name)) +" - "+ work.Title; }
            var perf = key as LibraryPerformance;
            if ((object)perf != null) { return "performance:" + string.Join(" / ", perf.Work.Composers.Select(x => x.Name)) + " - " + perf.Work.Title
                    + " on "+perf.Album.PerformedBy+" - "+perf.Album.Title; }
            return key.ToString();
        }

        /// <summary>
        /// Keep US and UK out as a country at least. This is a major top level genre and we want to get past that.
        /// </summary>
        /// <param name="c"></param>
        /// <returns></returns>
        public bool IsIgnoredCountry(LibraryCountry c)
        {
            // Matches by substring of the sort key, so any sort key containing either phrase is
            // ignored, not only an exact country.
            return c.SortKey.Contains("united states") || c.SortKey.Contains("united kingdom");
        }

        /// <summary>
        /// Keep US and UK out as a country at least. This is a major top level genre and we want to get past that
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        public bool IsIgnoredPlace(LibraryPlace p)
        {
            // Applies the same substring test as for countries to a place's sort key.
            return p.SortKey.Contains("united states") || p.SortKey.Contains("united kingdom");
        }

    }
}
