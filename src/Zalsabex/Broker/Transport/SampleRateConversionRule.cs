/*
 * Holds one sample rate conversion rule: a fixed input rate, the output rates it may be converted
 * to, and an optional chosen output rate. SetOutputSampleRate runs its work through Post, checks
 * the rate against the supported list, stores it, passes the input/output pair to the owning
 * SampleRateConversionItem, and raises Changed. Its result is delivered back on the caller's
 * context. Interface getters go through Read, while the internal getters and setter touch the
 * fields directly.
 */
using System;
using System.Linq;
using Base;
using Zalsabex.Concurrency;
using Zalsabex.Broker.Api;

namespace Zalsabex.Broker.Transport
{
    //
    // Sample rate conversion rule
    //
    public class SampleRateConversionRule : SharedObject<SampleRateConversionRule, TransportThread>, Zalsabex.Broker.Api.SampleRateConversionRule
    {
        //
        // Constructor
        //
        public SampleRateConversionRule(SampleRateConversionItem item, int input_rate, DataList<int> supported_samplerates)
        {
            _item = item;
            _supported_samplerates = supported_samplerates;
            _input_rate = input_rate;
        }

        //
        // Public and internal interface
        //
        // Changed
        public event Action<Zalsabex.Broker.Api.SampleRateConversionRule> Changed { add { AddHandler( ChangedEvent, value ); } remove { RemoveHandler( ChangedEvent, value ); } }

        // InputSampleRate
        internal int InputSampleRate { get { return _input_rate; } }
        /// <summary>
        /// The API-facing getters wrap field access in Read, whereas the internal property above
        /// returns the field without it.
        /// </summary>
        int Zalsabex.Broker.Api.SampleRateConversionRule.InputSampleRate { get { return Read( self => self._input_rate); }}

        // SupportedOutputSampleRates
        internal DataList<int> SupportedOutputSampleRates { get { return _supported_samplerates; }}
        DataList<int> Zalsabex.Broker.Api.SampleRateConversionRule.SupportedOutputSampleRates { get { return Read( self => self._supported_samplerates); }}

        // OutputSampleRate
        internal int? OutputSampleRate { get { return _output_rate; } set { _output_rate = value; }}
        int? Zalsabex.Broker.Api.SampleRateConversionRule.OutputSampleRate { get { return Read( self => self._output_rate); }}

        // SetOutputSampleRate
        public void SetOutputSampleRate(int? rate, ResultCallback cb_result)
        {
            Post( clientcx =>
            {
                // A null rate means no output rate is chosen and is always accepted. A non-null
                // rate must be in the supported list; for example, with {44100, 48000} supported,
                // a request for 96000 reports InvalidArgument and nothing changes.
                if( rate != null && !_supported_samplerates.Contains(rate.Value))
                {
                    clientcx.Post( () => cb_result(Status.InvalidArgument) );
                    return;
                }

                // Setting the current value again skips the item update and the Changed event but
                // still reports Success.
                if( _output_rate != rate )
                {
                    WriteBarrier();
                    _output_rate = rate;
                    // The item receives the new input/output pair and then Update, before Changed
                    // fires for this rule's listeners.
                    _item.UpdateSampleRateRule( _input_rate, _output_rate );
                    _item.Update();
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
        private readonly SampleRateConversionItem _item;
        private readonly DataList<int> _supported_samplerates;
        private readonly int _input_rate;
        private int? _output_rate;

        // Statics
        private static Event<Action<Zalsabex.Broker.Api.SampleRateConversionRule>> ChangedEvent = new Event<Action<Zalsabex.Broker.Api.SampleRateConversionRule>>();
    }
}
