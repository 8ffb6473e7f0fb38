/*
 * Wraps one persisted filter entry of a PEQ item and picks its implementation from the entry's
 * "type" string, falling back to PEQUnknownFilter. PEQFilter holds the enabled flag and exposes
 * the implementation through typed properties, each null unless the implementation is of that
 * kind. PEQFilterImpBase supplies what the concrete filters share: default and parsed channel
 * lists, channel hiding rules, the used-channel count, and widening a stream before the concrete
 * BuildImp runs. It also routes updates back to the owning item before raising its own Changed
 * event.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Zalsabex.Concurrency;
using Zalsabex.Audio;
using Zalsabex.Broker.Api;
using Base;
using Zalsabex.JSONExtensions;

namespace Zalsabex.Broker.Transport
{
    public class PEQFilter : SharedObject<PEQFilter, TransportThread>, Api.PEQFilter
    {
        private readonly PEQItem _item;
        private bool _isenabled;
        internal readonly JDictionary _data;
        private PEQFilterImpBase _imp;
        internal PEQFilterImpBase Imp { get { return _imp; } }

        static Event<Action<Api.PEQFilter>> ChangedEvent = new Event<Action<Api.PEQFilter>>();
        public event Action<Api.PEQFilter> Changed { add { AddHandler(ChangedEvent, value); } remove { RemoveHandler(ChangedEvent, value); } }

        public PEQFilter(PEQItem item, JDictionary jfilter)
        {
            _item = item;
            _data = jfilter;
            // A missing "enabled" key loads as disabled.
            _isenabled = jfilter.GetOptBool("enabled") ?? false;
            // Unrecognised types become PEQUnknownFilter, which PEQItem drops on load and rejects
            // in AddFilter.
            switch (jfilter.GetString("type"))
            {
                case "parametric_equalizer": _imp = new PEQParametricEqualizer(_item, jfilter); break;
                case "delay": _imp = new PEQDelay(_item, jfilter); break;
                case "sos": _imp = new PEQSOS(_item, jfilter); break;
                case "remix": _imp = new PEQRemix(_item, jfilter); break;
                case "gain": _imp = new PEQGain(_item, jfilter); break;
                case "invert_phase": _imp = new PEQInvertPhase(_item, jfilter); break;
                case "mute": _imp = new PEQMute(_item, jfilter); break;
                default: _imp = new PEQUnknownFilter(_item, jfilter); break;
            }
        }

        internal bool IsEnabled { get { return _isenabled; } }
        bool Api.PEQFilter.IsEnabled { get { return Read<bool>(self => self._isenabled); } }

        public void SetEnabled(bool enabled, ResultCallback cb_result)
        {
            Post(clientcx =>
            {
                if (enabled != _isenabled)
                {
                    WriteBarrier();
                    _isenabled = enabled;
                    // Written into the dictionary the item serialises. Update(true) asks the item
                    // to apply the change even when the filter is being switched off.
                    _data["enabled"] = enabled;
                    _item.Update(true);
                    OnChanged();
                }
                clientcx.Post(() => cb_result(Status.Success));
            });
        }

        /// <summary>
        /// Each typed accessor casts with as, so for example Delay is null on a gain filter.
        /// </summary>
        public Api.PEQDelay Delay { get { return Read<Api.PEQDelay>(self => (self._imp as Api.PEQDelay)); } }
        public Api.PEQSOS SOS { get { return Read<Api.PEQSOS>(self => (self._imp as Api.PEQSOS)); } }
        public Api.PEQRemix Remix { get { return Read<Api.PEQRemix>(self => (self._imp as Api.PEQRemix)); } }
        public Api.PEQGain Gain { get { return Read<Api.PEQGain>(self => (self._imp as Api.PEQGain)); } }
        public Api.PEQInvertPhase InvertPhase { get { return Read<Api.PEQInvertPhase>(self => (self._imp as Api.PEQInvertPhase)); } }
        public Api.PEQMute Mute { get { return Read<Api.PEQMute>(self => (self._imp as Api.PEQMute)); } }
        public Api.PEQParametricEqualizer ParametricEqualizer { get { return Read<Api.PEQParametricEqualizer>(self => (self._imp as Api.PEQParametricEqualizer)); } }

        private void OnChanged()
        {
            FireEvent(ChangedEvent, h => h.Invoke(this));
        }
    }

    public abstract class PEQFilterImpBase<T> : SharedObject<T, TransportThread>, PEQFilterImpBase where T : PEQFilterImpBase<T>
    {
        protected readonly PEQItem _item;
        protected internal readonly JDictionary _data;
        public abstract bool HasMQACompatibleDSP { get; }

        public abstract bool HasMQAIncompatibleDSP { get; }

        public abstract int ChannelsUsed { get; }

        public abstract AudioStream BuildImp(AudioEnv env, AudioStream stream, List<SignalPathElement> signal_path);
        public PEQFilterImpBase(PEQItem item, JDictionary data)
        {
            _item = item;
            _data = data;
        }
        public JDictionary Data { get { return _data; } }
        /// <summary>
        /// Hides channels at or above max(8, MaxChannelCount) unless the item shows all channels.
        /// With MaxChannelCount 6 the cut is 8, so channels 0 to 7 stay visible; with 12, channels
        /// 0 to 11 do.
        /// </summary>
        protected void UpdatePEQChannels(DataList<Api.PEQChannel> channels)
        {
            foreach (PEQChannel channel in channels)
            {
                if (_item.ShowAllChannels)
                    channel.SetIsHidden(false);
                else
                    channel.SetIsHidden(channel.Channel.Channel >= Math.Max(8, _item.MaxChannelCount));
            }
        }
        /// <summary>
        /// Returns one PEQChannel per channel in DspConfig.DspChannels_GlobalAll, each enabled when
        /// its index is in the "channels" list. The same objects are also returned as an array for
        /// callers that read them without the list wrapper.
        /// </summary>
        protected DataList<Api.PEQChannel> GetPEQChannels(out PEQChannel[] channels_threadsafe)
        {
            // With no stored list, every channel of the device's output layout is selected and
            // written back into _data. An output layout other than 2.0, 5.1 or 7.1 throws here.
            if(!_data.ContainsKey("channels"))
            {
                switch(_item.DspConfig.Device.CommonConfig.OutputChannels)
                {
                    case "2.0": _data["channels"] = new JList() { 0, 1 }; break;
                    case "5.1": _data["channels"] = new JList() { 0, 1, 2, 3, 4, 5 }; break;
                    case "7.1": _data["channels"] = new JList() { 0, 1, 2, 3, 4, 5, 6, 7 }; break;
                    default: throw new InvalidOperationException();
                }
            }
            
            var channels = new List<Api.PEQChannel>();

            var jcheckchannels = _data.GetList("channels");

            var chset = DspConfig.DspChannels_GlobalAll;
            foreach (var channel in chset)
            {
                channels.Add(new PEQChannel(this, channel, jcheckchannels.Any(x => channel.Channel == Convert.ToInt32(x))));
            }

            channels_threadsafe = channels.Select(x => (PEQChannel)x).ToArray();
            return channels.ToDataList();
        }
        /// <summary>
        /// Gives the highest enabled channel index plus one, so enabled channels 0, 1 and 5 yield
        /// 6; with none enabled the result is 0.
        /// </summary>
        protected int GetChannelsUsed(PEQChannel[] chs)
        {
            int used = 0;
            foreach (var ch in chs)
            {
                if (ch.IsEnabled && ch.Channel.Channel + 1 > used)
                    used = ch.Channel.Channel + 1;
            }
            return used;
        }
        public virtual void Update(bool? apply = null)
        {
            // An explicit apply wins; otherwise the filter's stored "enabled" flag decides, and a
            // missing flag counts as false.
            _item.Update(apply ?? _data.GetOptBool("enabled") ?? false);
            OnChanged();
        }
        public AudioStream Build(AudioEnv env, AudioStream stream, List<SignalPathElement> signal_path)
        {
            var chused = ChannelsUsed;
            // When the stream carries fewer channels than the filter touches, it is widened. A
            // stereo stream with ChannelsUsed 6 gets mapping {0,1,null,null,null,null}, which
            // keeps the existing channels in place and leaves the added ones unmapped.
            if (stream.Format.Channels < chused)
            {
                var mapping = new int?[chused];
                for (int i = 0; i < stream.Format.Channels; ++i)
                    mapping[i] = i;
                stream = new ChannelMappingStream(env, stream, mapping, stream.Format.ChannelLayout);
            }
            return BuildImp(env, stream, signal_path);
        }
        public virtual void Compute()
        {

        }

        /// <summary>
        /// A plain instance event, unlike the static shared events on PEQFilter and PEQChannel;
        /// OnChanged raises it synchronously from Update.
        /// </summary>
        public event Action<PEQFilterImpBase> Changed;
        protected virtual void OnChanged()
        {
            if (Changed != null) Changed(this);
        }
    }
}
