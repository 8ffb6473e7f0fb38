/*
 * Radiance measurement and filter objects for the transport module. A RadianceMeasurement suspends
 * its endpoint's zone, plays a measurement URL through its own zone player, and turns each play
 * feedback into a playing flag plus a status string for the caller's callbacks, raising Changed
 * when its state changes. RadianceFilterManager loads filter records from a versioned filters.json
 * under the database location into a shared list, and each RadianceFilter holds one record read
 * from JSON. After construction, state writes follow WriteBarrier and public getters read through
 * Read, on the TransportThread shared-object base.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Text;
using System.IO;
using Zalsabex.Broker.Api;
using Zalsabex;
using Zalsabex.Concurrency;
using Zalsabex.Audio;
using Zalsabex.JSONExtensions;
using Base;
using Eldelin.Broker;
using VolumeLeveling = Zalsabex.Broker.Api.VolumeLeveling;

namespace Zalsabex.Broker.Transport
{
    public partial class Module : SharedObject<Module, TransportThread>, Api.Transport
    {
    }

    #region Radiance

    /// <summary>
    /// One measurement session on a single endpoint, identified by Key; IsPlaying, DescriptionKey
    /// and Volume are the state observers see through Changed.
    /// </summary>
    internal class RadianceMeasurement : SharedObject<RadianceMeasurement, TransportThread>, Api.RadianceMeasurement
    {
        readonly Module _module;
        readonly ZonePlayer _zoneplayer;
        bool _isplaying;

        public string Key { get; private set; }
        public Api.Endpoint Endpoint { get; private set; }

        public string DescriptionKey { get { return Read(self => self._descriptionkey); } }
        /// <summary>
        /// _descriptionkey and _volume are only meaningful while playing; SetPlaying(false) resets
        /// both to null.
        /// </summary>
        string _descriptionkey;
        public double? Volume { get { return Read(self => self._volume); } }
        double? _volume;
        public bool IsPlaying { get { return Read(self => self._isplaying); } }


        /// <summary>
        /// The zone is suspended first, and then a zone player is built over this one endpoint
        /// alone.
        /// </summary>
        public RadianceMeasurement(Module module, string key, Endpoint ep)
        {
            _module = module;
            Key = key;
            Endpoint = ep;
            Endpoint.Zone.Suspend();
            _zoneplayer = ZonePlayerFactory.Create(module._state, new Endpoint[] { ep });
        }

        /// <summary>
        /// Writes and fires Changed only on a real change, so repeated Time feedback while playing
        /// raises no event.
        /// </summary>
        void SetPlaying(bool isplaying)
        {
            if (isplaying != _isplaying)
            {
                WriteBarrier();
                _isplaying = isplaying;
                if (!isplaying)
                {
                    _descriptionkey = null;
                    _volume = null;
                }
                OnChanged();
            }
        }

        /// <summary>
        /// Only logs the size of the data and completes at once with Success.
        /// </summary>
        public Task<Base.Result> Submit(ByteBuffer wavdata)
        {
            Base.Log.WriteInfo($"measurement submitted: [{wavdata.Length} bytes]");

            return Task.FromResult(new Base.Result(Base.Status.Success));
        }

        /// <summary>
        /// cb_nonfinal receives Loading and Playing, cb_time receives seek positions in
        /// milliseconds, and cb_final receives a status for each stop feedback handled below.
        /// </summary>
        public void Play(string description_key, string url, ResultCallback cb_nonfinal, ResultCallback cb_final, Action<int> cb_time)
        {
            WriteBarrier();
            _descriptionkey = description_key;

            // The previous play on this zone player is stopped before the new one starts.
            Stop();

            // Media id 0 at the Internet location matches PlayableMeasurementSignal, which the
            // play call below passes as its playable.
            var playabin = new AudioPlaybackInfo(0, Locations.Internet, url);

            // Leveling is off, so the measured signal passes through the endpoint's normal
            // processing without level changes.
            var pp = playabin.GetPlayParameters(leveling: VolumeLeveling.Off);

            // Each handled case updates IsPlaying before calling back, so a callback that reads
            // IsPlaying already sees the new state.
            _zoneplayer.Play(PlayMode.Play, pp, PlayableMeasurementSignal.Instance, null, url, delegate (Zalsabex.Audio.PlayFeedback feedback)
            {
                switch (feedback.FeedbackType)
                {
                    // Loading is reported as "Loading" and is not final. Playback is still
                    // treated as running here.
                    case PlayFeedbackType.Loading:
                        SetPlaying(true);
                        cb_nonfinal(new Base.Status("Loading"));
                        break;
                    case PlayFeedbackType.Playing:
                        SetPlaying(true);
                        cb_nonfinal(new Base.Status("Playing"));
                        break;
                    case PlayFeedbackType.Time:
                        SetPlaying(true);
                        cb_time(feedback.SeekMilliseconds);
                        break;
                    case PlayFeedbackType.StoppedUser:
                        SetPlaying(false);
                        cb_final(new Base.Status("StoppedUser"));
                        break;
                    case PlayFeedbackType.StoppedNaturally:
                        SetPlaying(false);
                        cb_final(new Base.Status("StoppedNatural"));
                        break;

                    // networking screwed up, it's not the broker's fault
                    // but it does mean that the measurement of the endpoint has failed and we cannot proceed, simply fail with eb failure
                    case PlayFeedbackType.StoppedLostEndpoint:
                        SetPlaying(false);
                        cb_final(new Base.Status("StoppedLostEndpoint"));
                        break;

                    // Cleared and StoppedEndpointReleased are both reported as a user stop.
                    case PlayFeedbackType.Cleared:
                        SetPlaying(false);
                        cb_final(new Base.Status("StoppedUser"));
                        break;
                    case PlayFeedbackType.StoppedUnderrun:
                        SetPlaying(false);
                        cb_final(new Base.Status("StoppedUnderrun"));
                        break;
                    // StoppedCorruptMedia and StoppedError share the StoppedError status, so
                    // callers cannot tell them apart.
                    case PlayFeedbackType.StoppedCorruptMedia:
                        SetPlaying(false);
                        cb_final(new Base.Status("StoppedError"));
                        break;
                    case PlayFeedbackType.StoppedMissingCodec:
                        SetPlaying(false);
                        cb_final(new Base.Status("StoppedMissingCodec"));
                        break;
                    case PlayFeedbackType.StoppedMediaTooSlow:
                        SetPlaying(false);
                        cb_final(new Base.Status("StoppedMediaTooSlow"));
                        break;
                    case PlayFeedbackType.StoppedError:
                        SetPlaying(false);
                        cb_final(new Base.Status("StoppedError"));
                        break;
                    // Failures to open the media or the device carry a Failed prefix instead of
                    // Stopped.
                    case PlayFeedbackType.StoppedOpenFailed:
                        SetPlaying(false);
                        cb_final(new Base.Status("FailedOpenFailed"));
                        break;
                    case PlayFeedbackType.StoppedEndpointReleased:
                        SetPlaying(false);
                        cb_final(new Base.Status("StoppedUser"));
                        break;
                    // A control stop is reported the same way as a lost endpoint.
                    case PlayFeedbackType.StoppedControl:
                        SetPlaying(false);
                        cb_final(new Base.Status("StoppedLostEndpoint"));
                        break;
                    case PlayFeedbackType.StoppedDeviceOpenFailed:
                        SetPlaying(false);
                        cb_final(new Base.Status("FailedDeviceOpenFailed"));
                        break;
                    case PlayFeedbackType.StoppedDeviceInUse:
                        SetPlaying(false);
                        cb_final(new Base.Status("FailedDeviceInUse"));
                        break;
                    case PlayFeedbackType.StoppedDeviceInitFailed:
                        SetPlaying(false);
                        cb_final(new Base.Status("FailedDeviceInitFailed"));
                        break;
                    // Any other feedback is ignored: no callback and no change to IsPlaying.
                    default:
                        break;
                }
            });
            // Fires Changed for the new description key even before any feedback arrives.
            OnChanged();
        }

        public void Stop(bool user = true)
        {
            _zoneplayer.Stop(true);
        }

        public void Cleanup()
        {
            // Stops before disposing the zone player.
            _zoneplayer.Stop(true);
            _zoneplayer.Dispose();
        }

        /// <summary>
        /// Fires Changed only when the value differs; null is a valid value.
        /// </summary>
        public void ReflectVolume(double? volume)
        {
            if (volume != _volume)
            {
                WriteBarrier();
                _volume = volume;
                OnChanged();
            }
        }

        /// <summary>
        /// Queues the module's AbortMeasurement for this Key through Post instead of calling it
        /// directly.
        /// </summary>
        public void Cancel()
        {
            Post(clientcx => _module.AbortMeasurement(Key));
        }

        internal void OnChanged()
        {
            FireEvent(ChangedEvent, h => h(this));
        }

        public event Action<Api.RadianceMeasurement> Changed { add { AddHandler(ChangedEvent, value); } remove { RemoveHandler(ChangedEvent, value); } }
        /// <summary>
        /// A single static event key serves all instances; subscription and firing go through the
        /// SharedObject handler methods.
        /// </summary>
        static Event<Action<Api.RadianceMeasurement>> ChangedEvent = new Event<Action<Api.RadianceMeasurement>>();

        /// <summary>
        /// Stateless playable for the measurement signal; the private constructor leaves Instance
        /// as the only object.
        /// </summary>
        public class PlayableMeasurementSignal : IPlayable
        {
            PlayableMeasurementSignal()
            {
            }
            public static readonly PlayableMeasurementSignal Instance = new PlayableMeasurementSignal();

            public Guid LocationId { get { return Locations.Internet; } }
            public long MediaId { get { return 0; } }
        }
    }
    #endregion

    #region Filters

    /// <summary>
    /// Holds the stored filters, read once at construction from filters.json in a Radiance folder
    /// under the database location.
    /// </summary>
    public class RadianceFilterManager {
        /// <summary>
        /// filters.json must carry exactly this version; any other value is rejected during
        /// loading.
        /// </summary>
        const int CurrentFiltersJsonVersion = 1;

        readonly Module _module;
        readonly string _filterdir, _filtersjsonpath;
        readonly SharedList<Api.RadianceFilter, TransportThread> _filters = new SharedList<Api.RadianceFilter, TransportThread>();
        
        public RadianceFilterManager(Module module) {
            _module = module;
            _filterdir = Path.Combine (_module._state.Config.DatabaseLocation, "Radiance");
            _filtersjsonpath = Path.Combine(_filterdir, "filters.json");
            if (!Directory.Exists(_filterdir)) {
                Directory.CreateDirectory(_filterdir);
            }

            // preload filter info
            try {
                // A missing file leaves the list empty. A version mismatch, bad JSON or a
                // malformed entry is caught and logged as a warning instead of failing
                // construction.
                if (File.Exists(_filtersjsonpath)) {
                    var j = JSON.JsonDecode(File.ReadAllText(_filtersjsonpath));
                    var version = j.GetInt("version");

                    if (version != CurrentFiltersJsonVersion) {
                        throw new Exception($"I don't understand how to open filter file with version={version}");
                    }
                    // Entries are added one at a time, so a bad entry ends the loop while the
                    // filters read before it stay in the list.
                    foreach (var f in (List<object>)j.GetList("filters")) {
                        _filters.Add(new RadianceFilter(f));
                    }
                }
            } catch (Exception e) {
                Log.WriteWarning ($"[radiance] while loading filter info from {_filtersjsonpath}: {e}");
            }
        }

        public void SyncFilters() {
        }

        public DataList<Api.RadianceFilter> All => _filters;
    }

    public class RadianceFilter : SharedObject<RadianceFilter, TransportThread>, Api.RadianceFilter
    {
        string _filter_id;
        DateTime _measure_timestamp;
        string _endpoint_display_name;
        Sooid _endpoint_id;
        string _broker_display_name;
        Guid _broker_id;
        
        /// <summary>
        /// The ID key is camelCase "filterId" while the others are snake_case. Guid.Parse throws on
        /// a malformed broker_id, and the manager's loader catches that.
        /// </summary>
        public RadianceFilter(object jobj)
        {
            _filter_id = jobj.GetString("filterId");
            _measure_timestamp = jobj.GetDateTime("timestamp");
            _endpoint_display_name = jobj.GetString("endpoint_display_name");
            _endpoint_id = Sooid.Parse(jobj.GetString("endpoint_id"));
            _broker_id = Guid.Parse(jobj.GetString("broker_id"));
            _broker_display_name = jobj.GetString("broker_display_name");
        }

        public string FilterId => _filter_id;
        public DateTime MeasureTimestamp => _measure_timestamp;
        public string EndpointDisplayName => _endpoint_display_name;
        public Sooid EndpointId => _endpoint_id;
        public Guid BrokerId => _broker_id;
        public string BrokerDisplayName => _broker_display_name;

        internal void OnChanged()
        {
            FireEvent(ChangedEvent, h => h(this));
        }

        public event Action<Api.RadianceFilter> Changed { add { AddHandler(ChangedEvent, value); } remove { RemoveHandler(ChangedEvent, value); } }
        static Event<Action<Api.RadianceFilter>> ChangedEvent = new Event<Action<Api.RadianceFilter>>();
    }
    #endregion
}
