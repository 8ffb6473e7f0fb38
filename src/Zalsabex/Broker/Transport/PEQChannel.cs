/*
 * Represents one output channel's on/off state inside a single PEQ filter and keeps that state
 * mirrored in the filter's "channels" JSON list. The filter implementation creates these objects
 * and sets their hidden state from the item's channel rules. SetEnabled posts its change, edits
 * the list, asks the filter to update its item and then raises Changed. PEQUnknownFilter stands in
 * for filter types the loader does not recognise and passes audio through untouched.
 */
using Zalsabex.Concurrency;
using Zalsabex.Audio;
using Zalsabex.Broker.Api;
using Base;
using Zalsabex.JSONExtensions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zalsabex.Broker.Transport
{
    public class PEQChannel : SharedObject<PEQChannel, TransportThread>, Api.PEQChannel
    {
        private readonly PEQFilterImpBase _filter;
        private readonly DspChannel _channel;
        /// <summary>
        /// Whether this channel's index appears in the owning filter's "channels" list; it is set
        /// at construction and kept in step by SetEnabled.
        /// </summary>
        private bool _isenabled;
        private bool _ishidden;

        static Event<Action<Api.PEQChannel>> ChangedEvent = new Event<Action<Api.PEQChannel>>();
        public event Action<Api.PEQChannel> Changed { add { AddHandler(ChangedEvent, value); } remove { RemoveHandler(ChangedEvent, value); } }

        public PEQChannel(PEQFilterImpBase filter, DspChannel channel, bool isenabled)
        {
            _filter = filter;
            _channel = channel;
            _isenabled = isenabled;
        }

        public DspChannel Channel { get { return _channel; } }
        /// <summary>
        /// Unguarded read for code already running on the owning context, such as GetChannelsUsed;
        /// the API view below goes through Read instead.
        /// </summary>
        internal bool IsEnabled { get { return _isenabled; } }
        bool Api.PEQChannel.IsEnabled { get { return Read<bool>(self => self._isenabled); } }

        public void SetEnabled(bool enabled, ResultCallback cb_result)
        {
            Post(clientcx =>
            {
                if (enabled != _isenabled)
                {
                    WriteBarrier();
                    _isenabled = enabled;

                    // Rebuilds the list as ints. Adding only when absent and removing every match
                    // keeps each channel index at most once, so turning on channel 2 over {0,1}
                    // gives {0,1,2}.
                    var jchs = _filter.Data.GetList("channels").Select(x => Convert.ToInt32(x)).ToList();
                    if (enabled)
                    {
                        if (!jchs.Contains(_channel.Channel)) jchs.Add(_channel.Channel);
                    }
                    else
                    {
                        jchs.RemoveAll(x => x == _channel.Channel);
                    }
                    _filter.Data["channels"] = new JList(jchs.Select(x => (object)x));

                    // With no argument, the filter's own "enabled" flag decides whether the item
                    // applies the change.
                    _filter.Update();

                    OnChanged();
                }
                // Success is reported even when the value was unchanged and nothing was written.
                clientcx.Post(() => cb_result(Status.Success));
            });
        }

        bool Api.PEQChannel.IsHidden { get { return Read<bool>(self => self._ishidden); } }
        internal bool IsHidden { get { return _ishidden; } }
        internal void SetIsHidden(bool hidden)
        {
            if (hidden != _ishidden)
            {
                WriteBarrier();
                _ishidden = hidden;
                OnChanged();
            }
        }

        private void OnChanged()
        {
            FireEvent(ChangedEvent, h => h(this));
        }
    }


    public class PEQUnknownFilter : PEQFilterImpBase<PEQUnknownFilter>
    {
        public PEQUnknownFilter(PEQItem item, JDictionary data) : base(item, data) { }
        /// <summary>
        /// Reporting zero channels means Build never inserts a channel mapping in front of this
        /// pass-through.
        /// </summary>
        public override int ChannelsUsed { get { return 0; } }

        public override bool HasMQACompatibleDSP => false;

        public override bool HasMQAIncompatibleDSP => true;

        public override AudioStream BuildImp(AudioEnv env, AudioStream stream, List<SignalPathElement> signal_path)
        {
            return stream;
        }
    }
}
