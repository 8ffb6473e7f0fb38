/*
 * Defines the value objects that describe each stage of an audio signal path: the source, format
 * and rate conversions, bit-depth changes, DSP stages and the output. Every element reports a
 * SignalPathQuality, which is either fixed per class, passed in by the caller, or derived from the
 * element's own parameters. Each class pairs Equals with a GetHashCode built from the same or
 * fewer fields, so elements that compare equal also hash equal when stored in sets or
 * dictionaries. Most elements are immutable after construction. The source element is the
 * exception: its bitrate can change later, and it raises a Changed event through a static event
 * object that all instances share.
 */
using System;
using System.Collections.Generic;
using Zalsabex.Broker.Api;
using Zalsabex.Concurrency;

namespace Zalsabex.Broker.Transport
{
    public class OutputSignalPathElement : SignalPathElementBase, Zalsabex.Broker.Api.OutputSignalPathElement
    {
        /// <summary>
        /// Stored as given, not derived, so the output's quality is whatever the caller decided
        /// when it built the element.
        /// </summary>
        readonly Zalsabex.Broker.Api.SignalPathQuality _quality;

        /// <summary>
        /// Model and SubType default to null; they take part in Equals and ToString but not in the
        /// hash.
        /// </summary>
        public OutputSignalPathElement(Zalsabex.Broker.Api.OutputSignalPathElementType type, Zalsabex.Broker.Api.SignalPathQuality quality, string model = null, string sub_type = null)
        {
            OutputType = type;
            Model = model;
            _quality = quality;
            SubType = sub_type;
        }

        public Zalsabex.Broker.Api.OutputSignalPathElementType OutputType { get; private set; }
        public String Model { get; private set; }
        public String SubType { get; private set; }

        public override Zalsabex.Broker.Api.SignalPathQuality Quality { get { return _quality; } }
        public override String ToString()
        {
            return String.Format("Output OutputType={0} Quality={1} SubType={2} Model={3}", OutputType, Quality, SubType, Model);
        }
        /// <summary>
        /// The hash uses only Quality and OutputType. Two outputs that differ only in Model or
        /// SubType hash the same but compare unequal, which still satisfies the hash contract.
        /// </summary>
        public override int GetHashCode()
        {
            return Quality.GetHashCode() ^ OutputType.GetHashCode();
        }
        public override bool Equals(object o)
        {
            var o1 = o as OutputSignalPathElement;
            if (o1 == null)
                return false;
            // string == compares by value and treats two nulls as equal, so elements built without
            // a model or sub-type match each other.
            return o1.OutputType == OutputType && o1.Quality == Quality && o1.Model == Model && o1.SubType == SubType;
        }
    }

    /// <summary>
    /// Dithering is always rated HighQuality, whatever the bit count; equality depends only on
    /// SignificantBits.
    /// </summary>
    public class DitherSignalPathElement : SignalPathElementBase, Zalsabex.Broker.Api.DitherSignalPathElement
    {
        public DitherSignalPathElement(int significantbits)
        {
            SignificantBits = significantbits;
        }

        public int SignificantBits { get; private set; }

        public override Zalsabex.Broker.Api.SignalPathQuality Quality { get { return Zalsabex.Broker.Api.SignalPathQuality.HighQuality; } }
        public override String ToString() { return String.Format("Dither SignificantBits={0} Quality={1}", SignificantBits, Quality); }
        /// <summary>
        /// Quality is constant here, so the hash varies only with SignificantBits, in line with
        /// Equals.
        /// </summary>
        public override int GetHashCode() { return Quality.GetHashCode() ^ SignificantBits.GetHashCode(); }
        public override bool Equals(object o)
        {
            var o1 = o as DitherSignalPathElement;
            if (o1 == null)
                return false;
            return o1.SignificantBits == SignificantBits;
        }
    }

    public class TruncateSignalPathElement : SignalPathElementBase, Zalsabex.Broker.Api.TruncateSignalPathElement
    {
        public TruncateSignalPathElement(int frombitspersample, int tobitspersample)
        {
            FromBitsPerSample = frombitspersample;
            ToBitsPerSample = tobitspersample;
        }

        public int FromBitsPerSample { get; private set; }
        public int ToBitsPerSample { get; private set; }

