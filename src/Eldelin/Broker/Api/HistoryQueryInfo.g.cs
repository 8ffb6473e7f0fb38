using System;
using System.IO;
using System.Linq;

using Base;

using Eldelin.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker.Api;
using Messaging;
using Zalsabex.Broker.Remoting;
using Eldelin.Concurrency;
using Zalsabex;

namespace Eldelin.Broker.Api
{
    using Zalsabex.Broker.Remoting;

    public class Eldelin_Broker_Api_HistoryQueryInfo_Proxy : SharedObject<Eldelin_Broker_Api_HistoryQueryInfo_Proxy,RemotingThread>, IReferenceTypeProxy, HistoryQueryInfo, IDisposable, System.IChanged<HistoryQueryInfo>
    {
        readonly IRemotingContext _cx;
        readonly long _oid;
        DataList<HistogramItem<NullDate>> _backing__Eldelin_Broker_Api_HistoryQueryInfo_playdate;

        internal Eldelin_Broker_Api_HistoryQueryInfo_Proxy( IRemotingContext cx, long oid )
        {
            _cx = cx;
            _oid = oid;
        }

        protected override Eldelin_Broker_Api_HistoryQueryInfo_Proxy Copy()
        {
            var res = (Eldelin_Broker_Api_HistoryQueryInfo_Proxy)MemberwiseClone();
            return res;
        }

        // Implementation of Eldelin.Broker.Remoting.IReferenceTypeProxy

        IRemotingContext IReferenceTypeProxy.Context { get { return _cx; } }
        long IReferenceTypeProxy.ObjectId { get { return _oid; } }

        // Local members

        internal void Reset()
        {
            _backing__Eldelin_Broker_Api_HistoryQueryInfo_playdate = null;
        }

        internal void Populate( PropertyMapping[] props, bool initial, byte[] r, ref int pos )
        {
            if (!initial)
            {
                WriteBarrier( false );
                Reset();
            }
            while (true)
            {
                var pid = RemotingUtils.ReadFlexInt( r, ref pos );
                if (pid == 0) break;
                var pm = props[pid];
                switch (pm.LocalId)
                {
                    case 1: _backing__Eldelin_Broker_Api_HistoryQueryInfo_playdate = (DataList<HistogramItem<NullDate>>) _cx.GetObject( r, ref pos ); break;
                    default: pm.Skip( r, ref pos ); continue;
                }
            }
            if (!initial) FireEvent( System_IChanged__Eldelin_Broker_Api_HistoryQueryInfo___ChangedEvent, h => h( this ) );
        }

        void IReferenceTypeProxy.NotifyEvent( int eid, byte[] r, ref int pos )
        {
            switch (eid)
            {
                default: throw new MissingEventException( "unknown event id: "+eid );
            }
        }

        // Implementation of System.IChanged<HistoryQueryInfo>

        static Event<Action<HistoryQueryInfo>> System_IChanged__Eldelin_Broker_Api_HistoryQueryInfo___ChangedEvent = new Event<Action<HistoryQueryInfo>>();

        event Action<HistoryQueryInfo> System.IChanged<HistoryQueryInfo>.Changed
        {
            add { AddHandler( System_IChanged__Eldelin_Broker_Api_HistoryQueryInfo___ChangedEvent, value ); }
            remove { RemoveHandler( System_IChanged__Eldelin_Broker_Api_HistoryQueryInfo___ChangedEvent, value ); }
        }

        // Implementation of System.IDisposable

        void IDisposable.Dispose()
        {
            Post( clientcx => {
                using (var stm = new MemoryStream())
                {
                    _cx.CallMethod( _oid, 983, stm.ToArray() );
                }
            });
        }

        // Implementation of Eldelin.Broker.Api.HistoryQueryInfo

        DataList<HistogramItem<NullDate>> HistoryQueryInfo.PlayDate { get { return Read( self => self._backing__Eldelin_Broker_Api_HistoryQueryInfo_playdate ); } }
    }
}
