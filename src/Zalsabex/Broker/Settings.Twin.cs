/*
 * Keeps the broker's machine name and update mode. Each is stored through an EldelinSettings entry
 * and mirrored in a field. The constructor loads both values and falls back to defaults from the
 * config or from the host name. Getters read through Read on the shared object. Mutators Post
 * their work to the MiscThread, call WriteBarrier before changing fields, fire the change events
 * and report Success. Most other members of the settings API throw NotSupportedException or return
 * fixed values.
 */
namespace Zalsabex.Broker
{
    using System;
    using Zalsabex.Broker.Api;
    using ApiDeviceType = Zalsabex.Broker.Api.DeviceType;
    using Zalsabex.Concurrency;
    using Base;

    public class Settings : SharedObject<Settings, MiscThread>, Zalsabex.Broker.Api.Settings
    {
        #region private

        private readonly State _state;
        private string _machine_name;
        private string _default_machine_name;
        private UpdateMode _update_mode;

        /// <summary>
        /// These key strings name the stored entries; renaming them would orphan values already
        /// saved.
        /// </summary>
        private Eldelin.EldelinSettings _prop_machine_name = new Eldelin.EldelinSettings("machine_name");
        private Eldelin.EldelinSettings _prop_update_mode = new Eldelin.EldelinSettings("update_mode");

        internal Settings(State state)
        {
            _state = state;

            _machine_name = _prop_machine_name.String;
            // A missing or empty stored name is replaced by MachineNameDefault in memory only.
            // Nothing is written back, so the default keeps following the host name.
            if (string.IsNullOrEmpty(_machine_name))
            {
                _machine_name = MachineNameDefault;
            }

            // On first run the config default is written out as text, so the parse below always
            // has a stored value to read.
            if (!_prop_update_mode.Exists)
            {
                _prop_update_mode.String = _state.Config.UpdateModeDefault.ToString();
            }
            try
            {
                // If the stored text does not parse as an UpdateMode, both the field and the
                // stored entry are reset to the config default. The next startup then parses
                // cleanly.
                _update_mode = _prop_update_mode.String.Parse<UpdateMode>();
            }
            catch
            {
                _update_mode = _state.Config.UpdateModeDefault;
                _prop_update_mode.String = _state.Config.UpdateModeDefault.ToString();
            }
        }

        protected override Settings Copy()
        {
            // This is a shallow copy: the clone shares _state and both EldelinSettings objects
            // with the original.
            return (Settings)this.MemberwiseClone();
        }

        public string MachineName
        {
            get
            {
                return Read(self => self._machine_name);
            }
        }

        public string ThreadSafeMachineName
        {
            // Returns the field directly instead of going through Read the way MachineName does.
            get { return _machine_name; }
        }

        private static string GetBaseMachineName()
        {
            return Environment.MachineName;
        }

        public string MachineNameBase
        {
            get
            {
                // This uses AppEnvironment.MachineName, while MachineNameDefault builds on
                // Environment.MachineName through GetBaseMachineName.
                return AppEnvironment.MachineName;
            }
        }

        public string MachineNameDefault
        {
            get
            {
                // The default is computed once and cached. For example, host "studio.local"
                // becomes "studio" plus AppEnvironment.AppNameModifier. The comparison is ordinal
                // and case-sensitive, so "STUDIO.LOCAL" keeps its suffix.
                if (null == _default_machine_name)
                {
                    var name = GetBaseMachineName();
                    if (name.EndsWith(".local", StringComparison.Ordinal))
                    {
                        name = name.Substring(0, name.Length - ".local".Length);
                    }
                    _default_machine_name = name + AppEnvironment.AppNameModifier;
                }
                return _default_machine_name;
            }
        }

        DeviceClass _DeviceTypeToDeviceClass(ApiDeviceType c)
        {
            // Several device types share a class; for example ZenStream, Zone and ZenQueen all map
            // to MusicDevice. Any type not listed throws, so DeviceClass throws for such a
            // configured DeviceType.
            switch (c)
            {
                case ApiDeviceType.Server: return DeviceClass.VelneNia;
                case ApiDeviceType.Speaker: return DeviceClass.Speaker;
                case ApiDeviceType.ZenStream: return DeviceClass.MusicDevice;
                case ApiDeviceType.Zone: return DeviceClass.MusicDevice;
                case ApiDeviceType.Computer: return DeviceClass.ZalsabexControl;
                case ApiDeviceType.Ipad: return DeviceClass.ZalsabexRemote;
                case ApiDeviceType.Iphone: return DeviceClass.ZalsabexControl;
                case ApiDeviceType.Android: return DeviceClass.ZalsabexRemote;
                case ApiDeviceType.ZenQueen: return DeviceClass.MusicDevice;
                default:
                    throw new InvalidOperationException();
            }
        }
        public ApiDeviceType DeviceType
        {
            get { return _state.Config.DeviceType; }
        }
        public DeviceClass DeviceClass
        {
            get { return _DeviceTypeToDeviceClass(_state.Config.DeviceType); }
        }