        /// <summary>
        /// Quality is derived, not stored. It is Lossless only when truncating from 64 bits to 24
        /// or more, and HighQuality otherwise. For example, 64→32 and 64→24 give Lossless, while
        /// 64→16 or 32→24 give HighQuality.
        /// </summary>
        public override Zalsabex.Broker.Api.SignalPathQuality Quality
        {
            get
            {
                return (FromBitsPerSample == 64 && ToBitsPerSample >= 24) ? Zalsabex.Broker.Api.SignalPathQuality.Lossless : Zalsabex.Broker.Api.SignalPathQuality.HighQuality;
            }
        }
        public override String ToString() { return String.Format("Truncate FromBitsPerSample={0} ToBitsPerSample={1} Quality={2}", FromBitsPerSample, ToBitsPerSample, Quality); }
        /// <summary>
        /// Quality follows from the two bit counts, so XORing it in adds nothing that Equals
        /// doesn't already cover.
        /// </summary>
        public override int GetHashCode() { return Quality.GetHashCode() ^ FromBitsPerSample.GetHashCode() ^ ToBitsPerSample.GetHashCode(); }
        public override bool Equals(object o)
        {
            var o1 = o as TruncateSignalPathElement;
            if (o1 == null)
                return false;
            return o1.FromBitsPerSample == FromBitsPerSample && o1.ToBitsPerSample == ToBitsPerSample;
        }
    }

    /// <summary>
    /// Carries no parameters and is always Lossless, so every instance equals every other.
    /// </summary>
    public class MQBPreserveSignalPathElement : SignalPathElementBase, Zalsabex.Broker.Api.MQBPreserveSignalPathElement
    {
        public MQBPreserveSignalPathElement() { }
        
        public override Zalsabex.Broker.Api.SignalPathQuality Quality { get { return Zalsabex.Broker.Api.SignalPathQuality.Lossless; } }
        public override String ToString() { return String.Format("MQBPreserve Quality={0}", Quality); }
        public override int GetHashCode() { return Quality.GetHashCode();  }
        public override bool Equals(object o)
        {
            var o1 = o as MQBPreserveSignalPathElement;
            if (o1 == null)
                return false;
            // Any non-null MQBPreserveSignalPathElement matches; the constant hash from the fixed
            // Quality keeps GetHashCode consistent with that.
            return true;
        }
    }

    /// <summary>
    /// Always rated Lossless whatever the bit counts; equality compares both counts.
    /// </summary>
    public class MQBRestoreSignalPathElement : SignalPathElementBase, Zalsabex.Broker.Api.MQBRestoreSignalPathElement
    {
        public MQBRestoreSignalPathElement(int frombitspersample, int tobitspersample)
        {
            FromBitsPerSample = frombitspersample;
            ToBitsPerSample = tobitspersample;
        }

        public int FromBitsPerSample { get; private set; }
        public int ToBitsPerSample { get; private set; }

        public override Zalsabex.Broker.Api.SignalPathQuality Quality { get { return Zalsabex.Broker.Api.SignalPathQuality.Lossless; } }
        public override String ToString() { return String.Format("MQBRestore FromBitsPerSample={0} ToBitsPerSample={1} Quality={2}", FromBitsPerSample, ToBitsPerSample, Quality); }
        public override int GetHashCode() { return Quality.GetHashCode() ^ FromBitsPerSample.GetHashCode() ^ ToBitsPerSample.GetHashCode(); }
        public override bool Equals(object o)
        {
            var o1 = o as MQBRestoreSignalPathElement;
            if (o1 == null)
                return false;
            return o1.FromBitsPerSample == FromBitsPerSample && o1.ToBitsPerSample == ToBitsPerSample;
        }
    }

    /// <summary>
    /// Always Lossless. Method is the only value compared and hashed, so two elements are equal
    /// exactly when their methods match.
    /// </summary>
    public class DsdEncapsulateSignalPathElement : SignalPathElementBase, Zalsabex.Broker.Api.DsdEncapsulateSignalPathElement
    {
        public DsdEncapsulateSignalPathElement(DsdEncapsulateMethod method)
        {
            Method = method;
        }

        public DsdEncapsulateMethod Method { get; private set; }

        public override Zalsabex.Broker.Api.SignalPathQuality Quality { get { return Zalsabex.Broker.Api.SignalPathQuality.Lossless; } }
        public override String ToString() { return String.Format("DsdToPcm Method={0} Quality={1}", Method, Quality); }
        public override int GetHashCode() { return Quality.GetHashCode() ^ Method.GetHashCode(); }
        public override bool Equals(object o)
        {
            var o1 = o as DsdEncapsulateSignalPathElement;
            if (o1 == null)
                return false;
            return o1.Method == Method && o1.Method == Method;
        }
    }

