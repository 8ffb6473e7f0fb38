/*
 * Holds one endpoint's signal path: its current list of elements, an overall quality worked out
 * from them, a clipping flag and a processing speed, and it raises Changed when these move. Public
 * notifications are posted to the transport thread through SharedState, and properties read
 * through Read. Update swaps the element list only when it differs, recomputes quality, and logs a
 * complete path after a debounce. Clipping is time-based: each clip event stamps a time, and a
 * repeating 250 ms timer re-checks until 450 ms have passed with no clip.
 */
using System;
using System.Linq;
using System.Text;
using System.Collections.Generic;
using Eldelin.Concurrency;

namespace Eldelin.Broker.Transport 
{
    public class SignalPath : SharedObject<SignalPath,TransportThread>, Api.SignalPath 
    {
        internal void Clear()
        {
            Update(new SignalPathElement[]{});
        }

        public SignalPath(Sooid endpointid)
        {
            _endpointid = endpointid;
            // _elements starts empty, so this call returns at the equality check in Update without
            // setting quality or firing Changed.
            Update(new SignalPathElement[]{});
        }

        protected override SignalPath Copy()
        {
            // MemberwiseClone is shallow, so the copy shares the same _elements list object.
            return (SignalPath) MemberwiseClone();
        }

        private DateTime _last_samples_clipped_event = DateTime.MinValue;

        public void ClearClipping()
        {            
            SharedState<TransportThread>.Post(() =>
            {
                _last_samples_clipped_event = DateTime.MinValue;
                _UpdateIsClipping();
            });
        }

        private void _UpdateIsClipping()
        {
            // Example: a clip at t sets the flag; the timer at t+250 finds 250 < 450 and re-arms;
            // at t+500 it finds 500 ≥ 450, clears the flag and stops.
            var now_is_clipping = (DateTime.UtcNow - _last_samples_clipped_event).TotalMilliseconds < 450;
            if (now_is_clipping != _is_clipping)
            {
                WriteBarrier();
                _is_clipping = now_is_clipping;
                OnChanged();
            }
            if (_is_clipping)
            {
                _SetClipTimer();
            }
        }

        public void NotifySamplesClipped(int nsamples)
        {
            SharedState<TransportThread>.Post(() =>
            {
                // Zero-sample reports leave the last clip time unchanged, so they cannot extend
                // the clipping window.
                if (nsamples == 0) return;
                var now = DateTime.UtcNow;

                _last_samples_clipped_event = now;
                _UpdateIsClipping();
            });
        }

        private void _SetClipTimer()
        {
            // At most one timer is outstanding at a time, so a burst of clips does not stack
            // timers.
            if (!_timer_pending)
            {
                _timer_pending = true; 
                CallingThread.Current.AddOneShotTimer(250, () =>
                {
                    _timer_pending = false;
                    _UpdateIsClipping();
                });
            }
        }

        public void NotifyProcessingSpeed(double? speed)
        {
            // The logger is updated at once on the calling thread; the stored value changes later,
            // when the posted action runs.
            TransportLogger.UpdateProcessingSpeed(_endpointid, speed);
            SharedState<TransportThread>.Post(() =>
            {
                WriteBarrier();
                _processing_speed = speed;
                OnChanged();
            });
        }

        public double? ProcessingSpeed
        {
            get { return Read(self => self._processing_speed); }
        }

        public bool IsClipping
        {
            get { return Read(self => self._is_clipping); }
        }

        /// <summary>
        /// Every call starts its own 500 ms timer, but only the timer whose text is still the
        /// latest writes it, so rapid changes log only the final path.
        /// </summary>
        private void DebounceTrace(string signalpath)
        {
            _last_signalpath = signalpath;
            CallingThread.Current.AddOneShotTimer(500, () =>
            {
                if (_last_signalpath == signalpath)
                {
                    Debug.WriteInfo(signalpath);
                }
            });
        }

