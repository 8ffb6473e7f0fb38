/*
 * Builds one profile's play history for given criteria and keeps a play-date histogram of it up to
 * date. The constructor opens a managed query through _Query. If the criteria bound the play date,
 * it opens a second query with those bounds removed, so the histogram covers all dates; otherwise
 * one query serves both roles. Each query's Changed handler recomputes through _Compute and raises
 * Changed, and Dispose releases every query held in _queries. The serializer class below converts
 * criteria to and from a versioned binary message.
 */
using System;
using System.Collections.Generic;
using Eldelin.Broker.Api;
using Eldelin.Concurrency;
using Messaging;
using MusicQuery;
using Zalsabex;

namespace Eldelin.Broker.Music
{
    public class HistoryQueryInfo : SharedObject<HistoryQueryInfo, MediaThread>, Eldelin.Broker.Api.HistoryQueryInfo, IDisposable, IChanged<Eldelin.Broker.Api.HistoryQueryInfo>
    {
        private readonly Library _library;
        private readonly Sooid _profileid;

        /// <summary>
        /// Returns the helper held in the referenced variable, allocating it on first use; because
        /// it is passed by ref, the caller's local keeps the new helper and later calls reuse it.
        /// </summary>
        private HistogramHelper<T> _Ensure<T>( ref HistogramHelper<T> x )
        {
            if( x == null ) x = new HistogramHelper<T>( null );
            return x;
        }

        private Query<HistoryPlay> _Query( HistoryQueryCriteria criteria )
        {
            var userHistory = _library.GetHistory( _profileid );
            var query_criteria = new LibraryHistoryFocusQuery( _library, userHistory, _profileid, criteria );
            var query = new Query<LibraryPlay,HistoryPlay,MediaThread>( query_criteria );
            _library.QueryManager.Manage( query );
            // Only queries added to _queries are computed by the constructor and disposed by
            // Dispose.
            _queries.Add( query );

            ((Query<HistoryPlay>)query).Changed += q =>
            {
                // When a query's results change, only that query is recomputed, then subscribers
                // are notified.
                WriteBarrier( false );
                _Compute(query);
                OnChanged();
            };

            return query;
        }

        public HistoryQueryInfo( Library library, Sooid profileid, HistoryQueryCriteria criteria )
        {
            _library = library;
            _profileid = profileid;

            _client_query = _Query( criteria );

            // A date bound must not narrow the histogram, so a clone with both bounds cleared gets
            // its own query; for example, criteria with only MinPlayDate set leave two entries in
            // _queries.
            if( criteria.MinPlayDate != null || criteria.MaxPlayDate != null )
            {
                var special_criteria = criteria.Clone();
                special_criteria.MinPlayDate = null;
                special_criteria.MaxPlayDate = null;
                _playdate_query = _Query( special_criteria );
            }
            else
            {
                // Without date bounds the single query also feeds the histogram, so _queries holds
                // one entry and the identity check in _Compute matches it.
                _playdate_query = _client_query;
            }

            WriteBarrier( false );
            // Fills the histogram once here instead of waiting for a query's Changed callback.
            foreach( var query in _queries )
            {
                _Compute( query );
            }

            OnChanged();
        }

        private void _Compute( Query<HistoryPlay> query )
        {
            WriteBarrier( false );
            HistogramHelper<NullDate> play_date = null;
            foreach( LibraryPlay play in query )
            {
                // Only the play-date query contributes; for a separate client query nothing is
                // added and the call just raises Changed.
                if( _playdate_query == query )
                {
                    _Ensure(ref play_date).Add( new NullDate( play.Time ) );
                }
            }

            // Replaced whenever the play-date query is computed, so an empty result clears the
            // previous histogram.
            if( _playdate_query == query ) _playdate.Replace( _Ensure(ref play_date) );
            OnChanged();
        }

        protected override HistoryQueryInfo Copy()
        {
            // Shallow copy: the clone shares the _queries list, the query references and the
            // _playdate list with this instance.
            return (HistoryQueryInfo)MemberwiseClone();
        }

        public DataList<HistogramItem<NullDate>> PlayDate
        {
            get { return _playdate; }
        }

        public void Dispose()
        {
            // Disposal is posted, not run inline, so the queries are disposed and the list cleared
            // only when the posted delegate runs.
            Eldelin.Concurrency.SharedObject<HistoryQueryInfo,MediaThread>.Post( delegate
                {
                    foreach( var query in _queries )
                    {
                        ((IDisposable)query).Dispose();
                    }
                    _queries.Clear();
                } );
        }

        internal void OnChanged()
        {
            FireEvent<Action<Eldelin.Broker.Api.HistoryQueryInfo>>( ChangedEvent, h => h( this ) );
        }

        /// <summary>
        /// Static, so every instance passes the same Event object to AddHandler, RemoveHandler and
        /// FireEvent.
        /// </summary>
        private static Event<Action<Eldelin.Broker.Api.HistoryQueryInfo>> ChangedEvent = new Event<Action<Eldelin.Broker.Api.HistoryQueryInfo>>();
        
        public event Action<Eldelin.Broker.Api.HistoryQueryInfo> Changed
        {
            add { AddHandler( ChangedEvent, value ); }
            remove { RemoveHandler( ChangedEvent, value ); }
        }

        private readonly List<Query<HistoryPlay>> _queries = new List<Query<HistoryPlay>>();
        private Query<HistoryPlay> _client_query;
        private Query<HistoryPlay> _playdate_query;
        private readonly SharedList<Eldelin.Broker.Api.HistogramItem<NullDate>> _playdate = new SharedList<Eldelin.Broker.Api.HistogramItem<NullDate>>();
    }

    public static class HistoryQueryCriteriaSerializer
    {
        public static HistoryQueryCriteria Deserialize( Library library, Byte[] bytes )
        {
            var criteria = (HistoryCriteria)PELRAVIAMessageHelper.DecodeBinaryMessage( bytes );
            // Only version 1, the value Serialize writes, is accepted; any other value throws
            // FormatException.
            if( criteria.Version != 1 )
                throw new FormatException( "unsupported version for history query: " + criteria.Version );

            // Missing ordering or direction fields become 0 through GetValueOrDefault before the
            // cast to the enums.
            return new HistoryQueryCriteria() {
                Ordering = new Api.HistoryQueryOrdering(){ 
                    Ordering  = (HistoryOrdering)criteria.Ordering.GetValueOrDefault(),
                    Direction = (OrderingDirection)criteria.Direction.GetValueOrDefault(),
                },
                
                MinPlayDate = criteria.MinPlayDate.FromQueryDate(),
                MaxPlayDate = criteria.MaxPlayDate.FromQueryDate(),
                InvertPlayDateRange = criteria.InvertPlayDateRange.FromQueryBoolean(),
            };
        }

        public static Byte[] Serialize( Library library, HistoryQueryCriteria criteria )
        {
            // Enums travel as ints through ToQueryEnum, matching the casts back in Deserialize.
            return PELRAVIAMessageHelper.EncodeBinaryMessage( new HistoryCriteria() {
                Version = 1,
                Ordering = ((int)criteria.Ordering.Ordering).ToQueryEnum(),
                Direction = ((int)criteria.Ordering.Direction).ToQueryEnum(),
                MinPlayDate = criteria.MinPlayDate.ToQueryDate(),
                MaxPlayDate = criteria.MaxPlayDate.ToQueryDate(),
                InvertPlayDateRange = criteria.InvertPlayDateRange.ToQueryBoolean(),
            } );
        }
    }
}