    /// <summary>
    /// Quality comes from the caller; it is shown by ToString but left out of both Equals and
    /// GetHashCode.
    /// </summary>
    public class DsdToPcmSignalPathElement : SignalPathElementBase, Zalsabex.Broker.Api.DsdToPcmSignalPathElement
    {
        readonly Zalsabex.Broker.Api.SignalPathQuality _quality;

        /// <summary>
        /// Callers that pass no quality get HighQuality.
        /// </summary>
        public DsdToPcmSignalPathElement(int fromsamplerate, int tosamplerate, Zalsabex.Broker.Api.SignalPathQuality quality = Zalsabex.Broker.Api.SignalPathQuality.HighQuality)
        {
            FromSampleRate = fromsamplerate;
            ToSampleRate = tosamplerate;
            _quality = quality;
        }

        public int FromSampleRate { get; private set; }
        public int ToSampleRate { get; private set; }

        public override Zalsabex.Broker.Api.SignalPathQuality Quality { get { return _quality; } }
        public override String ToString() { return String.Format("DsdToPcm FromSampleRate={0} ToSampleRate={1} Quality={2}", FromSampleRate, ToSampleRate, Quality); }
        /// <summary>
        /// Only the two rates are hashed, matching Equals, so elements that differ only in quality
        /// are treated as the same element.
        /// </summary>
        public override int GetHashCode() { return FromSampleRate.GetHashCode() ^ ToSampleRate.GetHashCode(); }
        public override bool Equals(object o)
        {
            var o1 = o as DsdToPcmSignalPathElement;
            if (o1 == null)
                return false;
            return o1.FromSampleRate == FromSampleRate && o1.ToSampleRate == ToSampleRate;
        }
    }

    /// <summary>
    /// Quality is fixed to Enhanced in the constructor and cannot be overridden by the caller.
    /// </summary>
    public class PcmToDsdSignalPathElement : SignalPathElementBase, Zalsabex.Broker.Api.PcmToDsdSignalPathElement
    {
        readonly Zalsabex.Broker.Api.SignalPathQuality _quality;

        /// <summary>
        /// Modulator is optional and kept only as a property; it appears in neither ToString,
        /// Equals nor GetHashCode.
        /// </summary>
        public PcmToDsdSignalPathElement(int fromsamplerate, int tosamplerate, System.String modulator = null)
        {
            FromSampleRate = fromsamplerate;
            ToSampleRate = tosamplerate;
            Modulator = modulator;
            _quality = Zalsabex.Broker.Api.SignalPathQuality.Enhanced;
        }

        public int FromSampleRate { get; private set; }
        public int ToSampleRate { get; private set; }
        public System.String Modulator { get; private set; }

        public override Zalsabex.Broker.Api.SignalPathQuality Quality { get { return _quality; } }
        public override String ToString() { return String.Format("PcmToDsd FromSampleRate={0} ToSampleRate={1} Quality={2}", FromSampleRate, ToSampleRate, Quality); }
        public override int GetHashCode() { return Quality.GetHashCode() ^ FromSampleRate.GetHashCode() ^ ToSampleRate.GetHashCode(); }
        public override bool Equals(object o)
        {
            var o1 = o as PcmToDsdSignalPathElement;
            if (o1 == null)
                return false;
            // Quality is always Enhanced here, so comparing it never changes the result; the rates
            // decide equality.
            return o1.FromSampleRate == FromSampleRate && o1.ToSampleRate == ToSampleRate && o1.Quality == Quality;
        }
    }

    /// <summary>
    /// Unlike the PCM rate-conversion element, the quality is supplied directly and is not derived
    /// from an algorithm.
    /// </summary>
    public class DsdSampleRateConversionSignalPathElement : SignalPathElementBase, Zalsabex.Broker.Api.DsdSampleRateConversionSignalPathElement
    {
        readonly Zalsabex.Broker.Api.SignalPathQuality _quality;

        public DsdSampleRateConversionSignalPathElement(Zalsabex.Broker.Api.SignalPathQuality quality, int fromsamplerate, int tosamplerate)
        {
            FromSampleRate = fromsamplerate;
            ToSampleRate = tosamplerate;
            _quality = quality;
        }

        public int FromSampleRate { get; private set; }
        public int ToSampleRate { get; private set; }

