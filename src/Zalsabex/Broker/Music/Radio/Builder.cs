/*
 * Collects one item's metadata into feature terms on an Accumulator. Begin attaches the
 * accumulator. Works, composers, performers, instrumentation, form and period are written to it at
 * once, while genres, labels, places, countries and dates are gathered in sub-builders and written
 * only by Flush, with fixed weights. Flush then detaches the accumulator but does not reset the
 * sub-builders. So each item goes through Begin, the Add calls and Flush, with Clear before the
 * builder is reused.
 */
using System;
using Zalsabex;
using System.Linq;

namespace Zalsabex.Broker.Music.Radio
{
    class Builder
    {
        private readonly BuilderEnv _env;

        private readonly GenreBuilder _genres;
        private readonly GenreBuilder _requireinseed_genres;
        private readonly LabelBuilder _labels;
        private readonly PlaceBuilder _performer_places;
        private readonly PlaceBuilder _composer_places;
        private readonly CountryBuilder _performer_countries;
        private readonly CountryBuilder _composer_countries;

        private readonly TimeBuilder _time_recorded;
        private readonly TimeBuilder _time_released;
        private readonly TimeBuilder _time_composed;

        private readonly TimeStratifiedGenreBuilder _timegenre;

        /// <summary>
        /// Set by Begin and reset to null by Flush; the Add methods that write directly dereference
        /// it, so they need Begin first.
        /// </summary>
        private Accumulator _acc;
        /// <summary>
        /// Adds +1 for each classical flag and -1 for each other flag; Flush averages it over the
        /// count.
        /// </summary>
        double _is_classical_sum = 0.0;
        int _is_classical_count = 0;

        public Builder(BuilderEnv env)
        {
            _env = env;
            _genres = new GenreBuilder(env);
            _requireinseed_genres = new GenreBuilder(env);
            _labels = new LabelBuilder(_env);
            _performer_countries = new CountryBuilder(_env, "performercountry");
            _performer_places = new PlaceBuilder(_env, "performerplace");
            _composer_countries = new CountryBuilder(_env, "composercountry");
            _composer_places = new PlaceBuilder(_env, "composerplace");
            _time_recorded = new TimeBuilder(_env, "recordedyear");
            _time_released = new TimeBuilder(_env, "releaseyear");
            _time_composed = new TimeBuilder(_env, "composedyear");
            _timegenre = new TimeStratifiedGenreBuilder(env, "yeargenre");
        }

        public void AddLabel(LibraryLabel l) { if(l == null) { return; } _labels.Add(l); }

        public void AddPerformerCountry(LibraryCountry l)
        {
            if (l == null) { return; }
            // Performer countries and places pass through the ignore checks, while composer
            // countries and places are added unfiltered.
            if (_env.IsIgnoredCountry(l)) { return; }
            _performer_countries.Add(l);
        }
        public void AddPerformerPlace(LibraryPlace l)
        {
            if (l == null) { return; }
            if (_env.IsIgnoredPlace(l)) { return; }
            _performer_places.Add(l);
        }
        public void AddComposerCountry(LibraryCountry l)
        {
            if (l == null) { return; }
            _composer_countries.Add(l);
        }
        public void AddComposerPlace(LibraryPlace l)
        {
            if (l == null) { return; }
            _composer_places.Add(l);
        }

        /// <summary>
        /// Instrumentation, form and period become normal terms of 0.1, keyed by kind and SortKey,
        /// that accumulate if repeated.
        /// </summary>
        public void AddInstrumentation(Instrumentation instrumentation) { _acc.Acc(_env.KEY("instrumentation", instrumentation.SortKey), 0.1); }
        public void AddForm(LibraryForm form) { _acc.Acc(_env.KEY("form", form.SortKey), 0.1); }
        public void AddPeriod(LibraryPeriod period) { _acc.Acc(_env.KEY("period", period.SortKey), 0.1); }
        public void AddIsClassical(bool isclassical) { _is_classical_count++; _is_classical_sum += isclassical ? 1 : -1; }

