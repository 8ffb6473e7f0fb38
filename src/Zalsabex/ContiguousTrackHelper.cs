using System.Collections.Generic;
using System.Linq;

namespace Zalsabex
{
    /// <summary>
    /// Collects (disc, track) numbers and tells whether they form a complete run: the discs are
    /// consecutive and each disc's tracks are consecutive, with no gaps and no repeats. A missing
    /// disc or track number, or no numbers at all, is never contiguous. With must_start_at_one the
    /// first disc must be 1 and every disc's tracks must start at 1.
    /// </summary>
    public class ContiguousTrackHelper
    {
        readonly bool _muststartatone;
        readonly List<(int? media, int? track)> _items = new List<(int? media, int? track)>();

        public ContiguousTrackHelper(bool must_start_at_one = false)
        {
            _muststartatone = must_start_at_one;
        }

        public void Add(int? medianum, int? tracknum)
        {
            _items.Add((medianum, tracknum));
        }

        public void Clear()
        {
            _items.Clear();
        }

        public bool IsContiguous
        {
            get
            {
                if (_items.Count == 0 || _items.Any(x => x.media == null || x.track == null))
                    return false;

                var discs = _items.GroupBy(x => x.media.Value).OrderBy(g => g.Key).ToList();
                if (_muststartatone && discs[0].Key != 1)
                    return false;

                for (int i = 0; i < discs.Count; i++)
                {
                    if (discs[i].Key != discs[0].Key + i)
                        return false;

                    var tracks = discs[i].Select(x => x.track.Value).OrderBy(t => t).ToList();
                    if (_muststartatone && tracks[0] != 1)
                        return false;
                    for (int j = 1; j < tracks.Count; j++)
                    {
                        if (tracks[j] != tracks[0] + j)
                            return false;
                    }
                }
                return true;
            }
        }
    }
}