        public override Zalsabex.Broker.Api.SignalPathQuality Quality { get { return _quality; } }
        public override String ToString() { return String.Format("SampleRateConversion FromSampleRate={0} ToSampleRate={1} Quality={2}", FromSampleRate, ToSampleRate, Quality); }
        public override int GetHashCode() { return Quality.GetHashCode() ^ FromSampleRate.GetHashCode() ^ ToSampleRate.GetHashCode(); }
        public override bool Equals(object o)
        {
            var o1 = o as DsdSampleRateConversionSignalPathElement;
            if (o1 == null)
                return false;
            // Quality is part of equality here, so the same rate pair with different qualities
            // gives unequal elements.
            return o1.FromSampleRate == FromSampleRate && o1.ToSampleRate == ToSampleRate && o1.Quality == Quality;
        }
    }

    public class SampleRateConversionSignalPathElement : SignalPathElementBase, Zalsabex.Broker.Api.SampleRateConversionSignalPathElement
    {
        readonly Zalsabex.Broker.Api.SignalPathQuality _quality;

        /// <summary>
        /// Algorithm and quality are both optional. The algorithm picks a default quality, and an
        /// explicit quality then replaces it.
        /// </summary>
        public SampleRateConversionSignalPathElement(int fromsamplerate, int tosamplerate, Zalsabex.Broker.Api.SampleRateConversionAlgorithm? algorithm = null, Zalsabex.Broker.Api.SignalPathQuality? quality=null, string filter_type=null)
        {
            FromSampleRate = fromsamplerate;
            ToSampleRate = tosamplerate;
            // A null algorithm becomes Other before the switch, so the quality is derived from
            // Other rather than left unset.
            Algorithm = algorithm ?? SampleRateConversionAlgorithm.Other;

            switch (Algorithm)
            {
                case SampleRateConversionAlgorithm.BestEffort: _quality = Zalsabex.Broker.Api.SignalPathQuality.LowQuality; break;
                // HighQuality (SoX) downsampling rates HIGH, while upsampling or an equal rate rates ENHANCED.
                // For example, 96000→44100 gives HIGH and 44100→96000 gives ENHANCED.
                case SampleRateConversionAlgorithm.HighQuality: _quality = tosamplerate < fromsamplerate ? Zalsabex.Broker.Api.SignalPathQuality.HighQuality : Zalsabex.Broker.Api.SignalPathQuality.Enhanced; break;
                // Other, and any algorithm not listed above, falls to HighQuality regardless of
                // the rate direction.
                default: _quality = Zalsabex.Broker.Api.SignalPathQuality.HighQuality; break;
            }

            // Applied after the switch so a caller's quality always wins. For example, BestEffort
            // with quality null gives LowQuality, and BestEffort with quality Lossless gives
            // Lossless.
            _quality = quality ?? _quality;

            // The filter type is stored for callers only; it is not shown by ToString or used for
            // equality.
            SRCFilterType = filter_type;
        }

        public int FromSampleRate { get; private set; }
        public int ToSampleRate { get; private set; }
        public string SRCFilterType { get; private set; }
        public Zalsabex.Broker.Api.SampleRateConversionAlgorithm Algorithm { get; private set; }

        public override Zalsabex.Broker.Api.SignalPathQuality Quality { get { return _quality; } }
        public override String ToString() { return String.Format("SampleRateConversion FromSampleRate={0} ToSampleRate={1} Algorithm={2} Quality={3}", FromSampleRate, ToSampleRate, Algorithm, Quality); }

        /// <summary>
        /// Hash and Equals use Algorithm and the rates but not Quality. An element whose quality
        /// was overridden still equals one with the derived quality, given the same algorithm and
        /// rates.
        /// </summary>
        public override int GetHashCode() { return Algorithm.GetHashCode() ^ FromSampleRate.GetHashCode() ^ ToSampleRate.GetHashCode(); }
        public override bool Equals(object o)
        {
            var o1 = o as SampleRateConversionSignalPathElement;
            if (o1 == null)
                return false;
            return o1.FromSampleRate == FromSampleRate && o1.ToSampleRate == ToSampleRate && o1.Algorithm == Algorithm;
        }
    }

    /// <summary>
    /// Rated Enhanced and carries no parameters, so all instances compare equal.
    /// </summary>
    public class DownmixToMonoSignalPathElement : SignalPathElementBase, Zalsabex.Broker.Api.DownmixToMonoSignalPathElement
    {
        public DownmixToMonoSignalPathElement() { }
        
        public override Zalsabex.Broker.Api.SignalPathQuality Quality { get { return Zalsabex.Broker.Api.SignalPathQuality.Enhanced; } }
        public override String ToString() { return String.Format("DownmixToMono Quality={0}", Quality); }
        public override int GetHashCode() { return Quality.GetHashCode(); }

