/*
 * Comparers for sorting browser entries. SortKeyOrdering compares items by a cached key made of a
 * primary part, a newline, and a secondary part. Primary parts are compared in the chosen
 * direction with empty primaries last, and ties fall to the secondary parts, compared ascending.
 * GroupOrdering orders groups by comparing one item taken from each with a given item comparer.
 */
using System;
using System.Collections.Generic;
using Base;
using Eldelin.Broker.Music;

namespace Zalsabex.Broker.Music
{
   public class SortKeyOrdering<TSortable> : IComparer<TSortable>
   {
      private readonly bool _asc;
      private readonly Func<TSortable, string> _cb_getsortkey;
      private readonly TitleStringComparer _tscomparer;
      /// <summary>
      /// Keyed by reference, so each instance's key is computed once per comparer even when items
      /// compare equal.
      /// </summary>
      private readonly Dictionary<TSortable, string> _keycache;
      private string GetSortKey(TSortable x)
      {
         if (!_keycache.TryGetValue(x, out string math))
            return _keycache[x] = _cb_getsortkey(x);

         return math;
      }

      public SortKeyOrdering(Func<TSortable, string> cb_getsortkey, bool asc)
      {
         _tscomparer = new TitleStringComparer();
         _keycache = new Dictionary<TSortable, string>(new ReferenceEqualityComparer<TSortable>());
         _asc = asc;
         _cb_getsortkey = cb_getsortkey;
      }

      public int Compare(TSortable x, TSortable y)
      {
         string xkey = GetSortKey(x);
         string ykey = GetSortKey(y);

         int xsplit = xkey.IndexOf('\n');
         // Every key needs a newline; a key without one throws.
         if (xsplit == -1)
            throw new InvalidOperationException();

         ReadOnlySpan<char> sortspan = xkey.AsSpan(0, xsplit);
         int ysplit = ykey.IndexOf('\n');
         if (ysplit == -1)
            throw new InvalidOperationException();

         ReadOnlySpan<char> toscomparespan = ykey.AsSpan(0, ysplit);
         // An empty primary sorts after a non-empty one in both directions, e.g. "\nX" against
         // "Abba\nY" returns +1.
         if (sortspan.Length == 0 && toscomparespan.Length > 0)
            return +1;
         if (toscomparespan.Length == 0 && sortspan.Length > 0)
            return -1;

         int sortcomp = _asc ? _tscomparer.Compare(sortspan, toscomparespan) :
                         _tscomparer.Compare(toscomparespan, sortspan);

         if (sortcomp != 0)
            return sortcomp;

         // The secondary part ignores the direction flag.
         return _tscomparer.Compare(xkey.AsSpan(xsplit + 1), ykey.AsSpan(ysplit + 1));
      }
   }

   public class GroupOrdering<TGroup, TItem> : IComparer<TGroup>
   {
      private IComparer<TItem> _itemcomparer;
      private readonly Func<TGroup, TItem> _cb_item;

      public GroupOrdering(IComparer<TItem> itemcomparer, Func<TGroup, TItem> cb_item)
      {
         _itemcomparer = itemcomparer;
         _cb_item = cb_item;
      }

      public int Compare(TGroup x, TGroup y)
      {
         return _itemcomparer.Compare(_cb_item(x), _cb_item(y));
      }
   }
}
