using System.Collections.Generic;
using System.Linq;

namespace Zalsabex.Broker.Music
{
	/// <summary>
	/// Three-way merge of a list that a client edited from an older copy: the client's changes
	/// (old to new) are applied to the current list, so entries that changed on the server since
	/// stay. Entries are matched by the comparer.
	/// </summary>
	public static class PlaylistMergeHelper
	{
		/// <summary>
		/// Old and new are compared through their longest common run of entries. Each stretch
		/// between two common entries is a change: its old entries are removed from current and
		/// its new entries go where the first removed one stood, else right after the common
		/// entry before the stretch (at the start when there is none). For example, current
		/// [a, b, c, d], old [b, d] and new [b2, d] give [a, b2, c, d].
		/// </summary>
		public static List<T> Merge<T>(IList<T> current, IList<T> old, IList<T> @new, IEqualityComparer<T> comparer)
		{
			var result = current.ToList();

			// lcs[i, j]: length of the longest common run of old[i..] and new[j..]
			var lcs = new int[old.Count + 1, @new.Count + 1];
			for (int i = old.Count - 1; i >= 0; i--)
				for (int j = @new.Count - 1; j >= 0; j--)
					lcs[i, j] = comparer.Equals(old[i], @new[j]) ? lcs[i + 1, j + 1] + 1 : System.Math.Max(lcs[i + 1, j], lcs[i, j + 1]);

			int oi = 0, ni = 0;
			T anchor = default;
			bool hasanchor = false;
			while (oi < old.Count || ni < @new.Count)
			{
				if (oi < old.Count && ni < @new.Count && comparer.Equals(old[oi], @new[ni]))
				{
					anchor = old[oi];
					hasanchor = true;
					oi++;
					ni++;
					continue;
				}

				var removed = new List<T>();
				var added = new List<T>();
				while (oi < old.Count || ni < @new.Count)
				{
					if (oi < old.Count && ni < @new.Count && comparer.Equals(old[oi], @new[ni]))
						break;
					if (ni >= @new.Count || (oi < old.Count && lcs[oi + 1, ni] >= lcs[oi, ni + 1]))
						removed.Add(old[oi++]);
					else
						added.Add(@new[ni++]);
				}

				int at = -1;
				foreach (var item in removed)
				{
					int index = result.FindIndex(x => comparer.Equals(x, item));
					if (index < 0)
						continue;
					if (at < 0)
						at = index;
					result.RemoveAt(index);
				}
				if (at < 0)
					at = hasanchor ? result.FindIndex(x => comparer.Equals(x, anchor)) + 1 : 0;

				// An entry the client added that the current list already holds is not doubled.
				result.InsertRange(at, added.Where(item => !result.Any(x => comparer.Equals(x, item))).ToList());
			}

			return result;
		}
	}
}