        public override bool Equals(object o)
        {
            var o1 = o as DownmixToMonoSignalPathElement;
            if (o1 == null)
                return false;
            return true;
        }
    }

    /// <summary>
    /// Rated Lossless and parameterless; any two instances are equal and share the same hash.
    /// </summary>
    public class MonoToStereoSignalPathElement : SignalPathElementBase, Zalsabex.Broker.Api.MonoToStereoSignalPathElement
    {
        public MonoToStereoSignalPathElement() { }
        
        public override Zalsabex.Broker.Api.SignalPathQuality Quality { get { return Zalsabex.Broker.Api.SignalPathQuality.Lossless; } }
        public override String ToString() { return String.Format("MonoToStereo Quality={0}", Quality); }
        public override int GetHashCode() { return Quality.GetHashCode(); }

        public override bool Equals(object o)
        {
            var o1 = o as MonoToStereoSignalPathElement;
            if (o1 == null)
                return false;
            return true;
        }
    }

    /// <summary>
    /// Always Enhanced; two cross-fades are equal only when their durations in milliseconds match.
    /// </summary>
    public class CrossFadeSignalPathElement : SignalPathElementBase, Zalsabex.Broker.Api.CrossFadeSignalPathElement
    {
        public CrossFadeSignalPathElement(int milliseconds)
        {
            Milliseconds = milliseconds;
        }

        public int Milliseconds { get; private set; }
        public override Zalsabex.Broker.Api.SignalPathQuality Quality {get { return Zalsabex.Broker.Api.SignalPathQuality.Enhanced; } }
        public override String ToString() { return String.Format("CrossFade Milliseconds={0} Quality={1}", Milliseconds, Quality); }
        public override int GetHashCode() { return Quality.GetHashCode() ^ Milliseconds.GetHashCode(); }

        public override bool Equals(object o)
        {
            var o1 = o as CrossFadeSignalPathElement;
            if (o1 == null)
                return false;
            return o1.Milliseconds == Milliseconds;
        }
    }

    /// <summary>
    /// Raising the bit depth is always rated Lossless; the from/to counts are kept for display and
    /// equality.
    /// </summary>
    public class UpgradeBitDepthSignalPathElement : SignalPathElementBase, Zalsabex.Broker.Api.UpgradeBitDepthSignalPathElement
    {
        public UpgradeBitDepthSignalPathElement(int frombitspersample, int tobitspersample)
        {
            FromBitsPerSample = frombitspersample;
            ToBitsPerSample = tobitspersample;
        }

        public int FromBitsPerSample { get; private set; }
        public int ToBitsPerSample { get; private set; }

        public override Zalsabex.Broker.Api.SignalPathQuality Quality { get { return Zalsabex.Broker.Api.SignalPathQuality.Lossless; } }
        public override String ToString() { return String.Format("UpgradeBitDepth FromBitsPerSample={0} ToBitsPerSample={1} Quality={2}", FromBitsPerSample, ToBitsPerSample, Quality); }
        public override int GetHashCode() { return Quality.GetHashCode() ^ FromBitsPerSample.GetHashCode() ^ ToBitsPerSample.GetHashCode(); }

        public override bool Equals(object o)
        {
            var o1 = o as UpgradeBitDepthSignalPathElement;
            if (o1 == null)
                return false;
            return o1.FromBitsPerSample == FromBitsPerSample && o1.ToBitsPerSample == ToBitsPerSample;
        }
    }

    /// <summary>
    /// Gain and quality are fixed at construction; the quality follows from the gain alone.
    /// </summary>
    public class VolumeNormalizationSignalPathElement : SignalPathElementBase, Zalsabex.Broker.Api.VolumeNormalizationSignalPathElement
    {
        readonly double _gaindb;
        readonly Zalsabex.Broker.Api.SignalPathQuality _quality;

        public VolumeNormalizationSignalPathElement(double gaindb)
        {
            _gaindb = gaindb;
            // A gain of exactly 0.0 dB leaves samples unchanged and rates Lossless; any other
            // gain, such as -3.5, rates Enhanced.
            _quality = gaindb == 0.0 ? Zalsabex.Broker.Api.SignalPathQuality.Lossless : Zalsabex.Broker.Api.SignalPathQuality.Enhanced;
        }