        /// <summary>
        /// Uses Set rather than Acc, so adding the same work twice keeps its value at 1.0.
        /// </summary>
        public void AddWork(LibraryWork w) { _acc.Set(w, 1.0); }
        /// <summary>
        /// Performer terms are score-only, so they raise a score only when some normal term also
        /// matches. Composers get their full weight, while main and other performers get half.
        /// </summary>
        public void AddComposer(LibraryPerformer p, double weight) { _acc.Acc(p, weight, true); }
        public void AddMainPerformer(LibraryPerformer p, double weight) { _acc.Acc(p, weight * 0.5, true); }
        public void AddPerformer(LibraryPerformer p, double weight) { _acc.Acc(p, weight * 0.5, true); }

        /// <summary>
        /// Dates without a value are dropped here as well as inside TimeBuilder.
        /// </summary>
        public void AddReleased(NullDateValue d) { if (d.HasValue) { _time_released.Add(d); } }

        public void AddComposed(NullDateValue min, NullDateValue max) { if (min.HasValue || max.HasValue) { _time_composed.Add(min, max); } }
        public void AddRecorded(NullDateValue min, NullDateValue max) { if (min.HasValue || max.HasValue) { _time_recorded.Add(min, max); } }

        public void AddGenre(LibraryGenre g) {
            if (g == null) { return; }
            // Stratified genres are skipped here and are counted only through AddTimeGenre.
            // Holiday genres go to the require-in-seed builder instead of the normal one.
            if (_env.GenreRules.IsStratified(g)) { return; }
            if (_env.GenreRules.IsHoliday(g))
            {
                _requireinseed_genres.Add(g);
                return;
            }
            _genres.Add(g);
        }

        public void AddTimeGenre(LibraryGenre g, NullDateValue d) {
            // Takes only stratified genres, the reverse of AddGenre's filter.
            if (!_env.GenreRules.IsStratified(g)) { return; }
            if (d.HasValue) { _timegenre.Add(g, d); }
        }

        public void AddTimeGenre(LibraryGenre g, NullDateValue min, NullDateValue max) {
            if (!_env.GenreRules.IsStratified(g)) { return; }
            if (min.HasValue || max.HasValue) { _timegenre.Add(g, min, max); }
        }

        /// <summary>
        /// Attach a new destination for data resulting from adding things
        /// </summary>
        /// <param name="acc"></param>
        public void Begin(Accumulator acc)
        {
            _acc = acc;
        }

        /// <summary>
        /// Clear all state. Reuse is encouraged for performance
        /// </summary>
        public void Clear()
        {
            _genres.Clear();
            _requireinseed_genres.Clear();
            _labels.Clear();
            _performer_countries.Clear();
            _performer_places.Clear();
            _composer_countries.Clear();
            _composer_places.Clear();
            _time_recorded.Clear();
            _time_released.Clear();
            _time_composed.Clear();
            _timegenre.Clear();

            _is_classical_sum = 0.0;
            _is_classical_count = 0;
        }

        /// <summary>
        /// Move the data from the builder into the accumulator.
        /// </summary>
        public void Flush()
        {
            // Calling Flush without Begin, or twice after one Begin, throws because the
            // accumulator is detached at the end.
            if (_acc == null) { throw new InvalidOperationException(); }
            // Genres and time-stratified genres become normal terms and holiday genres are flagged
            // require-in-seed, while labels, dates, countries and places are written score-only.
            _genres.Flush(_acc, 2.0);
            _requireinseed_genres.Flush(_acc, 2.0, false, true);
            _labels.Flush(_acc, 0.2, true);
            _time_recorded.Flush(_acc, 0.8, true);
            _time_released.Flush(_acc, 0.4, true);
            _time_composed.Flush(_acc, 1.0, true);
            _timegenre.Flush(_acc, 1.0);

            _performer_countries.Flush(_acc, 0.2, true);
            _performer_places.Flush(_acc, 0.2, true);
            _composer_countries.Flush(_acc, 0.2, true);
            _composer_places.Flush(_acc, 0.2, true);

            if(_is_classical_count > 0) {
                // Example: three classical flags and one other give 2 / 4 = 0.5, which is written
                // as 0.05.
                var val = _is_classical_sum / _is_classical_count;
                // The average lies in [-1, 1]; it is scaled by 0.1 and written only when
                // positive.
                val *= 0.1;
                if(val > 0) {
                    _acc.Acc("classical", val, true);
                }
            }

            // Detaching means the next item needs a new Begin before its direct Add calls.
            _acc = null;
        }
    }
}
