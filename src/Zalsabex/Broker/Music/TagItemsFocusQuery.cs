/*
 * Runs a query over the items of one explicit tag: each item is realized for the profile and kept
 * when it is available, owned by this tag and, if a text filter is set, matching it, and the
 * survivors are then sorted. The constructor fixes all state up front (profile, a SortEnv built
 * from the criteria, the comparer and the compiled filter), and Perform and Accepts only read it.
 * Two nested comparers provide the orders: by added timestamp, or by item type and then by that
 * type's own ordering.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Zalsabex.Broker.Api;
using Base;
using Eldelin.Broker;

namespace Zalsabex.Broker.Music
{
    internal class TagItemsFocusQuery : IQueryCriteria<RealizedLibraryTagItem>
    {
        readonly Library _library;
        readonly LibraryExplicitTag _tag;
        readonly TagItemQueryCriteria _criteria;
        readonly SortEnv _sortenv;
        readonly IComparer<RealizedLibraryTagItem> _ordering;
        readonly Regex _keytextfilter;
        readonly Profile _profile;

        public TagItemsFocusQuery(Library library,LibraryExplicitTag tag,Sooid profileid,TagItemQueryCriteria criteria)
        {
            _tag=tag;
            _criteria=criteria;
            _library=library;
            _profile=_library.Env.GetProfile(profileid);
            _sortenv=new SortEnv
            {
                Language=criteria.UiLanguage,
                LanguagePreferences=criteria.LanguagePreferences,
                Library=library,
                ProfileId=profileid,
                OrderByLastFirstName=_criteria.Ordering.OrderByLastFirstName,
                OrderComposersByLastFirstName=_criteria.Ordering.OrderComposersByLastFirstName,
                AlbumDatePreference=_criteria.Ordering.AlbumDatePreference
            };
            // Direction rules differ: timestamp order is ascending only when Ascending is asked
            // for, while type order is ascending unless Descending is asked for, so any other
            // direction value sorts descending here and ascending there.
            if(_criteria.Ordering.Ordering==TagItemOrdering.AddedTimestamp)
            {
                var asc=_criteria.Ordering.Direction==OrderingDirection.Ascending;
                _ordering=new TagItemAddedTimestampOrdering(_sortenv,asc);
            }
            else
            {
                var asc=_criteria.Ordering.Direction!=OrderingDirection.Descending;
                _ordering=new TagItemTypeOrdering(_sortenv,asc);
            }
            // With no text filter the regex stays null and Accepts skips the filter check.
            if(!string.IsNullOrEmpty(criteria.TextFilter))
            {
                _keytextfilter=LibraryUtils.GenerateKeyTextFilter(criteria.TextFilter);
            }
        }

        public List<RealizedLibraryTagItem> Perform()
        {
            var results=new List<RealizedLibraryTagItem>();
            foreach(var im in _tag.Items)
            {
                // Realize may return another object than the stored item, and that result is what
                // gets checked and returned.
                var tim=im.Realize(_library,_profile);
                if(Accepts(tim))
                {
                    results.Add(tim);
                }
            }
            // Sorting happens once, after filtering, with the comparer chosen in the constructor.
            results.Sort(_ordering);
            return results;
        }

        public bool Accepts(RealizedLibraryTagItem item)
        {
            return _Accepts(item);
        }

        public bool _Accepts(RealizedLibraryTagItem item)
        {
            if(!item.IsAvailable)
            {
                return false;
            }
            // Items whose owner is not this tag are dropped, even when they were reached through
            // this tag's item list.
            if(item.Owner!=_tag)
            {
                return false;
            }
            if(_keytextfilter!=null && !item.MatchesTextFilter(_keytextfilter,_sortenv))
            {
                return false;
            }
            return true;
        }

        public int? EstimatedMaximumCount
        {
            get
            {
                // No count estimate is offered.
                return null;
            }
        }

        public void NotifyEndUpdates()
        {
        }

        public IComparer<RealizedLibraryTagItem> Ordering
        {
            get
            {
                return _ordering;
            }
        }

        public class TagItemAddedTimestampOrdering : IComparer<RealizedLibraryTagItem>
        {
            readonly bool _asc;

            public TagItemAddedTimestampOrdering(SortEnv env,bool asc)
            {
                _asc=asc;
            }

            int _Compare(RealizedLibraryTagItem a,RealizedLibraryTagItem b)
            {
                // Equal timestamps fall back to the ordinal; two items added at the same instant
                // with ordinals 3 and 7 sort 3 then 7 when ascending.
                var cmp = a.AddedTimestamp.CompareTo(b.AddedTimestamp);
                if (cmp != 0) { return cmp; }
                return a.Ordinal.CompareTo(b.Ordinal);
            }

            public int Compare(RealizedLibraryTagItem a,RealizedLibraryTagItem b)
            {
                // Descending swaps the arguments, which reverses both the timestamp and the
                // ordinal tie-break.
                if(!_asc)
                {
                    return _Compare(b,a);
                }
                return _Compare(a,b);
            }
        }

        public class TagItemTypeOrdering : IComparer<RealizedLibraryTagItem>
        {
            readonly SortEnv _env;
            readonly bool _asc;
            
            /// <summary>
            /// Fixed rank of types, with albums first and tags last; any other type gets 999 and
            /// sorts after all of them.
            /// </summary>
            static int GetTypeOrdinal(MusicDb.TagItemType t)
            {
                switch(t)
                {
                case MusicDb.TagItemType.Album: return 0;
                case MusicDb.TagItemType.Track: return 1;
                case MusicDb.TagItemType.Performer: return 2;
                case MusicDb.TagItemType.Composer: return 3;
                case MusicDb.TagItemType.Work: return 4;
                case MusicDb.TagItemType.Genre: return 5;
                case MusicDb.TagItemType.Playlist: return 6;
                case MusicDb.TagItemType.Tag: return 7;
                }
                return 999;
            }

            public TagItemTypeOrdering(SortEnv env,bool asc)
            {
                _env=env;
                _asc=asc;
            }

            int _Compare(RealizedLibraryTagItem a,RealizedLibraryTagItem b)
            {
                int cmp;
                var ta=GetTypeOrdinal(a.Type);
                var tb=GetTypeOrdinal(b.Type);
                cmp=ta.CompareTo(tb);
                if(cmp!=0)
                {
                    return cmp;
                }
                // Items of unranked types have no type-specific comparer, so they compare by
                // ordinal only.
                if(ta==999)
                {
                    return a.Ordinal.CompareTo(b.Ordinal);
                }
                switch(a.Type)
                {
                // From here both items have the same type; each case compares their targets with
                // that type's comparer from the SortEnv, passing the direction on, or compares the
                // genre, playlist or tag objects directly.
                case MusicDb.TagItemType.Album   : cmp=_env.GetAlbumFallbackOrdering(_asc).Compare((ISortableAlbum)a.Album,(ISortableAlbum)b.Album); break;
                case MusicDb.TagItemType.Track   : cmp=_env.GetTrackFallbackOrdering(_asc).Compare((ISortableTrack)a.Track,(ISortableTrack)b.Track); break;
                case MusicDb.TagItemType.Work    : cmp=_env.GetWorkFallbackOrdering(_asc).Compare((ISortableWork)a.Work,(ISortableWork)b.Work); break;
                case MusicDb.TagItemType.Performer:
                    cmp=_env.GetPerformerFallbackOrdering(_asc).Compare((ISortablePerformer)a.Performer,(ISortablePerformer)b.Performer);
                    break;
                case MusicDb.TagItemType.Composer:
                    cmp=_env.GetComposerFallbackOrdering(_asc).Compare((ISortablePerformer)a.Composer,(ISortablePerformer)b.Composer);
                    break;
                case MusicDb.TagItemType.Genre : cmp=((RealizedLibraryTagGenreItem)a).LibraryGenre.CompareTo(((RealizedLibraryTagGenreItem)b).LibraryGenre); break;
                case MusicDb.TagItemType.Playlist: cmp=((LibraryTagPlaylistItem)a).LibraryPlaylist.CompareTo(((LibraryTagPlaylistItem)b).LibraryPlaylist); break;
                case MusicDb.TagItemType.Tag: cmp=((IComparable<LibraryTag>)((RealizedLibraryTagTagItem)a).LibraryTag).CompareTo(((RealizedLibraryTagTagItem)b).LibraryTag); break;
                default:
                    // Reached only by a type that has a rank below 999 but no case here.
                    throw new InvalidOperationException();
                }
                if(cmp!=0)
                {
                    return cmp;
                }
                return ta.CompareTo(tb);
            }

            public int Compare(RealizedLibraryTagItem a,RealizedLibraryTagItem b)
            {
                // Descending swaps the arguments before comparing.
                if(!_asc)
                {
                    return _Compare(b,a);
                }
                return _Compare(a,b);
            }
        }
    }
}