        public double GainDb { get { return _gaindb; } }
        public override Zalsabex.Broker.Api.SignalPathQuality Quality { get { return _quality; } }
        public override String ToString() { return String.Format("VolumeNormaliation GainDb={0} Quality={1}", GainDb, Quality); }
        public override int GetHashCode() { return Quality.GetHashCode() ^ GainDb.GetHashCode(); }

        public override bool Equals(object o)
        {
            var o1 = o as VolumeNormalizationSignalPathElement;
            if (o1 == null)
                return false;
            // Quality depends only on GainDb, so comparing it too cannot change the outcome.
            return o1.GainDb == GainDb && o1.Quality == Quality;
        }
    }

    /// <summary>
    /// Derives from the generic base so the base can call the Copy override below. The bitrate is
    /// the only state that changes after construction.
    /// </summary>
    public class SourceSignalPathElement : SignalPathElementBase<SourceSignalPathElement>, Zalsabex.Broker.Api.SourceSignalPathElement
    {
        /// <summary>
        /// Static, so one Event object backs the Changed event for every source element, and all
        /// add, remove and fire calls go through it.
        /// </summary>
        static Zalsabex.Concurrency.Event<Action<Zalsabex.Broker.Api.SourceSignalPathElement>> ChangedEvent = new Zalsabex.Concurrency.Event<Action<Zalsabex.Broker.Api.SourceSignalPathElement>>();
        
        /// <summary>
        /// Null until a non-zero bitrate is known. It is written only inside the posted action in
        /// SetBitRate.
        /// </summary>
        int? _bitrate;
        /// <summary>
        /// Starts at MinValue so the first SetBitRate call always passes the two-second throttle.
        /// </summary>
        DateTime _last_set = DateTime.MinValue;
        
        /// <summary>
        /// Every descriptive value except Format is optional. Missing sample rate, bit depth or
        /// channels are shown as "??" by ToString.
        /// </summary>
        public SourceSignalPathElement(string format, int? sample_rate=null, int? bits_per_sample=null, int? channels=null, bool is_dts=false, int? bitrate=null, MediaSource? content_source = null, int? mqa_sample_rate=null, AudioInputMedia audio_input_media=null)
        {
            Format = format;
            SampleRate = sample_rate;
            BitsPerSample = bits_per_sample;
            Channels = channels;
            IsDts = is_dts;
            _bitrate = bitrate;
            ContentSource = content_source;
            MQASampleRate = mqa_sample_rate;
            AudioInputMedia = audio_input_media;
        }

        /// <summary>
        /// Derived from the Format string alone. The six named container formats are Lossless, and
        /// every other value, null included, is LowQuality. The match is exact and case-sensitive,
        /// so "flac" would rate LowQuality.
        /// </summary>
        public override SignalPathQuality Quality
        {
            get
            {
                switch (Format)
                {
                    case "Dff":
                    case "Dsf":
                    case "Flac":
                    case "Alac":
                    case "Wav":
                    case "Aiff":
                        return Zalsabex.Broker.Api.SignalPathQuality.Lossless;
                    default:
                        return Zalsabex.Broker.Api.SignalPathQuality.LowQuality;
                }
            }
        }

        public String Format { get; private set; }
        public int? MQASampleRate { get; private set; }
        public int? SampleRate { get; private set; }
        public int? BitsPerSample { get; private set; }
        public int? Channels { get; private set; }
        public bool IsDts { get; private set; }
        public MediaSource? ContentSource { get; private set; }

        /// <summary>
        /// Reads the field through the base Read helper instead of directly; SetBitRate writes it
        /// only after calling WriteBarrier(false).
        /// </summary>
        public int? BitRate  { 
            get {
                return Read(self => self._bitrate);
            }
        }
        public AudioInputMedia AudioInputMedia { get; private set; }
        /// <summary>
        /// Invokes each handler registered through the Changed event, passing this element.
        /// </summary>
        public void OnChanged()
        {
            FireEvent(ChangedEvent, h => h(this));
        }

        /// <summary>
        /// Handlers go to the shared static ChangedEvent through the base AddHandler and
        /// RemoveHandler helpers.
        /// </summary>
        public event Action<Zalsabex.Broker.Api.SourceSignalPathElement> Changed
        {
            add { AddHandler(ChangedEvent, value); }
            remove { RemoveHandler(ChangedEvent, value); }
        }

