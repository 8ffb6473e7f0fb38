/*
 * Manages per-speaker gain, distance and phase inversion for the device's output channel layout,
 * plus a global invert-phase flag, all kept in the kdc dictionary. Compute rebuilds the
 * SpeakerSetupRule list from the layout's JSON, or from neutral defaults, and derives each
 * speaker's delay from its distance. The rule setters write changes back through UpdateRules.
 * BuildImp inserts per-channel gain into the audio chain, and BuildEpilogue inserts distance
 * delays and phase inversion. Both walk the layout's channels in order, matching a rule's channel
 * number to that position, and both read an array snapshot of the rules.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.Concurrency;
using Zalsabex.JSONExtensions;
using PribeNia;
using Zalsabex.Audio;

namespace Zalsabex.Broker.Transport
{
    public class SpeakerSetupItem : DspConfigItemImpBase<SpeakerSetupItem>, Zalsabex.Broker.Api.SpeakerSetupItem
    {
        // Constructor
        public SpeakerSetupItem(DspConfig config, JDictionary data) : base( config, data, false )
        {
        }

        //
        // Compute - called whenever the underlying data model may have changed
        //
        public override void Compute()
        {
            WriteBarrier();

            // The key includes the layout name, such as "speaker_rules_5.1", so the 2.0, 5.1 and
            // 7.1 layouts each keep their own rule list.
            var speaker_rules = kdc.GetOptList("speaker_rules_" + _config.Device.CommonConfig.OutputChannels);

            if( speaker_rules == null )
            {
                // With no stored rules, one neutral rule is made per DSP channel. These defaults
                // are not written to kdc until UpdateRules runs.
                speaker_rules = new JList();
                foreach( var chan in _config.SampleRateConversion.DspChannels )
                    speaker_rules.Add( new JDictionary( new object[] {
                        "channel", chan.Channel,
                        "gain_db", (double) 0,
                        "distance_cm", (double) 0,
                        "invert_phase", false } ) );
            }

            _speaker_rules.Clear();
            foreach( var speaker_rule in speaker_rules )
            {
                int chidx               = speaker_rule.GetInt( "channel" );
                DspChannel channel      = _config.SampleRateConversion.DspChannels.FirstOrDefault(x=>x.Channel == chidx);

                // A stored rule whose channel number matches no DSP channel is dropped without
                // error.
                if( channel != null )
                {
                    _speaker_rules.Add( new SpeakerSetupRule( this, channel )
                    {
                        GainDb              = speaker_rule.GetDouble( "gain_db" ),
                        DistanceCm          = speaker_rule.GetDouble( "distance_cm" ),
                        InvertPhase         = speaker_rule.GetOptBool( "invert_phase" ).GetValueOrDefault(false),
                    });
                }
            }

            // This array snapshot is what the stream properties and the two Build methods read,
            // without going through Read. It is rebuilt on each Compute.
            _rules_threadsafe = _speaker_rules.Select(x => (SpeakerSetupRule) x).ToArray();

            // Delay is relative to the farthest speaker, which gets 0 ms. Sound covers 34.32 cm
            // per ms, so speakers at 100 cm and 443.2 cm get 10 ms and 0 ms. With no rules the
            // reference is 0.
            var min_delay = _speaker_rules.Select(x => -(x.DistanceCm / 34.32)).DefaultIfEmpty(0).Min();
            // SetComputedDelayMs raises each rule's own Changed event, before the item's Changed
            // fires at the end of Compute.
            foreach( SpeakerSetupRule rule in _speaker_rules )
                rule.SetComputedDelayMs( -(rule.DistanceCm / 34.32) - min_delay );

            // The global flag is read from kdc and defaults to false when absent.
            _invert_phase = kdc.GetOptBool("invert_phase").GetValueOrDefault(false);

            OnChanged();
        }

        /// <summary>
        /// A float stream is needed only when some speaker has a non-zero gain; distance and phase
        /// inversion alone do not require it.
        /// </summary>
        public override bool RequiresFloatStream  { get { return (Array.Exists(_rules_threadsafe, x => x.GainDb != 0)); } }
        /// <summary>
        /// True when some gain or some phase inversion (global or per speaker) is set and every
        /// distance is zero. For example, all gains 0 with global invert on and all distances 0
        /// gives true, but any non-zero distance gives false.
        /// </summary>
        public override bool HasMQACompatibleDSP  { get { return (((Array.Exists(_rules_threadsafe, x => x.GainDb != 0))
                                                                        || (_invert_phase || Array.Exists(_rules_threadsafe, x => x.InvertPhase)))
                                                                            && !Array.Exists(_rules_threadsafe, x => x.DistanceCm != 0)); } }
        public override bool HasMQAIncompatibleDSP { get { return(false); } }

        // BuildEpilogue
        internal AudioStream BuildEpilogue(AudioEnv env, AudioStream stream, List<SignalPathElement> signal_path )
        {
            // Builds the delay and phase stage. has_delay and invert_phase decide whether each
            // wrapper stream is added at all.
            bool has_delay = false;
            bool invert_phase = false;

            StreamChannelLayout channels;
            // Only the 2.0, 5.1 and 7.1 layouts are handled; any other layout name throws.
            switch( _config.Device.CommonConfig.OutputChannels )
            {
                case "2.0": channels = StreamChannelLayout.CH_2_0; break;
                case "5.1": channels = StreamChannelLayout.CH_5_1; break;
                case "7.1": channels = StreamChannelLayout.CH_7_1; break;
                default: throw new InvalidOperationException();
            }

            // Both arrays are indexed by stream channel index. Channels missing from the stream,
            // or without a matching rule, keep a delay of 0 frames and no inversion.
            int[] delay_frames = new int[stream.Format.Channels];
            bool[] invert_phase_by_index = new bool[stream.Format.Channels];

            // cur_rzt_chan counts positions in layout order, including channels the stream lacks.
            // A rule's channel number therefore refers to a layout position, not a stream index.
            int cur_rzt_chan              = 0;
            // Same reference as in Compute: the farthest speaker gets zero delay. With no rules
            // the reference is 0.
            double min_speaker_delay_ms   = _rules_threadsafe.Select(rule => -(rule.DistanceCm / 34.32)).DefaultIfEmpty(0).Min();
            foreach( StreamChannelLayout channel in channels.GetChannelsInOrder() )
            {
                int? stream_idx = stream.Format.ChannelToIndex( channel );
                if( stream_idx != null )
                {
                    foreach( var spkr_rule in _rules_threadsafe )
                    {
                        if( spkr_rule.Channel.Channel == cur_rzt_chan )
                        {
                            if( spkr_rule.InvertPhase )
                            {
                                invert_phase = true;
                                invert_phase_by_index[stream_idx.Value] = true;
                            }

                            // Delay is applied only if some distance is non-zero. With one speaker
                            // at 0 cm and another at 343.2 cm, the reference is -10 ms, so the 0
                            // cm speaker gets 10 ms and the other gets 0 ms.
                            if( spkr_rule.DistanceCm != 0 )
                            {
                                has_delay = true;
                            }
                            // Every speaker with a rule gets a delay entry relative to the farthest;
                            // the conversion to frames depends on the stream's own rate.
                            delay_frames[stream_idx.Value] = (int) stream.Format.MsToSamples( -(spkr_rule.DistanceCm / 34.32) - min_speaker_delay_ms );
                        }
                    }
                }
                ++cur_rzt_chan;
            }

            // Add global invert phase (toggles the speaker rules)
            if( _invert_phase )
            {
                // The global flag flips every entry. A speaker inverted by its own rule ends up
                // not inverted, and channels without a rule become inverted.
                for( int i=0; i<invert_phase_by_index.Length; ++i )
                    invert_phase_by_index[i] = !invert_phase_by_index[i];

                invert_phase = true;
            }

            // Must do first because this operation may expand stream from MQA to PCM
            if( has_delay )
                stream = new ChannelDelayStream( env, stream, delay_frames );

            // Should do last - easier to reason about
            if( invert_phase )
                stream = new InvertPhaseStream( env, stream, invert_phase_by_index );

            // Add info to signal path diagnostic (no-longer-MQA-compatible)
            if( has_delay || invert_phase )
                signal_path.Add( new SpeakerSetupSignalPathElement( has_delay, false, invert_phase ) );

            return(stream);
        }
        /// <summary>
        /// Builds the gain stage, using the same layout-position matching as BuildEpilogue.
        /// </summary>
        protected override AudioStream BuildImp( AudioEnv env, AudioStream stream, List<SignalPathElement> signal_path )
        {
            bool has_gain = false;

            StreamChannelLayout channels;
            switch( _config.Device.CommonConfig.OutputChannels )
            {
                case "2.0": channels = StreamChannelLayout.CH_2_0; break;
                case "5.1": channels = StreamChannelLayout.CH_5_1; break;
                case "7.1": channels = StreamChannelLayout.CH_7_1; break;
                default: throw new InvalidOperationException();
            }

            // Channels with no rule, or with a 0 dB rule, keep 0 dB in this array.
            double[] stream_gains = new double[stream.Format.Channels];

            int cur_rzt_chan = 0;
            foreach( StreamChannelLayout channel in channels.GetChannelsInOrder() )
            {
                int? stream_idx = stream.Format.ChannelToIndex( channel );
                if( stream_idx != null )
                {
                    foreach( var spkr_rule in _rules_threadsafe )
                    {
                        if( spkr_rule.Channel.Channel == cur_rzt_chan )
                        {
                            if( spkr_rule.GainDb != 0 )
                            {
                                has_gain = true;
                                stream_gains[stream_idx.Value] = spkr_rule.GainDb;
                            }
                        }
                    }
                }
                ++cur_rzt_chan;
            }

            // Must do first because this operation may expand stream from MQA to PCM
            if( has_gain )
            {
                // The stream is converted to float before gain is applied. This matches
                // RequiresFloatStream being true whenever some gain is non-zero.
                stream = _config.EnsureFloatStream( env, stream, signal_path );
                // Each channel's dB value is turned into a linear factor, so the gain stream
                // receives one multiplier per stream channel.
                stream = new ChannelGainStream( env, stream, stream_gains.Select(x=>AudioStreamUtil.DbGainToLinearGain(x)).ToArray() );
            }

            // Add info to signal path diagnostic (no-longer-MQA-compatible)
            if( has_gain )
                signal_path.Add( new SpeakerSetupSignalPathElement( false, has_gain, false ) );

            return(stream);
        }

        // UpdateRules
        internal void UpdateRules()
        {
            // Reuses the stored list object for the current layout when there is one. Clearing it
            // makes its contents and order match _speaker_rules exactly.
            var speaker_rules = kdc.GetOptList("speaker_rules_" + _config.Device.CommonConfig.OutputChannels) ?? new JList();
            speaker_rules.Clear();

            foreach( Zalsabex.Broker.Api.SpeakerSetupRule speaker_rule in _speaker_rules )
            {
                speaker_rules.Add( new JDictionary( new object[] {
                    "channel", speaker_rule.Channel.Channel,
                    "gain_db", speaker_rule.GainDb,
                    "distance_cm", speaker_rule.DistanceCm,
                    "invert_phase", speaker_rule.InvertPhase } ) );
            }

            // Rules are stored under the current layout's key only; the lists of the other layouts
            // are untouched.
            kdc[ "speaker_rules_" + _config.Device.CommonConfig.OutputChannels ] = speaker_rules;
            Update();
        }

        // Speakers
        public DataList<Zalsabex.Broker.Api.SpeakerSetupRule> Speakers { get { return this.Read( self => self._speaker_rules ); } }

        // ReorderSpeakers
        public void ReorderSpeakers( IList<Zalsabex.Broker.Api.SpeakerSetupRule> speakers, ResultCallback cb_result )
        {
            Post( clientcx =>
            {
                WriteBarrier();
                // The shared list takes the given rules in the given order, then Update runs.
                // Success is reported unconditionally.
                _speaker_rules.Replace( speakers );
                Update();

                clientcx.Post( () => cb_result(Status.Success) );
            });
        }

        // SupportsInvertPhase
        public bool SupportsInvertPhase { get { return true; } }

        // InvertPhase
        public bool InvertPhase { get { return this.Read( self => self._invert_phase ); } }

        // SetInvertPhase
        public void SetInvertPhase( bool invert, ResultCallback cb_result )
        {
            Post( clientcx =>
            {
                // Unlike the per-speaker setters, the global flag is stored directly in kdc rather
                // than through UpdateRules. Success is reported even when the value is unchanged.
                if( _invert_phase != invert )
                {
                    WriteBarrier();
                    _invert_phase = invert;
                    kdc["invert_phase"] = invert;
                    Update();
                }

                clientcx.Post( () => cb_result(Status.Success) );
            });
        }

        //
        // Changed
        //
        protected override void OnChanged()
        {
            // The item's own Changed handlers run before the base class's change handling.
            FireEvent( ChangedEvent, h => h(this) );
            base.OnChanged();
        }
        event Action<Zalsabex.Broker.Api.SpeakerSetupItem> Zalsabex.Broker.Api.SpeakerSetupItem.Changed { add { AddHandler( ChangedEvent, value ); } remove { RemoveHandler( ChangedEvent, value ); } }

        //
        // State
        //
        private readonly SharedList<Zalsabex.Broker.Api.SpeakerSetupRule, TransportThread> _speaker_rules = new();
        /// <summary>
        /// Null until Compute first runs.
        /// </summary>
        private SpeakerSetupRule[] _rules_threadsafe;
        private bool _invert_phase;

        // Statics
        private static Event<Action<Zalsabex.Broker.Api.SpeakerSetupItem>> ChangedEvent = new Event<Action<Zalsabex.Broker.Api.SpeakerSetupItem>>();
    }

    /// <summary>
    /// Holds one speaker's gain, distance and phase inversion for a DSP channel, owned by a
    /// SpeakerSetupItem. Each setter posts its work, changes the field, has the item rewrite its
    /// whole rule list into JSON, and raises Changed. The computed delay is set only by the item's
    /// Compute.
    /// </summary>
    public class SpeakerSetupRule : SharedObject<SpeakerSetupRule, TransportThread>, Zalsabex.Broker.Api.SpeakerSetupRule
    {
        //
        // Constructor
        //
        public SpeakerSetupRule( SpeakerSetupItem item, DspChannel channel )
        {
            _item                   = item;
            _channel                = channel;
        }

        public event Action<Zalsabex.Broker.Api.SpeakerSetupRule> Changed { add { AddHandler( ChangedEvent, value ); } remove { RemoveHandler( ChangedEvent, value ); } }

        //
        // Channel
        //
        public DspChannel Channel { get { return _channel; } }
        DspChannel Zalsabex.Broker.Api.SpeakerSetupRule.Channel { get { return Read( self => self._channel ); } }

        // ComputedDelayMs
        public double ComputedDelayMs { get { return Read( self => self._computed_delay_ms ); } }
        /// <summary>
        /// Raises Changed on every call, even when the delay is the same as before.
        /// </summary>
        internal void SetComputedDelayMs( double delay ) { WriteBarrier(); _computed_delay_ms = delay; OnChanged(); }

        //
        // GainDb
        //
        internal double GainDb { get { return _gain_db; } set { _gain_db = value; } }
        double Zalsabex.Broker.Api.SpeakerSetupRule.GainDb { get { return Read( self => self._gain_db ); } }
        public void SetGainDb( double gain, ResultCallback cb_result )
        {
            Post( clientcx =>
            {
                // A repeated value skips the write-back and the event, but Success is still
                // reported.
                if( _gain_db != gain )
                {
                    WriteBarrier();
                    _gain_db = gain;
                    _item.UpdateRules();
                    OnChanged();
                }

                clientcx.Post( () => cb_result(Status.Success) );
            });
        }

        //
        // DistanceCm
        //
        internal double DistanceCm { get { return _distance_cm; } set { _distance_cm = value; } }
        double Zalsabex.Broker.Api.SpeakerSetupRule.DistanceCm { get { return Read( self => self._distance_cm ); } }
        public void SetDistanceCm( double distance_cm, ResultCallback cb_result )
        {
            Post( clientcx =>
            {
                if( _distance_cm != distance_cm )
                {
                    WriteBarrier();
                    // Distance is clamped to 0 to 3000 cm; for example, -5 is stored as 0 and 5000
                    // as 3000. The change check above compares against the unclamped value.
                    _distance_cm = Math.Min(Math.Max(0,distance_cm),3000);
                    _item.UpdateRules();
                    OnChanged();
                }

                clientcx.Post( () => cb_result(Status.Success) );
            });
        }

        //
        // InvertPhase
        //
        internal bool InvertPhase { get { return _invert_phase; } set { _invert_phase = value; } }
        bool Zalsabex.Broker.Api.SpeakerSetupRule.InvertPhase { get { return Read( self => self._invert_phase ); } }
        public void SetInvertPhase( bool invert, ResultCallback cb_result )
        {
            Post( clientcx =>
            {
                if( _invert_phase != invert )
                {
                    WriteBarrier();
                    _invert_phase = invert;
                    // UpdateRules writes every rule of the item, not just this one, back under the
                    // current layout key.
                    _item.UpdateRules();
                    OnChanged();
                }

                clientcx.Post( () => cb_result(Status.Success) );
            });
        }

        //
        // Implementation
        //

        // OnChanged
        private void OnChanged()
        {
            FireEvent( ChangedEvent, h => h(this) );
        }

        // State
        private readonly SpeakerSetupItem _item;
        private readonly DspChannel _channel;
        private double _gain_db;
        private double _distance_cm;
        private bool _invert_phase;
        /// <summary>
        /// Derived by the item's Compute from all speakers' distances and never stored in the JSON.
        /// </summary>
        private double _computed_delay_ms;

        // Statics
        private static Event<Action<Zalsabex.Broker.Api.SpeakerSetupRule>> ChangedEvent = new Event<Action<Zalsabex.Broker.Api.SpeakerSetupRule>>();
    }
}
