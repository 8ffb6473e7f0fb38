/*
 * Keeps the broker's machine name and update mode, loading both from stored properties in the
 * constructor and writing them back through SetMachineName and SetUpdateMode. Those setters make
 * their changes through Post after WriteBarrier and then fire Changed. Readers get values through
 * Read, except ThreadSafeMachineName, which returns the field directly. Device type and class come
 * from the State's config, and most other Api.Settings members throw NotSupportedException.
 */
using System;

using Base;
using Eldelin.Concurrency;

namespace Eldelin.Broker
{
    public class Settings : SharedObject<Settings,MiscThread>, Api.Settings
    {
        public event Action<Api.Settings> Changed
        {
            add    { AddHandler(ChangedEvent, value); }
            remove { RemoveHandler(ChangedEvent, value); }
        }
        /// <summary>
        /// The Event key is a static field shared by every Settings instance, and FireEvent passes
        /// this to each handler.
        /// </summary>
        private static Event<Action<Api.Settings>> ChangedEvent = new Event<Action<Api.Settings>>();
        internal void OnChanged() { FireEvent(ChangedEvent, h => h(this)); }

        public event Action<Settings> MachineNameChanged
        {
            add    { AddHandler(MachineNameChangedEvent, value); }
            remove { RemoveHandler(MachineNameChangedEvent, value); }
        }
        private static Event<Action<Settings>> MachineNameChangedEvent = new Event<Action<Settings>>();
        internal void OnMachineNameChanged() { FireEvent(MachineNameChangedEvent, h => h(this)); }

        internal Settings(State state)
        {
            _state = state;

            // A null or empty stored name falls back to the computed default, which is not written
            // back to the store.
            _machine_name = _prop_machine_name.String;
            if (String.IsNullOrEmpty(_machine_name))
            {
                _machine_name = MachineNameDefault;
            }

            // A missing update mode is written as the config default's name before parsing, so the
            // store has a value after construction.
            if (!_prop_update_mode.Exists)
            {
                _prop_update_mode.String = _state.Config.UpdateModeDefault.ToString();
            }
            try
            {
                _update_mode = Utils.Parse<Api.UpdateMode>(_prop_update_mode.String);
            }
            catch
            {
                // If the stored text does not parse, for example a name no UpdateMode value has,
                // the config default replaces both the field and the stored text.
                _update_mode = _state.Config.UpdateModeDefault;
                _prop_update_mode.String = _state.Config.UpdateModeDefault.ToString();
            }
     }
        /// <summary>
        /// MemberwiseClone gives the copy the same stored property objects and _state.
        /// </summary>
        protected override Settings Copy() { return (Settings)MemberwiseClone(); }

        public string MachineName { get { return Read(self => self._machine_name); } }
        /// <summary>
        /// Reads the field directly, unlike MachineName, which goes through Read.
        /// </summary>
        public string ThreadSafeMachineName { get { return  _machine_name; } }

        /// <summary>
        /// Uses Environment.MachineName, whereas MachineNameBase returns Base.Utils.MachineName;
        /// these are two separate sources.
        /// </summary>
        private static string GetBaseMachineName() { return System.Environment.MachineName; }
        public string MachineNameBase
        {
            get { return Base.Utils.MachineName!; }
        }
        public string MachineNameDefault
        {
            get
            {
                // Computed on first read and cached in _default_machine_name. One trailing
                // ".local" is removed before Base.Utils.AppNameModifier is appended, so
                // "studio.local" becomes "studio" and "a.local.local" keeps "a.local".
                if (_default_machine_name == null)
                {
                    string basename = GetBaseMachineName();
                    if (basename.EndsWith(".local"))
                    {
                        basename = basename.Substring(0,basename.Length - ".local".Length);
                    }
                    _default_machine_name = basename + Base.Utils.AppNameModifier;
                }
                return _default_machine_name;
            }
        }

