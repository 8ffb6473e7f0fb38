/*
 * Builds a smoothed distribution over years from single dates and date ranges, and writes it as
 * year terms on an Accumulator. Years are counted in an array that ends just before MaxYear (next
 * year at type initialization) and grows backward by doubling when an older year arrives. Flush
 * smooths the counts with a 15-year cosine window and normalizes them to sum to one. It then
 * writes each year's share times the given weight, under a key made of the tag, the optional
 * second tag and the year.
 */
using System;
using System.Collections.Generic;
using Zalsabex;

namespace Zalsabex.Broker.Music.Radio
{
    class TimeBuilder
    {
        private readonly BuilderEnv _env;

        private int _minyear = int.MaxValue;
        private int _maxyear = int.MinValue;

        /// <summary>
        /// Set in the static constructor, which runs before the instance field initializers below
        /// read it; years from MaxYear on are dropped.
        /// </summary>
        private static readonly int MaxYear;

        private int[] _years = new int[50];
        /// <summary>
        /// _years[0] holds year _years_min, and the last slot holds MaxYear - 1.
        /// </summary>
        private int _years_min = MaxYear - 50;
        private int _years_max = MaxYear;
        private int _setcount = 0;
        public string Tag {get;set;}

        public string Tag2 { get; set;}

        static double[] FIR;

        static TimeBuilder() {
            MaxYear = DateTime.Now.Year + 1;

            FIR = new double[15];
            for(int jj = 0;jj<15;jj++) {
                // FIR[7] is 1 and the ends reach cos of plus or minus pi/2, about 0, so each count
                // spreads over seven years on each side with falling weight.
                FIR[jj] = Math.Cos((jj - 7)/7.0 * Math.PI / 2.0);
            }
        }

        public void Clear()
        {
            if(_setcount == 0) { return; }
            _years = new int[50];
            _years_min = MaxYear - 50;
            _years_max = MaxYear;
            _setcount = 0;
            _minyear = int.MaxValue;
            _maxyear = int.MinValue;
        }

        public TimeBuilder(BuilderEnv env, string tag, string tag2 = null)
        {
            this.Tag = tag;
            this.Tag2 = tag2;
            _env = env;
        }

        public void Add(NullDateValue v)
        {
            if (!v.HasValue) { return; }
            Add(v.Year);
        }

        public void Add(NullDateValue min, NullDateValue max)
        {
            if (!min.HasValue && !max.HasValue) { return; }
            // A range missing one end becomes a single year, and a min after max adds nothing.
            if (!min.HasValue) min = max;
            if (!max.HasValue) max = min;

            for (int y = min.Year; y <= max.Year; y++)
            {
                Add(y);
            }
        }

        private void Add(int year)
        {
            if(year < _years_max) {
                while (year < _years_min)
                {
                    // The doubled array still ends at MaxYear, and the old counts are copied to
                    // its end, so existing years keep their positions relative to MaxYear.
                    int[] newarray = new int[_years.Length * 2];
                    _years_min = MaxYear - newarray.Length;
                    _years.CopyTo(newarray, newarray.Length - _years.Length);
                    _years = newarray;
                }
            } else {
                return;
            }
            _years[year - _years_min]++;
            _setcount++;

            _minyear = Math.Min(_minyear, year);
            _maxyear = Math.Max(_maxyear, year);
        }

        public void Flush(Accumulator acc, double weight, bool scoreonly = false)
        {
            if (_setcount == 0) { return; }
            var buffer = 7;

            // Outputs run from seven years before the earliest counted year to seven after the
            // latest, so every count's whole window is covered.
            var min = _minyear - buffer;
            var max = _maxyear + buffer+1;

            List<Tuple<int, double>> items = new List<Tuple<int, double>>();
            double totalweights = 0;

            for (int tyear = min; tyear < max; tyear++)
            {
                double val = 0;
                int freqbase = tyear - buffer;
                int fir1 = 0;
                for (int jj = 0; jj < 15;jj++) {
                    int freqoffset = freqbase;
                    if(freqoffset - _years_min >= 0 && freqoffset - _years_min < _years.Length) {
                        var count = _years[freqoffset - _years_min];
                        val += FIR[fir1] * count;
                    }
                    freqbase++;
                    fir1++;
                }
                totalweights += val;
                items.Add(Tuple.Create(tyear, val));
            }

            foreach (var item in items)
            {
                var v = item.Item2;
                // Example: a single count at 2000 spreads over 1993 to 2007; the window weights
                // sum to about 8.88, so 2000 gets about 0.113 of the weight.
                v /= totalweights;
                if (this.Tag2 != null)
                {
                    acc.Acc(_env.KEY(this.Tag, this.Tag2, item.Item1), v * weight, scoreonly);
                }
                else {
                    acc.Acc(_env.KEY(this.Tag, item.Item1), v * weight, scoreonly);
                }
            }
        }
    }
}