        internal void Update(IEnumerable<SignalPathElement> elements)
        {
            // An update with the same count and pairwise-equal elements returns without a write
            // barrier or a Changed event.
            var apx = elements.Select(x => new ApiSignalPathElement(x)).ToList();
            if (apx.Count == _elements.Count)
            {
                var dirty = false;
                for (var i = 0; i < apx.Count; i++)
                {
                    if (!apx[i].Equals(_elements[i]))
                    {
                        dirty = true;
                        break;
                    }
                }
                if (!dirty) return;
            }
            
            WriteBarrier();
            _elements.Replace(apx);
            if (_elements.Count == 0)
            {
                _quality = Api.SignalPathQuality.Unsupported;
            }
            else
            {
                // Quality is the lowest enum value among the elements, with Internal counted as
                // PerfectlyBitMatched so internal stages never pull it down.
                _quality = (Api.SignalPathQuality) _elements.Min(x => x.Quality == Api.SignalPathQuality.Internal ? (int) Api.SignalPathQuality.PerfectlyBitMatched : (int) x.Quality);

                if (_quality == Api.SignalPathQuality.PerfectlyBitMatched)
                {
                    // If any element reports NotPerfect, a PerfectlyBitMatched result becomes
                    // NotPerfect, wherever NotPerfect sits in the enum order.
                    if (_elements.Any(x => x.Quality == Api.SignalPathQuality.NotPerfect))
                    {
                        _quality = Api.SignalPathQuality.NotPerfect;
                    }
                }
            }

            // Only a path with both a source and an output is traced and logged. Resetting
            // _last_tostring otherwise makes the next complete path log even if its text matches
            // the previous one.
            if (elements.Any(x => x is SourceSignalPathElement) && elements.Any(x => x is OutputSignalPathElement))
            {
                var sp = ToString();
                if (_last_tostring != sp)
                {
                    DebounceTrace(sp);
                    TransportLogger.UpdateSignalPath(_endpointid, elements, _quality);
                    _last_tostring = sp;
                }
            }
            else
            {
                _last_tostring = null; 
            }


            // Changed fires on every non-identical update, whether or not the path was logged.
            OnChanged();
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.AppendFormat("\n--[ SignalPath ]---------------------------------------------\n");
            sb.AppendFormat("SignalPath Quality = {0}\n", _quality);
            sb.AppendFormat("Elements:\n");
            foreach (var element in _elements)
            {
                sb.AppendFormat("    {0}\n", element);
            }
            sb.AppendFormat("------------------------------------------------------------");
            return sb.ToString();
        }

        public Api.SignalPathQuality Quality 
        {
            get { return Read(self => self._quality); }
        }

        public Api.DataList<Api.SignalPathElement> Elements
        {
            // Returns the shared list itself, not a value taken through Read.
            get { return _elements; }
        }

        private void OnChanged()
        {
            FireEvent<Action<Api.SignalPath>>(ChangedEvent, h => h(this));
        }

        event Action<Api.SignalPath> Api.SignalPath.Changed
        {
            add { AddHandler(ChangedEvent, value); }
            remove { RemoveHandler(ChangedEvent, value); }
        }

        private static Event<Action<Api.SignalPath>> ChangedEvent = new Event<Action<Api.SignalPath>>();

        private readonly SharedList<Api.SignalPathElement, TransportThread> _elements = new SharedList<Api.SignalPathElement, TransportThread>();
        Api.SignalPathQuality _quality;
        Sooid _endpointid;
        bool _timer_pending;
        bool _is_clipping;
        double? _processing_speed;
        string _last_signalpath;
        string _last_tostring;
    }

    /// <summary>
    /// Each element gets an id from a static counter shared by all non-generic subclasses, starting
    /// at 1.
    /// </summary>
    public abstract class SignalPathElementBase : SignalPathElement
    {
        private static int _uniqueidgen;
        readonly int _uniqueid;

        public SignalPathElementBase()
        {
            _uniqueid = ++_uniqueidgen;
        }

        public abstract Api.SignalPathQuality Quality { get; }

        public int UniqueId { get { return _uniqueid; } }
    }    

    /// <summary>
    /// The static counter exists once per closed type T, so ids are unique only within one element
    /// type and can repeat across types.
    /// </summary>
    public abstract class SignalPathElementBase<T> : SharedObject<T,TransportThread>, SignalPathElement where T : SignalPathElementBase<T>
    {
        private static int _uniqueidgen;
        readonly int _uniqueid;

        public SignalPathElementBase()
        {
            _uniqueid = ++_uniqueidgen;
        }

        public abstract Api.SignalPathQuality Quality { get; }

        public int UniqueId { get { return _uniqueid; } }
    }
}