        /// <summary>
        /// Several types share a class: RaatServer, EamesServer and VelneNia all map to Server, and
        /// ZalsabexNode maps to Core rather than Node. Any type not listed throws
        /// InvalidOperationException, which DeviceClass passes on to its caller.
        /// </summary>
        private Api.DeviceClass _DeviceTypeToDeviceClass(Api.DeviceType c)
        {
            switch(c)
            {
                case Api.DeviceType.ZalsabexCore:    return(Api.DeviceClass.ZalsabexCore);
                case Api.DeviceType.GenericUpnp: return(Api.DeviceClass.UPnP);
                case Api.DeviceType.RaatServer:  return(Api.DeviceClass.Server);
                case Api.DeviceType.EamesServer: return(Api.DeviceClass.Server);
                case Api.DeviceType.JasperCore:  return(Api.DeviceClass.Core);
                case Api.DeviceType.JasperNode:  return(Api.DeviceClass.Node);
                case Api.DeviceType.ZalsabexNode:    return(Api.DeviceClass.Core);
                case Api.DeviceType.ClusterNode: return(Api.DeviceClass.Node);
                case Api.DeviceType.VelneNia:  return(Api.DeviceClass.Server);
                default: throw new System.InvalidOperationException();
            }
        }
        public Api.DeviceType  DeviceType  { get { return _state.Config.DeviceType; } }
        public Api.DeviceClass DeviceClass { get { return _DeviceTypeToDeviceClass(_state.Config.DeviceType); } }

        public bool UpdatesSupported { get { return Updates.Instance.IsSupported; } }
        public Api.UpdateMode UpdateModeDefault => _state.Config.UpdateModeDefault;
        public Api.UpdateMode UpdateMode{ get { return Read(self => self._update_mode); } }

        /// <summary>
        /// From here to SetOnDemandAnalysisSpeed these settings are not offered, and their getters
        /// and setters throw NotSupportedException. SetDsdToPcmGain is the only setter that accepts
        /// its argument without throwing.
        /// </summary>
        public Guid? ImportLocationId { get { throw new NotSupportedException(); } }
        public void SetImportLocationId(Guid? value) { throw new NotSupportedException(); }

        public bool EnableValbedorStreamingSupported { get { throw new NotSupportedException(); } }
        public bool EnableValbedorStreamingDefault { get { throw new NotSupportedException(); } }
        public bool EnableValbedorStreaming { get { throw new NotSupportedException(); } }

        public bool EnableSqueezeboxSupported { get { throw new NotSupportedException(); } }
        public bool EnableSqueezeboxDefault { get { throw new NotSupportedException(); } }
        public bool EnableSqueezebox { get { throw new NotSupportedException(); } }

        public bool NetworkHasSqueezeboxActivity { get { throw new NotSupportedException(); } }

        public bool AnalysisSupported { get { throw new NotSupportedException(); } }
        public Api.AnalysisSpeed AnalysisSpeedDefault { get { throw new NotSupportedException(); } }
        public Api.AnalysisSpeed AnalysisSpeed { get { throw new NotSupportedException(); } }

        public bool OnDemandAnalysisSpeedSupported { get { throw new NotSupportedException(); } }
        public Api.AnalysisSpeed OnDemandAnalysisSpeedDefault { get { throw new NotSupportedException(); } }
        public Api.AnalysisSpeed OnDemandAnalysisSpeed { get { throw new NotSupportedException(); } }

        public bool EnableServerSupported { get { throw new NotSupportedException(); } }
        public bool EnableServerDefault { get { throw new NotSupportedException(); } }
        public bool EnableServer { get { throw new NotSupportedException(); } }

        public bool DsdToPcmFilterSupported { get { throw new NotSupportedException(); } }
        public string DsdToPcmFilter { get { throw new NotSupportedException(); } }
        public string DsdToPcmFilterDefault{ get { throw new NotSupportedException(); } }
        public Api.DataList<string> SupportedDsdToPcmFilterValues { get { throw new NotSupportedException(); } }

        public void SetDsdToPcmFilter(string filter) { throw new NotSupportedException(); }

        internal double InternalDsdToPcmGain { get { throw new NotSupportedException(); } }

        //Api.Settings implementation
        public bool DsdToPcmGainSupported { get { throw new NotSupportedException(); } }
        public double DsdToPcmGain { get { throw new NotSupportedException(); } }
        public double DsdToPcmGainDefault { get { throw new NotSupportedException(); } }

