/*
 * Exposes the current broker's radio channel list as a data source and raises its own Changed
 * event whenever that list changes or the root swaps brokers. The channel-list subscription is
 * moved from the old broker to the new one on each swap. The indexers and Count fall back to null
 * and 0 while no broker is attached. ById is refilled from the broker only when the channel list
 * reports a change, so it stays empty until the first such notification.
 */
using System.Collections.Generic;
using Eldelin.Broker.Api;
using Zalsabex.Broker.Api;
using Zalsabex;
using Zalsabex.Client;

namespace Eldelin.Client.Models
{
    // broomodel
    public class Channels : IDataSource
    {
        readonly RootBase _root;

        public Channels(RootBase root)
        {
            _root = root;

            // Hooking BrokerChanged first lets later broker swaps carry the channel subscription
            // across; the current broker, if any, is hooked directly below.
            _root.BrokerChanged += ev_broker_changed;
            if (_root.Broker != null)
                _root.Broker.Radio.Channels.Changed += ev_changed;
        }

        void ev_broker_changed(Zalsabex.Broker.Api.Broker oldbroker, Zalsabex.Broker.Api.Broker newbroker)
        {
            // Detaching from the old broker keeps ev_changed from firing for a list that no longer
            // backs this model; ById is not refilled on a swap.
            if (oldbroker != null)
                oldbroker.Radio.Channels.Changed -= ev_changed;
            if (newbroker != null)
                newbroker.Radio.Channels.Changed += ev_changed;

            if (Changed != null)
                Changed(this);
        }

        void ev_changed(IDataSource ds)
        {
            // Init clears and refills the map from the current broker, so when two channels share
            // a ChannelId the later one in list order wins.
            _channelsbyid.Init(_root);

            if (Changed != null)
                Changed(this);
        }

        object IDataSource.this[int index]
        {
            get { return !_root.HasBroker ? null : _root.Broker.Radio.Channels[index]; }
        }

        public Channel this[int index]
        {
            get { return !_root.HasBroker ? null : _root.Broker.Radio.Channels[index]; }
        }

        public int Count
        {
            get { return !_root.HasBroker ? 0 : _root.Broker.Radio.Channels.Count; }
        }

        readonly ChannelsById _channelsbyid = new ChannelsById();
        public ChannelsById ById
        {
            get { return _channelsbyid; }
        }

        // Because channels are kind of handy to have around!
        public class ChannelsById
        {
            readonly Dictionary<Sooid,Channel> _channelsbyid = new Dictionary<Sooid,Channel>();

            public void Init(RootBase root)
            {
                _channelsbyid.Clear();

                foreach (var channel in root.Broker.Radio.Channels)
                    _channelsbyid[channel.ChannelId] = channel;
            }

            public Channel subscript_get(Sooid channelid)
            {
                Channel channel;
                // TryGetValue leaves channel null for an unknown id, so lookups return null
                // instead of throwing.
                _channelsbyid.TryGetValue(channelid, out channel);
                return channel;
            }
        }

        public event DataSourceChangedDelegate Changed;
    }
}