        /// <summary>
        /// br is in bits per second and is stored in thousands. The throttle stamp is taken on the
        /// calling thread, while the comparison and the store run later on the transport thread.
        /// </summary>
        public void SetBitRate(int br)
        {
            var now = DateTime.UtcNow;

            // Limit updates when bitrates fluctuate. The timespan here has to be equal or greater than the loop-interval in the StreamTransport.
            if (now > _last_set + TimeSpan.FromSeconds(2))
                _last_set = now;
            else
                return;

            // The update itself is posted to the transport thread, so _bitrate changes and Changed
            // fires there rather than on the caller's thread.
            SharedState<TransportThread>.Post(() =>
            {
                // Integer division truncates. 320500 becomes 320, and anything below 1000 becomes
                // 0, which the next check ignores.
                br /= 1000;

                // Zero readings are dropped, and a repeat of the current value raises no event. A
                // null bitrate counts as 0, so the first non-zero value always counts as a change.
                if (br != _bitrate.GetValueOrDefault() && br != 0)
                {
                    WriteBarrier(false);
                    _bitrate = br;
                    OnChanged();
                }

            });
        }

        /// <summary>
        /// For example, Flac at 44100/16/2 with a 900 bitrate gives "Source Format=Flac 44100/16/2
        /// BitRate=900 Quality=Lossless". An " MQA &lt;rate&gt;" suffix is added only when
        /// MQASampleRate has a value.
        /// </summary>
        public override String ToString()
        {
            return String.Format("Source Format={0} {1}/{2}/{3} {4}{5} Quality={6}{7}", Format,
                !SampleRate.HasValue ? "??" : SampleRate.ToString(),
                !BitsPerSample.HasValue ? "??" : BitsPerSample.ToString(),
                !Channels.HasValue ? "??" : Channels.ToString(),
                IsDts ? "DTS " : "",
                !BitRate.HasValue ? "" : "BitRate=" + BitRate.Value.ToString(),
                Quality,

                MQASampleRate.HasValue ? " MQA " + MQASampleRate.ToString() : "");
        }

        /// <summary>
        /// MemberwiseClone makes a shallow copy, so the copy shares reference members such as
        /// AudioInputMedia with the original while value fields like _bitrate are copied.
        /// </summary>
        protected override SourceSignalPathElement Copy()
        {
            return (SourceSignalPathElement)MemberwiseClone();
        }
        /// <summary>
        /// Null nullable fields hash as 0. Format must be
        /// non-null here, or the call throws.
        /// </summary>
        public override int GetHashCode() { return Quality.GetHashCode() ^ Format.GetHashCode() ^ SampleRate.GetValueOrDefault().GetHashCode() ^ BitsPerSample.GetValueOrDefault().GetHashCode() ^ Channels.GetValueOrDefault().GetHashCode() ^ IsDts.GetHashCode() ^ MQASampleRate.GetValueOrDefault().GetHashCode(); }
        /// <summary>
        /// BitRate, ContentSource and AudioInputMedia are left out, so a bitrate update never
        /// changes equality or the hash. Nullable fields compare equal when both are null.
        /// </summary>
        public override bool Equals(object o)
        {
            var o1 = o as SourceSignalPathElement;
            if (o1 == null)
                return false;
            return o1.Format == Format && o1.SampleRate == SampleRate && o1.BitsPerSample == BitsPerSample && o1.Channels == Channels && o1.IsDts == IsDts && o1.MQASampleRate == MQASampleRate;
        }
    }

    /// <summary>
    /// Rated Enhanced. PathCount and TapCount are exposed but play no part in ToString, equality or
    /// hashing.
    /// </summary>
    public class ConvolutionSignalPathElement : SignalPathElementBase, Zalsabex.Broker.Api.ConvolutionSignalPathElement
    {
        public ConvolutionSignalPathElement(int pathcount, int tapcount)
        {
            PathCount = pathcount;
            TapCount = tapcount;
        }

        public override Zalsabex.Broker.Api.SignalPathQuality Quality { get { return Zalsabex.Broker.Api.SignalPathQuality.Enhanced; } }
        public override String ToString() { return String.Format("Convolution"); }
        public int PathCount { get; private set; }
        public int TapCount { get; private set; }
        /// <summary>
        /// The constant hash matches Equals, which treats every convolution element as equal.
        /// </summary>
        public override int GetHashCode() { return 123; }

        public override bool Equals(object o)
        {
            var o1 = o as ConvolutionSignalPathElement;
            if (o1 == null)
                return false;
            return true;
        }
    }

    /// <summary>
    /// Always Enhanced; two instances are equal exactly when their filter counts match.
    /// </summary>
    public class ProceduralEQSignalPathElement : SignalPathElementBase, Zalsabex.Broker.Api.ProceduralEQSignalPathElement
    {
        readonly int _filter_count;