        #endregion private

        #region public

        public event Action<Zalsabex.Broker.Api.Settings> Changed
        {
            // Handlers are stored under the static Event keys declared at the end of the class,
            // not in a field of this instance.
            add { AddHandler(ChangedEvent, value); }
            remove { RemoveHandler(ChangedEvent, value); }
        }

        public event Action<Settings> MachineNameChanged
        {
            add { AddHandler(MachineNameChangedEvent, value); }
            remove { RemoveHandler(MachineNameChangedEvent, value); }
        }

        #region Updates

        public bool UpdatesSupported
        {
            get
            {
                // This depends only on Updates.Instance, not on this object's state, and
                // SetUpdateMode checks it before every write.
                return Updates.Instance.IsSupported;
            }
        }

        public UpdateMode UpdateModeDefault
        {
            get
            {
                return _state.Config.UpdateModeDefault;
            }
        }

        public UpdateMode UpdateMode
        {
            get
            {
                return Read(self => self._update_mode);
            }
        }

        #endregion Updates

        #region Unsupported methods and attributes

        /// <summary>
        /// From here on, every member except BitsEditorAllowed, BitsEditorEnabled,
        /// BitsOverrideCount and SetDsdToPcmGain throws NotSupportedException. Callers must not
        /// read these members on this settings object.
        /// </summary>
        public Guid? ImportLocationId
        {
            get
            {
                throw new NotSupportedException();
            }
        }

        public void SetImportLocationId(Guid? value)
        {
            throw new NotSupportedException();
        }

        public bool EnableValbedorStreamingSupported
        {
            get { throw new NotSupportedException(); }
        }

        public bool EnableValbedorStreamingDefault
        {
            get { throw new NotSupportedException(); }
        }

        public bool EnableValbedorStreaming
        {
            get { throw new NotSupportedException(); }
        }

        public bool EnableSqueezeboxSupported
        {
            get { throw new NotSupportedException(); }
        }

        public bool EnableSqueezeboxDefault
        {
            get { throw new NotSupportedException(); }
        }

        public bool EnableSqueezebox
        {
            get { throw new NotSupportedException(); }
        }

        public bool NetworkHasSqueezeboxActivity
        {
            get { throw new NotSupportedException(); }
        }

        public bool AnalysisSupported
        {
            get { throw new NotSupportedException(); }
        }

        public AnalysisSpeed AnalysisSpeedDefault
        {
            get { throw new NotSupportedException(); }
        }
        public AnalysisSpeed AnalysisSpeed
        {
            get { throw new NotSupportedException(); }
        }

        public bool OnDemandAnalysisSpeedSupported
        {
            get { throw new NotSupportedException(); }
        }
        public AnalysisSpeed OnDemandAnalysisSpeedDefault
        {
            get { throw new NotSupportedException(); }
        }
        public AnalysisSpeed OnDemandAnalysisSpeed
        {
            get { throw new NotSupportedException(); }
        }

        public bool EnableServerSupported
        {
            get { throw new NotSupportedException(); }
        }
        public bool EnableServerDefault
        {
            get { throw new NotSupportedException(); }
        }
        public bool EnableServer
        {
            get { throw new NotSupportedException(); }
        }

        public bool DsdToPcmFilterSupported
        {
			get { throw new NotSupportedException(); }
		}
        public string DsdToPcmFilter
        {
			get { throw new NotSupportedException(); }
		}
        public string DsdToPcmFilterDefault
        {
			get { throw new NotSupportedException(); }
		}
        public DataList<string> SupportedDsdToPcmFilterValues
        {
			get { throw new NotSupportedException(); }
		}
        public void SetDsdToPcmFilter(string filter)
        {
			throw new NotSupportedException();
		}

        internal double InternalDsdToPcmGain
        {
			get { throw new NotSupportedException(); }
		}

        public bool DsdToPcmGainSupported {
			get { throw new NotSupportedException(); }
		}
        public double DsdToPcmGain {
			get { throw new NotSupportedException(); }
		}
        public double DsdToPcmGainDefault {
			get { throw new NotSupportedException(); }
		}
        public void SetDsdToPcmGain(double gain)
        {
		}

