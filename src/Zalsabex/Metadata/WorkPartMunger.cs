using System;
using System.Collections.Generic;
using System.Linq;

namespace Zalsabex.Metadata;

/// <summary>
/// Derives work and part names for the tracks of one album from their titles, for tracks that
/// carry no work/part tags: a run of adjacent tracks whose titles share a leading work title
/// ("Symphony No. 5, Op. 67: I. Allegro con brio", "Symphony No. 5, Op. 67: II. Andante") become
/// parts of that work. Tracks are expected in album order; duplicates are left as they are and
/// do not break a run. A track whose composers or catalogue numbers disagree with any track of the
/// run ends it.
/// </summary>
public static class WorkPartMunger
{
    public interface ITrack
    {
        string Title { get; }
        IList<Sooid> ComposerIds { get; }
        IList<CatalogNumber> CatalogNumbers { get; }
        bool IsDuplicate { get; }
        string MungedWorkName { get; set; }
        string MungedPartName { get; set; }
    }

    static readonly string[] _separators = { ": ", " - ", " \u2013 ", " / " };

    public static void Munge<T>(IList<T> tracks) where T : ITrack
    {
        var live = tracks.Where(x => !x.IsDuplicate && !string.IsNullOrWhiteSpace(x.Title)).ToList();
        int i = 0;
        while (i < live.Count)
        {
            string work = null;
            int end = i;
            for (int j = i + 1; j < live.Count; j++)
            {
                if (!live.Skip(i).Take(j - i).All(x => _SameWork(x, live[j])))
                    break;
                string w = work == null ? _CommonWork(live[i].Title, live[j].Title) : (_PartOf(live[j].Title, work) != null ? work : null);
                if (w == null)
                    break;
                work = w;
                end = j;
            }

            if (work == null)
            {
                i++;
                continue;
            }

            for (int k = i; k <= end; k++)
            {
                live[k].MungedWorkName = work.Trim();
                live[k].MungedPartName = _PartOf(live[k].Title, work);
            }
            i = end + 1;
        }
    }

    /// <summary>
    /// Tracks with composers on both sides must share one; tracks with full catalogue numbers on
    /// both sides must share one.
    /// </summary>
    static bool _SameWork(ITrack a, ITrack b)
    {
        if (a.ComposerIds.Count != 0 && b.ComposerIds.Count != 0 && !a.ComposerIds.Intersect(b.ComposerIds).Any())
            return false;
        var ca = a.CatalogNumbers.Where(x => !x.IsPartial).ToList();
        var cb = b.CatalogNumbers.Where(x => !x.IsPartial).ToList();
        return ca.Count == 0 || cb.Count == 0 || ca.Intersect(cb).Any();
    }

    /// <summary>
    /// The longest leading text of both titles that ends at a separator in both and leaves a part
    /// name after it; null when there is none.
    /// </summary>
    static string _CommonWork(string a, string b)
    {
        string best = null;
        foreach (var sep in _separators)
        {
            for (int p = a.IndexOf(sep, StringComparison.Ordinal); p > 0; p = a.IndexOf(sep, p + 1, StringComparison.Ordinal))
            {
                string prefix = a.Substring(0, p);
                if ((best == null || prefix.Length > best.Length) && prefix.Trim().Length != 0 && _PartOf(a, prefix) != null && _PartOf(b, prefix) != null)
                    best = prefix;
            }
        }
        return best;
    }

    /// <summary>
    /// The part name of a title that starts with the work and a separator; null otherwise.
    /// </summary>
    static string _PartOf(string title, string work)
    {
        if (!title.StartsWith(work, StringComparison.OrdinalIgnoreCase))
            return null;
        foreach (var sep in _separators)
        {
            if (string.CompareOrdinal(title, work.Length, sep, 0, sep.Length) == 0)
            {
                string part = title.Substring(work.Length + sep.Length).Trim();
                return part.Length == 0 ? null : part;
            }
        }
        return null;
    }
}