        public ProceduralEQSignalPathElement(int filter_count)
        {
            _filter_count = filter_count;
        }

        public int FilterCount { get { return _filter_count; } }

        public override Zalsabex.Broker.Api.SignalPathQuality Quality { get { return Zalsabex.Broker.Api.SignalPathQuality.Enhanced; } }
        public override String ToString() { return String.Format("ProceduralEQ"); }
        public override int GetHashCode() { return _filter_count.GetHashCode(); }

        public override bool Equals(object o)
        {
            var o1 = o as ProceduralEQSignalPathElement;
            if (o1 == null)
                return false;
            return o1._filter_count == _filter_count;
        }
    }

    /// <summary>
    /// Always Enhanced; equality uses the filter count and the preset name.
    /// </summary>
    public class ParametricEQSignalPathElement : SignalPathElementBase, Zalsabex.Broker.Api.ParametricEQSignalPathElement
    {
        readonly int _filter_count;
        readonly string _preset_name;

        public ParametricEQSignalPathElement(int filter_count, string preset_name = null)
        {
            _filter_count = filter_count;
            _preset_name = preset_name;
        }

        public int FilterCount { get { return _filter_count; } }
        public string PresetName { get { return _preset_name; } }
              
        public override Zalsabex.Broker.Api.SignalPathQuality Quality { get { return Zalsabex.Broker.Api.SignalPathQuality.Enhanced; } }
        public override String ToString() { return String.Format("ParametricEQ"); }
        /// <summary>
        /// A null preset name hashes like "", but Equals still tells null from "". The two then
        /// share a hash yet compare unequal, which the hash contract allows.
        /// </summary>
        public override int GetHashCode() { return _filter_count.GetHashCode() ^ (_preset_name ?? "").GetHashCode(); }

        public override bool Equals(object o)
        {
            var o1 = o as ParametricEQSignalPathElement;
            if (o1 == null)
                return false;
            // string == compares by value, so separately built elements with the same preset name
            // are equal.
            return o1._filter_count == _filter_count && o1._preset_name == _preset_name;
        }
    }

    /// <summary>
    /// Holds the preset, product and vendor chosen for a headphone profile. Equality and hashing
    /// use the preset id plus the vendor and product names.
    /// </summary>
    public class OHDSignalPathElement : SignalPathElementBase, Zalsabex.Broker.Api.OHDSignalPathElement
    {
        readonly OHDPreset _preset;
        readonly OHDVendor _vendor;
        readonly OHDProduct _product;

        /// <summary>
        /// The vendor is read from the product and cast, so product must be non-null here or the
        /// member access throws.
        /// </summary>
        public OHDSignalPathElement(OHDPreset preset, OHDProduct product)
        {
            _preset = preset;
            _vendor = (OHDVendor)product.Vendor;
            _product = product;
        }

        public OHDPreset Preset { get { return _preset; } }
        public OHDVendor Vendor { get { return _vendor; } }
        public OHDProduct Product { get { return _product; } }
        /// <summary>
        /// These explicit interface properties return the same stored objects, typed as the Api
        /// interface types, for callers that use the element through the Api interface.
        /// </summary>
        Zalsabex.Broker.Api.OHDPreset Zalsabex.Broker.Api.OHDSignalPathElement.Preset { get { return _preset; } }
        Zalsabex.Broker.Api.OHDVendor Zalsabex.Broker.Api.OHDSignalPathElement.Vendor { get { return _vendor; } }
        Zalsabex.Broker.Api.OHDProduct Zalsabex.Broker.Api.OHDSignalPathElement.Product { get { return _product; } }

        public override Zalsabex.Broker.Api.SignalPathQuality Quality { get { return Zalsabex.Broker.Api.SignalPathQuality.Enhanced; } }
        public override String ToString() { return String.Format("OpenHeadphones"); }
        /// <summary>
        /// Calls GetHashCode on the vendor and product names, so a null name would throw here.
        /// </summary>
        public override int GetHashCode() { return _preset.PresetId.GetHashCode() ^ _vendor.Name.GetHashCode() ^ _product.Name.GetHashCode(); }

        public override bool Equals(object o)
        {
            var o1 = o as OHDSignalPathElement;
            if (o1 == null)
                return false;
            // Compares by id and names rather than by reference, so separately built preset,
            // vendor and product objects with the same values produce equal elements.
            return o1._preset.PresetId == _preset.PresetId && _vendor.Name == o1._vendor.Name && _product.Name == o1._product.Name;
        }
    }
}