        public void SetDsdToPcmGain(double gain) { } // allow it to be called, but do nothing.

        public bool ParallelAnalysisSupported { get { throw new NotSupportedException(); } }
        public int ParallelAnalysisDefault { get { throw new NotSupportedException(); } }
        public int ParallelAnalysis { get { throw new NotSupportedException(); } }
        public int ParallelAnalysisEffective { get { throw new NotSupportedException(); } }
        public int ParallelAnalysisMaxValue { get { throw new NotSupportedException(); } }

        public void SetParallelAnalysis(int parallel) { throw new NotSupportedException(); }

        public int BackgroundWorkScheduledStartSecondsAfterMidnight { get { throw new NotSupportedException(); } }
        public int BackgroundWorkScheduledEndSecondsAfterMidnight { get { throw new NotSupportedException(); } }
        public bool BackgroundWorkSchedulingDisabled { get { throw new NotSupportedException(); } }
        public void SetBackgroundWorkSchedule(int startSecondsAfterMidnight, int endSecondsAfterMidnight) { throw new NotSupportedException(); }
        public void SetBackgroundWorkSchedulingDisabled(bool disabled) { throw new NotSupportedException(); }

        public void SetEnableServer(bool enable) { throw new NotSupportedException(); }
        public void SetEnableValbedorStreaming(bool enable) { throw new NotSupportedException(); }
        public void SetEnableSqueezebox(bool enable) {  throw new NotSupportedException();  }
        public void SetAnalysisSpeed(Api.AnalysisSpeed speed) {  throw new NotSupportedException();  }
        public void SetOnDemandAnalysisSpeed(Api.AnalysisSpeed speed) { throw new NotSupportedException(); }
        public void SetUpdateMode(Api.UpdateMode mode, ResultCallback cb_result)
        {
            Post(() =>
            {
                // The support check comes before WriteBarrier and any write, so an unsupported
                // request throws with the field, store and listeners untouched.
                if (!UpdatesSupported) throw new InvalidOperationException("attempted to set unsupported setting");
                WriteBarrier();

                // The field and the stored text are updated together, so the next construction
                // parses back the same mode.
                _update_mode = mode;
                _prop_update_mode.String = mode.ToString();

                OnChanged();

                // Unlike SetMachineName, the callback is invoked directly inside the posted work,
                // not posted back to the client context.
                cb_result(Status.Success);
            });
        }

        public void SetMachineName(string machinename,ResultCallback cb_result)
        {
            Post(clientcx => {
                WriteBarrier();

                // Trimming comes first, so " Den " is stored as "Den", and null or whitespace-only
                // input reaches the empty branch.
                machinename = machinename?.Trim();
                if (String.IsNullOrEmpty(machinename))
                {
                    // Deleting the stored name, instead of saving the default, lets the
                    // constructor recompute the default on the next load.
                    _prop_machine_name.Delete();
                    _machine_name = MachineNameDefault;
                }
                else
                {
                    _prop_machine_name.String = machinename;
                    _machine_name = machinename;
                }

                // Changed fires before MachineNameChanged, and both fire even when the name has
                // not changed.
                OnChanged();
                OnMachineNameChanged();

                clientcx.Post(() => { cb_result(Status.Success); });
            });
        }

        /// <summary>
        /// Stored property named machine_name. The constructor reads it, and SetMachineName writes
        /// or deletes it.
        /// </summary>
        private EldelinSettings _prop_machine_name = new EldelinSettings("machine_name");
        private string          _machine_name;
        /// <summary>
        /// Null until MachineNameDefault is first read.
        /// </summary>
        private string          _default_machine_name;

        /// <summary>
        /// Stored property holding the UpdateMode name as text; _update_mode mirrors its parsed
        /// value.
        /// </summary>
        private EldelinSettings _prop_update_mode = new EldelinSettings("update_mode");
        private Api.UpdateMode  _update_mode;

        /// <summary>
        /// Shared broker State, used here for its Config defaults and device type.
        /// </summary>
        readonly State _state;
    }
}
