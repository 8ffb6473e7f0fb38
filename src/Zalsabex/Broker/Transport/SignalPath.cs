/*
 * Keeps the signal path of one endpoint: its ordered processing elements, the overall quality
 * derived from them, and live clipping, processing-speed and dropout figures. The Notify methods
 * and ClearClipping hand their work to Post, while Update and Clear change the element list
 * directly. Every state change ends in OnChanged, which raises Changed for subscribers. Reads go
 * through Read, and each field that a Read getter returns is written only after WriteBarrier. The
 * element classes below wrap single processing steps with value-based Equals, and
 * ApiSignalPathElement exposes any one of them through typed `as` views.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using PribeNia;
using Zalsabex.Broker.Api;
using Zalsabex.Concurrency;
using Zalsabex;

namespace Zalsabex.Broker.Transport
{
    /// <summary>
    /// Fields are shared with copies made by Copy, so the reference-typed ones (_elements,
    /// _processing_speed_session) are the same objects in both.
    /// </summary>
    public class SignalPath : SharedObject<SignalPath, TransportThread>, Broker.Api.SignalPath
    {
        #region Publics

        /// <summary>
        /// Update runs after the field initializers, so _elements is already empty and the count
        /// check makes it return at once; _quality keeps its default value rather than None.
        /// </summary>
        public SignalPath(Sooid endpointid)
        {
            _endpointid = endpointid;
            Update(Array.Empty<SignalPathElement>());
        }

        /// <summary>
        /// On an already empty path this is a no-op; otherwise the list empties, _quality becomes
        /// None, _last_tostring resets and Changed fires.
        /// </summary>
        internal void Clear()
        {
            Update(Array.Empty<SignalPathElement>());
        }

        /// <summary>
        /// MemberwiseClone is shallow: the clone shares _elements, the speed session and any
        /// reference fields with this instance.
        /// </summary>
        protected override SignalPath Copy()
        {
            return (SignalPath)MemberwiseClone();
        }

        /// <summary>
        /// Setting the last clip time to DateTime.MinValue makes the elapsed time far above the
        /// hold, so the flag drops at once and Changed fires if it was set.
        /// </summary>
        public void ClearClipping()
        {
            Post(delegate ()
            {
                _last_samples_clipped_event = DateTime.MinValue;
                _UpdateIsClipping();
            });
        }

        /// <summary>
        /// A zero count is ignored; any other value, even a negative one, counts as a clip event
        /// stamped with the current UTC time.
        /// </summary>
        public void NotifySamplesClipped(int nsamples)
        {
            Post(delegate ()
            {
                if (nsamples != 0)
                {
                    DateTime now = DateTime.UtcNow;
                    _last_samples_clipped_event = now;
                    _UpdateIsClipping();
                }
            });
        }
        // Minimum hold time for clip so fast periodic clipping can be visible in UI (min human perceptable duration)
        private const double ClipHoldMilliseconds = 450D;
        /// <summary>
        /// Re-check interval while the clip flag is set; with a 450 ms hold, the flag clears
        /// between 450 and 700 ms after the last clip.
        /// </summary>
        private const int ClipTimerMilliseconds = 250;

        /// <summary>
        /// Example: a clip at t=0 sets the flag and arms a timer; at t=250 the elapsed time is
        /// under 450, so the flag stays set and the timer is re-armed; at t=500 it is over 450, so
        /// the flag clears, Changed fires and no timer is armed.
        /// </summary>
        private void _UpdateIsClipping()
        {
            bool clipping = (DateTime.UtcNow - _last_samples_clipped_event).TotalMilliseconds < ClipHoldMilliseconds;
            // Changed fires only on a real transition, so repeated clips while already clipping
            // raise no extra events.
            if (clipping != _is_clipping)
            {
                WriteBarrier();
                _is_clipping = clipping;
                OnChanged();
            }
            // The timer is armed while clipping even without a transition, so the hold is
            // re-checked until it expires.
            if (_is_clipping)
            {
                _SetClipTimer();
            }
        }

        private void _SetClipTimer()
        {
            // _timer_pending allows at most one outstanding clip timer, no matter how often clips
            // are reported.
            if (!_timer_pending)
            {
                _timer_pending = true;
                CallingThread.Current.AddOneShotTimer(ClipTimerMilliseconds, delegate
                {
                    // The flag is cleared before re-evaluating so that _UpdateIsClipping can arm
                    // the next timer if clipping is still held.
                    _timer_pending = false;
                    _UpdateIsClipping();
                }, null);
            }
        }

        /// <summary>
        /// Raised inside the posted delegate whenever the session's Report call returns a summary.
        /// </summary>
        internal event Action<ProcessingSpeedSummary> ProcessingSpeedSessionEnded;

        public void NotifyProcessingSpeed(double? speed)
        {
            // The logger is fed on the calling side before the post; the stored value and the
            // event follow later in the posted delegate.
            TransportLogger.UpdateProcessingSpeed(_endpointid, speed);

            Post(delegate ()
            {
                var now = DateTime.UtcNow;
                // Changed fires on every report, even when the speed has not changed; a null speed
                // is stored as-is.
                WriteBarrier();
                _processing_speed = speed;
                OnChanged();

                var summary = _processing_speed_session.Report(speed, now);
                if (summary.HasValue)
                {
                    ProcessingSpeedSessionEnded?.Invoke(summary.Value);
                }
            });
        }

        public void NotifyProcessingSpeedStarted()
        {
            Post(delegate ()
            {
                // The session is started before the counters are reset, so dropouts reported
                // afterwards belong to the new session.
                _processing_speed_session.Start();

                // Clear any accumulated dropouts from a previous session
                if (_dropout_count != 0 || _dropout_seconds != 0)
                {
                    WriteBarrier();
                    _dropout_count = 0;
                    _dropout_seconds = 0;
                    OnChanged();
                }
            });
        }

        public void NotifyDropout(int frames, int sample_rate)
        {
            // Non-positive inputs are dropped before posting, which also keeps a zero sample rate
            // out of the division below.
            if (frames <= 0 || sample_rate <= 0)
            {
                return; // ignore
            }

            // Computed on the calling side and captured by the delegate; for example, 4410 frames
            // at 44100 Hz add 0.1 seconds.
            double seconds = frames / (double)sample_rate;
            Post(delegate ()
            {
                WriteBarrier();

                _dropout_count++;
                _dropout_seconds += seconds;

                OnChanged();

                // The session gets the same duration after Changed has fired for the running
                // totals.
                _processing_speed_session.Dropout(seconds);
            });
        }

        public void NotifyProcessingSpeedResumed()
        {
            Post(delegate ()
            {
                _processing_speed_session.Resume(DateTime.UtcNow);
            });
        }

        public double? ProcessingSpeed
        {
            get
            {
                return Read(self => self._processing_speed);
            }
        }

        public bool IsClipping
        {
            get
            {
                return Read(self => self._is_clipping);
            }
        }

        public int DropoutCount
        {
            get
            {
                return Read(self => self._dropout_count);
            }
        }

        public double DropoutSeconds
        {
            get
            {
                return Read(self => self._dropout_seconds);
            }
        }

        /// <summary>
        /// Only the newest text is written: each call replaces _last_signalpath, and a 500 ms timer
        /// writes its own text only if no newer one arrived in the meantime.
        /// </summary>
        void DebounceTrace(string signalpath)
        {
            _last_signalpath = signalpath;

            CallingThread.Current.AddOneShotTimer(500, delegate
            {
                if (_last_signalpath == signalpath)
                {
                    Eldelin.Debug.WriteInfo(signalpath ?? "");
                }
            }, null);
        }

        /// <summary>
        /// The elements argument is enumerated again after the Select (Any checks and the logger),
        /// so it must give the same items on each enumeration.
        /// </summary>
        internal void Update(IEnumerable<SignalPathElement> elements)
        {
            // Each incoming element is wrapped in a new ApiSignalPathElement; the list holds these
            // wrappers, not the raw elements.
            var newelements = elements.Select(new Func<SignalPathElement, ApiSignalPathElement>(x => new(x))).ToList();
            // The new list is compared to the current one pairwise with Equals; a match in count
            // and in every pair returns with no barrier, no Changed event and no logging.
            if (newelements.Count == _elements.Count)
            {
                bool allsame = true;
                for (int i = 0; i < newelements.Count; i++)
                {
                    if (!newelements[i].Equals(_elements[i]))
                    {
                        allsame = false;
                        break;
                    }
                }
                if (allsame)
                {
                    return;
                }
            }

            WriteBarrier();
            // The list is replaced after WriteBarrier, and _quality is derived from the replaced
            // contents.
            _elements.Replace(newelements);
            if (_elements.Count == 0)
            {
                _quality = SignalPathQuality.None;
            }
            else
            {
                // Lossless ranks as 3 and every other quality ranks by its underlying integer
                // value; the lowest rank is cast back to the enum and becomes the path quality.
                _quality = (Broker.Api.SignalPathQuality)(_elements.Min(new Func<Broker.Api.SignalPathElement, int>(x => (x.Quality == SignalPathQuality.Lossless ? 3 : (int)x.Quality))));
                // A path whose minimum comes out Lossless is still reported as Enhanced when any
                // element reports Enhanced.
                if (_quality == SignalPathQuality.Lossless && _elements.Any(new Func<Broker.Api.SignalPathElement, bool>(x => x.Quality == SignalPathQuality.Enhanced)))
                {
                    _quality = SignalPathQuality.Enhanced;
                }
            }
            // Logging happens only for a path that holds both a source and an output element,
            // checked on the raw elements rather than the wrappers.
            if (elements.Any(x => ((object)x) is SourceSignalPathElement) &&
                elements.Any(x => ((object)x) is OutputSignalPathElement))
            {
                // The ToString text serves as the change key, so any edit to that format also
                // changes when logging happens.
                string t = this.ToString();
                // Logging is skipped while the text is the same as the last logged one; clearing
                // the key on an incomplete path lets the next complete path log even if it matches
                // the old text.
                if (_last_tostring != t)
                {

                    DebounceTrace(t);
                    TransportLogger.UpdateSignalPath(_endpointid, elements, _quality);
                    _last_tostring = t;
                }
            }
            else
            {
                _last_tostring = null;
            }
            // Changed fires after every replacement, whether or not anything was logged.
            OnChanged();
        }

        /// <summary>
        /// Reads _quality and _elements directly, not through Read; Update relies on this text to
        /// detect changes.
        /// </summary>
        public override string ToString()
        {
            StringBuilder str = new StringBuilder();
            str.AppendFormat("\n--[ SignalPath ]---------------------------------------------\n");
            str.AppendFormat("SignalPath Quality = {0}\n", this._quality);
            str.AppendFormat("Elements:\n");
            foreach (Broker.Api.SignalPathElement element in this._elements)
            {
                str.AppendFormat("    {0}\n", element);
            }
            str.AppendFormat("------------------------------------------------------------");

            return str.ToString();
        }

        public Broker.Api.SignalPathQuality Quality
        {
            get
            {
                return Read(self => self._quality);
            }
        }

        /// <summary>
        /// Returns the shared list itself rather than a value read through Read.
        /// </summary>
        public DataList<Broker.Api.SignalPathElement> Elements
        {
            get
            {
                return _elements;
            }
        }

        #endregion

        #region Internals

        /// <summary>
        /// The instance is passed as the Broker.Api.SignalPath interface, which is the type Changed
        /// handlers take.
        /// </summary>
        private void OnChanged()
        {
            FireEvent(ChangedEvent, h => { h((Broker.Api.SignalPath)this); });
        }

        #endregion

        #region Events
        /// <summary>
        /// A single static key for every instance; handlers are added and removed per instance
        /// through AddHandler and RemoveHandler.
        /// </summary>
        private static readonly Event<Action<Broker.Api.SignalPath>> ChangedEvent = new();
        /// <summary>
        /// An explicit interface implementation, so Changed can be subscribed only through a
        /// Broker.Api.SignalPath reference.
        /// </summary>
        event Action<Broker.Api.SignalPath> Broker.Api.SignalPath.Changed
        {
            add
            {
                AddHandler(ChangedEvent, value);
            }
            remove
            {
                RemoveHandler(ChangedEvent, value);
            }
        }
        #endregion

        #region Fields
        /// <summary>
        /// Holds ApiSignalPathElement wrappers; readonly, so Update refills it with Replace instead
        /// of assigning a new list.
        /// </summary>
        private readonly SharedList<Broker.Api.SignalPathElement, TransportThread> _elements = new();

        private Broker.Api.SignalPathQuality _quality;


        /// <summary>
        /// Identifies the endpoint in the TransportLogger calls for speed and signal path.
        /// </summary>
        private Sooid _endpointid;

        private bool _timer_pending;

        private DateTime _last_samples_clipped_event = DateTime.MinValue;
        private bool _is_clipping;

        private double? _processing_speed;

        private readonly ProcessingSpeedSession _processing_speed_session = new();

        private int _dropout_count = 0;
        private double _dropout_seconds = 0;

        /// <summary>
        /// Newest text given to DebounceTrace, used by its timer to tell whether a newer text
        /// superseded it.
        /// </summary>
        private string _last_signalpath;
        /// <summary>
        /// Last signal path text logged; null while the path lacks a source or an output element.
        /// </summary>
        private string _last_tostring;

        #endregion
    }

    /// <summary>
    /// Each instance takes the next value of a static counter as its UniqueId, starting at 1.
    /// </summary>
    public abstract class SignalPathElementBase : SignalPathElement
    {
        public abstract SignalPathQuality Quality { get; }

        public SignalPathElementBase() { _uniqueid = ++_uniqueidgen; }

        public int UniqueId { get { return _uniqueid; } }

        /// <summary>
        /// This counter is separate from the one in the generic base, so ids from the two
        /// hierarchies can collide.
        /// </summary>
        static int _uniqueidgen;
        private readonly int _uniqueid;
    }

    /// <summary>
    /// The same id scheme for elements that are also shared objects.
    /// </summary>
    public abstract class SignalPathElementBase<T> : SharedObject<T, TransportThread>, SignalPathElement where T : SignalPathElementBase<T>
    {

        public abstract SignalPathQuality Quality { get; }

        public SignalPathElementBase() { _uniqueid = ++_uniqueidgen; }

        public int UniqueId { get { return _uniqueid; } }

        /// <summary>
        /// A static field in a generic class exists once per closed type, so each T counts its ids
        /// separately.
        /// </summary>
        static int _uniqueidgen;
        private readonly int _uniqueid;
    }

    /// <summary>
    /// Adapts an element to the API interface; ToString, Quality and UniqueId pass through, and
    /// each typed property below returns the element cast with `as`.
    /// </summary>
    public class ApiSignalPathElement : Broker.Api.SignalPathElement
    {
        private readonly SignalPathElement _e;

        public ApiSignalPathElement(SignalPathElement e) { _e = e; }

        public SignalPathQuality Quality { get { return _e.Quality; } }

        public override string ToString() { return _e.ToString(); }

        public int UniqueId { get { return _e.UniqueId; } }

        /// <summary>
        /// Each view is null unless the wrapped element implements that interface; a wrapped
        /// RaatSignalPathElement, for example, makes Raat non-null.
        /// </summary>
        public Broker.Api.SourceSignalPathElement Source { get { return _e as Broker.Api.SourceSignalPathElement; } }
        public Broker.Api.UpgradeBitDepthSignalPathElement UpgradeBitDepth { get { return _e as Broker.Api.UpgradeBitDepthSignalPathElement; } }
        public Broker.Api.VolumeNormalizationSignalPathElement VolumeNormalization { get { return _e as Broker.Api.VolumeNormalizationSignalPathElement; } }
        public Broker.Api.CrossFadeSignalPathElement CrossFade { get { return _e as Broker.Api.CrossFadeSignalPathElement; } }
        public Broker.Api.SampleRateConversionSignalPathElement SampleRateConversion { get { return _e as Broker.Api.SampleRateConversionSignalPathElement; } }
        public Broker.Api.DsdSampleRateConversionSignalPathElement DsdSampleRateConversion { get { return _e as Broker.Api.DsdSampleRateConversionSignalPathElement; } }
        public Broker.Api.MonoToStereoSignalPathElement MonoToStereo { get { return _e as Broker.Api.MonoToStereoSignalPathElement; } }
        public Broker.Api.DownmixToMonoSignalPathElement DownmixToMono { get { return _e as Broker.Api.DownmixToMonoSignalPathElement; } }
        public Broker.Api.TruncateSignalPathElement Truncate { get { return _e as Broker.Api.TruncateSignalPathElement; } }
        public Broker.Api.MQBPreserveSignalPathElement MQBPreserve { get { return _e as Broker.Api.MQBPreserveSignalPathElement; } }
        public Broker.Api.MQBRestoreSignalPathElement MQBRestore { get { return _e as Broker.Api.MQBRestoreSignalPathElement; } }
        public Broker.Api.DitherSignalPathElement Dither { get { return _e as Broker.Api.DitherSignalPathElement; } }
        public Broker.Api.DigitalVolumeSignalPathElement DigitalVolume { get { return _e as Broker.Api.DigitalVolumeSignalPathElement; } }
        public Broker.Api.HeadroomGainSignalPathElement HeadroomGain { get { return _e as Broker.Api.HeadroomGainSignalPathElement; } }
        public Broker.Api.AnalogVolumeSignalPathElement AnalogVolume { get { return _e as Broker.Api.AnalogVolumeSignalPathElement; } }
        public Broker.Api.OutputSignalPathElement Output { get { return _e as Broker.Api.OutputSignalPathElement; } }
        public Broker.Api.DsdToPcmSignalPathElement DsdToPcm { get { return _e as Broker.Api.DsdToPcmSignalPathElement; } }
        public Broker.Api.PcmToDsdSignalPathElement PcmToDsd { get { return _e as Broker.Api.PcmToDsdSignalPathElement; } }
        public Broker.Api.DsdEncapsulateSignalPathElement DsdEncapsulate { get { return _e as Broker.Api.DsdEncapsulateSignalPathElement; } }
        public Broker.Api.RaatSignalPathElement Raat { get { return _e as Broker.Api.RaatSignalPathElement; } }
        public Broker.Api.HQPlayerSignalPathElement HQPlayer { get { return _e as Broker.Api.HQPlayerSignalPathElement; } }
        public Broker.Api.TelnorexAirSignalPathElement TelnorexAir { get { return _e as Broker.Api.TelnorexAirSignalPathElement; } }
        public Broker.Api.ConvolutionSignalPathElement Convolution { get { return _e as Broker.Api.ConvolutionSignalPathElement; } }
        public Broker.Api.ParametricEQSignalPathElement ParametricEQ { get { return _e as Broker.Api.ParametricEQSignalPathElement; } }
        public Broker.Api.OHDSignalPathElement OpenHeadphones { get { return _e as Broker.Api.OHDSignalPathElement; } }
        public Broker.Api.ProceduralEQSignalPathElement ProceduralEQ { get { return _e as Broker.Api.ProceduralEQSignalPathElement; } }
        public Broker.Api.LoudnessSignalPathElement Loudness { get { return _e as Broker.Api.LoudnessSignalPathElement; } }
        public Broker.Api.UpmixingSignalPathElement Upmixing { get { return _e as Broker.Api.UpmixingSignalPathElement; } }
        public Broker.Api.SpeakerSetupSignalPathElement SpeakerSetup { get { return _e as Broker.Api.SpeakerSetupSignalPathElement; } }
        public Broker.Api.ChannelMappingSignalPathElement ChannelMapping { get { return _e as Broker.Api.ChannelMappingSignalPathElement; } }
        public Broker.Api.CrossfeedSignalPathElement Crossfeed { get { return _e as Broker.Api.CrossfeedSignalPathElement; } }
        public Broker.Api.ChannelMixingSignalPathElement ChannelMixing { get { return _e as Broker.Api.ChannelMixingSignalPathElement; } }
        public Broker.Api.EQSignalPathElement EQ { get { return _e as Broker.Api.EQSignalPathElement; } }
        public Broker.Api.BalanceSignalPathElement Balance { get { return _e as Broker.Api.BalanceSignalPathElement; } }
        public Broker.Api.DelaySignalPathElement Delay { get { return _e as Broker.Api.DelaySignalPathElement; } }
        public Broker.Api.InvertPhaseSignalPathElement InvertPhase { get { return _e as Broker.Api.InvertPhaseSignalPathElement; } }
        public Broker.Api.DspSignalPathElement DSP { get { return _e as Broker.Api.DspSignalPathElement; } }
        public Broker.Api.WirelessTransmissionSignalPathElement WirelessTransmission { get { return _e as Broker.Api.WirelessTransmissionSignalPathElement; } }
        public Broker.Api.WiredTransmissionSignalPathElement WiredTransmission { get { return _e as Broker.Api.WiredTransmissionSignalPathElement; } }
        public Broker.Api.WisaSignalPathElement Wisa { get { return _e as Broker.Api.WisaSignalPathElement; } }
        public Broker.Api.AmplifierSignalPathElement Amplifier { get { return _e as Broker.Api.AmplifierSignalPathElement; } }
        public Broker.Api.MQASignalPathElement MQA { get { return _e as Broker.Api.MQASignalPathElement; } }
        public Broker.Api.AudioDistributionSignalPathElement AudioDistribution { get { return _e as Broker.Api.AudioDistributionSignalPathElement; } }
        public Broker.Api.MultiBandEQSignalPathElement MultiBandEQ { get { return _e as Broker.Api.MultiBandEQSignalPathElement; } }
        public Broker.Api.SpeakerPlacementSignalPathElement SpeakerPlacement { get { return _e as Broker.Api.SpeakerPlacementSignalPathElement; } }
    }

    /// <summary>
    /// Two unknown elements are equal when their qualities are equal, and the hash uses only the
    /// quality to match.
    /// </summary>
    public class UnknownSignalPathElement : SignalPathElementBase, Broker.Api.UnknownSignalPathElement
    {
        private readonly SignalPathQuality _quality;

        public UnknownSignalPathElement(SignalPathQuality quality)
        {
            _quality = quality;
        }

        public override SignalPathQuality Quality { get { return _quality; } }

        public override int GetHashCode()
        {
            return Quality.GetHashCode();
        }

        public override bool Equals(object o)
        {
            var x = o as UnknownSignalPathElement;
            if (x == null)
            {
                return false;
            }
            return x.Quality == Quality;
        }
    }

    public class AnalogVolumeSignalPathElement : SignalPathElementBase, Broker.Api.AnalogVolumeSignalPathElement
    {
        private readonly SignalPathQuality _quality;

        /// <summary>
        /// Equality and hash both use the gain and the quality, so two elements with the same
        /// values compare equal.
        /// </summary>
        public AnalogVolumeSignalPathElement(SignalPathQuality quality, double gaindb)
        {
            _quality = quality;
            GainDb = gaindb;
        }

        public double GainDb { get; private set; }

        public override SignalPathQuality Quality { get { return _quality; } }

        public override string ToString()
        {
            return string.Format("AnalogVolume GainDb={0} Quality={1}", GainDb, Quality);
        }

        public override int GetHashCode()
        {
            return Quality.GetHashCode() ^ GainDb.GetHashCode();
        }

        public override bool Equals(object o)
        {
            var x = o as AnalogVolumeSignalPathElement;
            if (x == null)
            {
                return false;
            }
            return x.GainDb == GainDb && x.Quality == Quality;
        }
    }

    public class DigitalVolumeSignalPathElement : SignalPathElementBase, Broker.Api.DigitalVolumeSignalPathElement
    {
        private readonly SignalPathQuality _quality;

        /// <summary>
        /// When value is non-null, DisplayMode becomes "value" whatever display_mode was passed;
        /// for example, value "50" with display_mode "db" gives DisplayMode "value".
        /// </summary>
        public DigitalVolumeSignalPathElement(SignalPathQuality quality, double gaindb, string value = null, string display_mode = "db", string sub_type = null)
        {
            _quality = quality;
            DisplayMode = (value != null ? "value" : display_mode);
            GainDb = gaindb;
            Value = value;
            SubType = sub_type;
        }

        public string DisplayMode { get; private set; }

        public double GainDb { get; private set; }

        public string Value { get; private set; }

        public string SubType { get; private set; }

        public override SignalPathQuality Quality { get { return _quality; } }

        public override string ToString()
        {
            return string.Format("DigitalVolume DisplayMode={0} GainDb={1} Quality={2} Value={3} SubType={4}", DisplayMode, GainDb, Quality, Value, SubType);
        }

        public override int GetHashCode()
        {
            // Null strings hash as empty strings, so a null field and an empty one hash alike,
            // while Equals still tells them apart.
            return (DisplayMode ?? "").GetHashCode() ^ Quality.GetHashCode() ^ GainDb.GetHashCode() ^ (Value ?? "").GetHashCode() ^ (SubType ?? "").GetHashCode();
        }

        public override bool Equals(object o)
        {
            var x = o as DigitalVolumeSignalPathElement;
            if (x == null)
            {
                return false;
            }
            // All five properties must match, and the strings are compared by value.
            return x.GainDb == GainDb &&
                x.Quality == Quality &&
                x.DisplayMode == DisplayMode &&
                x.Value == Value &&
                x.SubType == SubType;
        }
    }

    public class HeadroomGainSignalPathElement : SignalPathElementBase, Broker.Api.HeadroomGainSignalPathElement
    {
        private readonly SignalPathQuality _quality;

        /// <summary>
        /// Same gain and quality equality scheme as the analog volume element.
        /// </summary>
        public HeadroomGainSignalPathElement(SignalPathQuality quality, double gaindb)
        {
            _quality = quality;
            GainDb = gaindb;
        }

        public double GainDb { get; private set; }

        public override SignalPathQuality Quality { get { return _quality; } }

        public override string ToString()
        {
            return string.Format("HeadroomGain GainDb={0} Quality={1}", GainDb, Quality);
        }

        public override int GetHashCode()
        {
            return Quality.GetHashCode() ^ GainDb.GetHashCode();
        }

        public override bool Equals(object o)
        {
            var x = o as HeadroomGainSignalPathElement;
            if (x == null)
            {
                return false;
            }
            return x.GainDb == GainDb && x.Quality == Quality;
        }
    }
    /// <summary>
    /// Always reports Enhanced quality whatever its settings, so the path quality becomes Enhanced
    /// when the minimum comes out Lossless.
    /// </summary>
    public class HQPlayerSignalPathElement : SignalPathElementBase, Broker.Api.HQPlayerSignalPathElement
    {
        private readonly string _filter;
        private readonly string _shaper;
        private readonly string _mode;
        private readonly int? _rate;

        public HQPlayerSignalPathElement(string filter, string shaper, string mode, int? rate)
        {
            _filter = filter;
            _shaper = shaper;
            _mode = mode;
            _rate = rate;
        }

        public override SignalPathQuality Quality { get { return SignalPathQuality.Enhanced; } }

        public string Filter { get { return _filter; } }
        public string Shaper { get { return _shaper; } }
        public string Mode { get { return _mode; } }
        public int? Rate { get { return _rate; } }

        public override string ToString()
        {
            return string.Format("HQPlayer filter={0}, shaper={1}, mode={2}, rate={3}", _filter, _shaper, _mode, _rate);
        }

        public override int GetHashCode()
        {
            // A null rate hashes like zero, but Equals tells null and zero apart, which keeps
            // equal elements hashing alike.
            return (_filter ?? "").GetHashCode() ^ (_shaper ?? "").GetHashCode() ^ (_mode ?? "").GetHashCode() ^ _rate.GetValueOrDefault().GetHashCode();
        }

        public override bool Equals(object o)
        {
            var x = o as HQPlayerSignalPathElement;
            if (x == null)
            {
                return false;
            }
            return x._filter == _filter && x._shaper == _shaper && x._rate == _rate && x._mode == _mode;
        }
    }
    /// <summary>
    /// Always reports Lossless quality; the wrapped device must not be null, because hashing and
    /// equality read its EndpointId.
    /// </summary>
    public class RaatSignalPathElement : SignalPathElementBase, Broker.Api.RaatSignalPathElement
    {
        private readonly RaatAudioDeviceBase _device;

        public RaatSignalPathElement(RaatAudioDeviceBase device)
        {
            _device = device;
        }

        /// <summary>
        /// The `as` casts give null when the device does not implement the requested API interface.
        /// </summary>
        public Broker.Api.RaatAudioDevice Device { get { return _device as Broker.Api.RaatAudioDevice; } }

        public Broker.Api.RaatServerAudioDevice RaatServerDevice { get { return _device as Broker.Api.RaatServerAudioDevice; } }

        public override SignalPathQuality Quality { get { return SignalPathQuality.Lossless; } }

        public override string ToString()
        {
            return string.Format("Raat Device={0}", _device);
        }

        public override int GetHashCode()
        {
            // Identity is the endpoint id alone, so two elements for different device objects with
            // the same endpoint are equal.
            return _device.EndpointId.GetHashCode();
        }

        public override bool Equals(object o)
        {
            var x = o as RaatSignalPathElement;
            if (x == null)
            {
                return false;
            }
            return x._device.EndpointId == _device.EndpointId;
        }
    }
}