        public bool ParallelAnalysisSupported
        {
            get { throw new NotSupportedException(); }
        }
        public int ParallelAnalysisDefault
        {
            get { throw new NotSupportedException(); }
        }
        public int ParallelAnalysis
        {
            get { throw new NotSupportedException(); }
        }

        public int ParallelAnalysisMaxValue
        {
            get { throw new NotSupportedException(); }
        }

        public void SetParallelAnalysis(int parallel)
        {
            throw new NotSupportedException();
        }

        public int BackgroundWorkScheduledStartSecondsAfterMidnight {
            get { throw new NotSupportedException(); }
        }
        public int BackgroundWorkScheduledEndSecondsAfterMidnight {
            get { throw new NotSupportedException(); }
        }

        public bool BackgroundWorkSchedulingDisabled {
            get { throw new NotSupportedException(); }
        }

        public void SetBackgroundWorkSchedule(int startSecondsAfterMidnight, int endSecondsAfterMidnight)
        {
            throw new NotSupportedException();
        }

        public void SetBackgroundWorkSchedulingDisabled(bool disabled)
        {
            throw new NotSupportedException();
        }

        public void SetEnableServer(bool enable)
        {
            throw new NotSupportedException();
        }

        public void SetEnableValbedorStreaming(bool enable)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// These bits-editor members return fixed values instead of throwing, so callers can read
        /// them safely; enabling the editor still throws.
        /// </summary>
        public bool BitsEditorAllowed {
            get { return false; }
        }

        public bool BitsEditorEnabled {
            get { return false; }
		}

        public void SetBitsEditorEnabled(bool enable)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// The count is fixed at 0.
        /// </summary>
        public int BitsOverrideCount {
            get { return 0; }
        }

        public void SetEnableSqueezebox(bool enable)
        {
            throw new NotSupportedException();
        }

        public void SetAnalysisSpeed(AnalysisSpeed speed)
        {
            throw new NotSupportedException();
        }

        public void SetOnDemandAnalysisSpeed(AnalysisSpeed speed)
        {
            throw new NotSupportedException();
        }

        #endregion Unsupported methods and attributes

        #region Mutators

        public void SetUpdateMode(UpdateMode mode, ResultCallback cb_result)
        {
            // This posted work takes no client context, so cb_result runs on the settings thread
            // itself, unlike SetMachineName.
            Post(() =>
            {
                if (!UpdatesSupported)
                {
                    // If updates are unsupported, this throws inside the posted work before any
                    // write, and cb_result is never called.
                    throw new InvalidOperationException("attempted to set unsupported setting");
                }
                // WriteBarrier comes before any field is assigned, the same order SetMachineName
                // uses.
                WriteBarrier();

                _update_mode = mode;
                // The mode is stored as its enum name, which the constructor parses back with
                // Parse<UpdateMode>.
                _prop_update_mode.String = mode.ToString();

                OnChanged();
                cb_result(Status.Success);
            });
        }

        public void SetMachineName(string machinename, ResultCallback cb_result)
        {
            Post(clientcx =>
            {
                WriteBarrier();

                // Trimming turns an all-blank name into empty. For example, "  Den  " is stored as
                // "Den", while "   " deletes the stored entry and falls back to
                // MachineNameDefault.
                machinename = machinename == null ? null : machinename.Trim();

                if (string.IsNullOrEmpty(machinename))
                {
                    // The entry is deleted rather than set to the default, so later startups
                    // recompute the default from the current host name.
                    _prop_machine_name.Delete();
                    _machine_name = MachineNameDefault;
                }
                else
                {
                    _prop_machine_name.String = machinename;
                    _machine_name = machinename;
                }

                // Changed fires before MachineNameChanged, and both run on the settings thread
                // before the callback is queued.
                OnChanged();
                OnMachineNameChanged();

                // The result is posted back to the caller's context, so cb_result runs there.
                clientcx.Post(() =>
                {
                    cb_result(Status.Success);
                });
            });
        }

        #endregion Mutators

        #region Events

        /// <summary>
        /// These Event objects are static, so every Settings instance uses the same keys for
        /// AddHandler, RemoveHandler and FireEvent.
        /// </summary>
        static Event<Action<Zalsabex.Broker.Api.Settings>> ChangedEvent = new Event<Action<Zalsabex.Broker.Api.Settings>>();
        internal void OnChanged()
        {
            this.FireEvent(ChangedEvent, h => h(this));
        }

        static Event<Action<Settings>> MachineNameChangedEvent = new Event<Action<Settings>>();
        internal void OnMachineNameChanged()
        {
            this.FireEvent(MachineNameChangedEvent, h => h(this));
        }

        #endregion Events

        #endregion
    }
}
