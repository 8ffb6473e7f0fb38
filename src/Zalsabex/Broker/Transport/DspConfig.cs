/*
 * Keeps one audio device's DSP settings as a JSON tree, turns that tree into ordered processing
 * items, and builds the playback stream chain from them. Init loads the tree from module config,
 * or falls back to defaults, and migrates older layouts before wrapping each entry in a
 * DspConfigItem. Update then recomputes derived flags and the client-facing lists, saves the tree,
 * and either schedules a debounced apply that hiccups the device zone or marks an apply as
 * pending. Client-facing mutators run inside Post, call WriteBarrier before they change fields,
 * keep _data and _items in step, then call Update and OnChanged before replying through the client
 * context. Static helpers plan sample-rate conversion across a set of devices and adjust 1-bit
 * input, bit depth and channel layout so the stream fits the formats those devices list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Eldelin;
using Zalsabex.Broker;

using Base;
using Zalsabex.Broker.Api;
using Zalsabex;
using Zalsabex.Concurrency;
using Zalsabex.JSONExtensions;

using Analytics = Zalsabex.Analytics;
using Zalsabex.Broker.Audio;

namespace Zalsabex.Broker.Transport
{
    /// <summary>
    /// Implements the client API interface of the same name on a SharedObject bound to
    /// TransportThread. Public getters go through Read, and public mutators queue their work with
    /// Post and report back through the ClientContext they receive.
    /// </summary>
    public class DspConfig : SharedObject<DspConfig,TransportThread>, Zalsabex.Broker.Api.DspConfig
    {
        /// <summary>
        /// Supplies persistent config storage keyed by endpoint id, the preset stores and
        /// capability flags such as SupportsOpenHeadphones.
        /// </summary>
        internal readonly Module _module;
        /// <summary>
        /// Its EndpointId keys the stored config, its CommonConfig gives output channel settings,
        /// and its Endpoint.Zone is hiccuped when changes are applied.
        /// </summary>
        readonly IAudioDevice _device;

        /// <summary>
        /// The live settings tree for this endpoint. It is null until Init runs. Each item object
        /// gets its own sub-dictionary, and _Save rebuilds the "items" list from those objects
        /// before writing.
        /// </summary>
        JDictionary _data;

        /// <summary>
        /// When true, Update applies changes itself. When false, Update only marks an apply as
        /// pending. Init defaults it to true when the key is absent.
        /// </summary>
        bool _auto_apply;
        /// <summary>
        /// Master switch. When false, Build skips headroom and all list items, and _Apply does
        /// nothing unless forced.
        /// </summary>
        bool _is_enabled;
        /// <summary>
        /// These two items always exist after Init. They live outside _items, so they can't be
        /// reordered, removed or bypassed, and AllItems yields them first.
        /// </summary>
        DspConfigItem _headroom_adjustment_item;
        DspConfigItem _sample_rate_conversion_item;
        /// <summary>
        /// Ordered user items. This order is the processing order in Build and the saved order in
        /// _Save.
        /// </summary>
        readonly List<DspConfigItem> _items = new List<DspConfigItem>();

        /// <summary>
        /// Rebuilt on every Update: headroom and SRC go here, speaker setup goes into the after
        /// list, and everything else goes into the main list.
        /// </summary>
        readonly SharedList<Zalsabex.Broker.Api.DspConfigItem, TransportThread> _client_before_items = new SharedList<Zalsabex.Broker.Api.DspConfigItem, TransportThread>();
        readonly SharedList<Zalsabex.Broker.Api.DspConfigItem, TransportThread> _client_items = new SharedList<Zalsabex.Broker.Api.DspConfigItem, TransportThread>();
        readonly SharedList<Zalsabex.Broker.Api.DspConfigItem, TransportThread> _client_after_items = new SharedList<Zalsabex.Broker.Api.DspConfigItem, TransportThread>();

        /// <summary>
        /// Derived in Update from _items and the bypass flag. They gate whether BypassFilters and
        /// RestoreFilters do anything.
        /// </summary>
        bool _can_bypass_filters;
        bool _can_restore_filters;
        bool _is_bypass_filters;

        /// <summary>
        /// The preset the current settings came from, or null. The modified flag is recomputed in
        /// Update by comparing snapshots.
        /// </summary>
        DspPreset _active_preset;
        bool _active_preset_is_modified;

        /// <summary>
        /// The cast assumes Init has already built the SRC item. Before Init the item field is null
        /// and this line throws.
        /// </summary>
        internal void NotifySupportedFormatsChanged()
        {
            ((SampleRateConversionItem)_sample_rate_conversion_item.Imp)._Load();
        }

        internal AudezePresets AudezePresets { get { return _module.AudezePresets; } }
        public Zalsabex.Broker.Api.DspPresets DspPresets { get { return _module.DspPresets; } }
        public Zalsabex.Broker.Api.ParametricEqualizerPresets ParametricEqualizerPresets { get { return _module.ParametricEqualizerPresets; } }

        /// <summary>
        /// Only stores its arguments. Init must run before almost every other member, because _data
        /// and all items stay null until then.
        /// </summary>
        public DspConfig(Module module, IAudioDevice device)
        {
            _module = module;

            _device = device;
        }

        /// <summary>
        /// Runs the private overload on the shared object's side, then always reports Success. No
        /// failure status is produced here.
        /// </summary>
        public void LoadPreset(Zalsabex.Broker.Api.DspPreset preset, ResultCallback cb_result)
        {
            Post(delegate(ClientContext clientcx)
            {
                LoadPreset(preset);

                clientcx.Post(delegate
                {
                    cb_result(Status.Success);
                });
            });
        }

        /// <summary>
        /// Marks a just-saved preset as active and unmodified, then persists its id. The cast goes
        /// through object to reach the implementation type, and a preset of any other runtime type
        /// throws InvalidCastException.
        /// </summary>
        internal void NotifySaveAs(Zalsabex.Broker.Api.DspPreset preset_base)
        {
            // we're in Commit (done from data barrier)
            WriteBarrier(false);

            var preset = (DspPreset)(object)preset_base;

            SetActivePreset(preset);
            // Cleared after the switch because the current settings are exactly what was just
            // saved. No Update follows, so the flag stays false until the next Update recomputes
            // it.
            _active_preset_is_modified = false;

            Eldelin.Debug.WriteInfo("notify save as " + _active_preset.Name);

            _data["active_preset"] = _active_preset.PresetId;
            _Save();

            OnChanged();
        }

        /// <summary>
        /// Replaces the whole device config with a copy of the preset. It deletes the outgoing
        /// convolution filter files, copies and migrates the preset data, stores the copy, rebuilds
        /// everything through Init, forces an apply, and then records the preset id.
        /// </summary>
        void LoadPreset(Zalsabex.Broker.Api.DspPreset preset_base)
        {
            // we're in Commit (done from data barrier)
            //    or _module.Init (game over at that point either way)
            WriteBarrier(false);

            Eldelin.Debug.WriteInfo("[dsp] preset loaded (" + preset_base.Name + ")");

            // delete item-specific data that may no longer reference-able due to pending commit
            foreach (JDictionary preset_item_data in _data.GetList("items"))
            {
                if (preset_item_data.GetString("type") == "convolution")
                {
                    ConvolutionItem.DeleteFilterFile(_module, preset_item_data);
                }
            }

            // need to copy the tree, to ensure that it remains alive and consistent
            var preset = (DspPreset)(object)preset_base;
            // Passing false takes the non-comparison path, so each convolution entry in the copy
            // goes through DuplicateFilterFile rather than sharing the preset's entry.
            var data = DuplicateConfig(_module, preset.Data, false);

            MigrateDspConfigIfNeeded(_module, data);

            // Must come before Init, because Init reads the config back from storage through
            // TryLoadDspConfig rather than using the local copy.
            _module.Config.SaveDspConfig(_device.EndpointId, data);

            // Set before Init. When the stored data has no "active_preset" key, as
            // SnapshotForPreset output never does, Init leaves this choice in place.
            SetActivePreset(preset);

            // Init ends with Update(true), which neither saves nor applies, so the apply and the
            // save below are done explicitly.
            Init();

            // give some time for deferred operations (file delete, sample tap) to start
            _Apply(false, true);

            // Written after Init because Init replaced _data with the freshly loaded tree, which
            // carries no preset id of its own.
            _data["active_preset"] = _active_preset.PresetId;
            _Save();

            OnChanged();
        }

        public bool SupportsActivePreset { get { return true; } }
        public bool SupportsOpenHeadphones { get { return _module.SupportsOpenHeadphones; } }

        public Zalsabex.Broker.Api.DspPreset ActivePreset
        {
            get
            {
                return Read(self => self._active_preset);
            }
        }

        public bool ActivePresetIsModified
        {
            get
            {
                return Read(self => self._active_preset_is_modified);
            }
        }

        /// <summary>
        /// Discards unsaved edits by reloading the active preset's stored data. With no active
        /// preset it replies with the status "NoPresetActive" and changes nothing.
        /// </summary>
        public void RevertToActivePreset( ResultCallback cb_result )
        {
            Post(delegate(ClientContext clientcx)
            {
                if (_active_preset == null)
                {
                    clientcx.Post(delegate
                    {
                        cb_result(new Status("NoPresetActive"));
                    });
                }
                else
                {
                    LoadPreset(_active_preset);

                    clientcx.Post(delegate
                    {
                        cb_result(Status.Success);
                    });
                }
            });
        }

        /// <summary>
        /// Writes the current settings into the active preset through the preset store and clears
        /// the modified flag. With no active preset it replies "NoPresetActive".
        /// </summary>
        public void SaveToActivePreset( ResultCallback cb_result )
        {
            Post(delegate(ClientContext clientcx)
            {
                if (_active_preset == null)
                {
                    clientcx.Post(delegate
                    {
                        cb_result(new Status("NoPresetActive"));
                    });
                }
                else
                {
                    // we're in Commit (done from data barrier)
                    WriteBarrier(false);

                    // Receives this config rather than a snapshot, so the preset store reads the
                    // current settings itself.
                    _module.DspPresets.Update(_active_preset, this);
                    _active_preset_is_modified = false;

                    OnChanged();

                    clientcx.Post(delegate
                    {
                        cb_result(Status.Success);
                    });
                }
            });
        }

        /// <summary>
        /// Builds a new dictionary on each read, so Init can change the result freely. The layout
        /// is version 4 with a HeadphoneEqItem entry when open headphones are supported, and
        /// version 3 with a presets-type entry otherwise. All three items start disabled.
        /// </summary>
        JDictionary DefaultSettings
        {
            get
            {
                if (SupportsOpenHeadphones)
                    return new JDictionary("version", 4, "items", new JList { new JDictionary("type", "bs2b", "enabled", false), new JDictionary("type", "parametric_equalizer", "enabled", false), new JDictionary("type", "ohd_presets", "enabled", false) });
                else
                    return new JDictionary("version", 3, "items", new JList { new JDictionary("type", "bs2b", "enabled", false), new JDictionary("type", "parametric_equalizer", "enabled", false), new JDictionary("type", "audeze_presets", "enabled", false) });
            }
        }

        /// <summary>
        /// Erases the stored config so Init falls back to DefaultSettings. The active preset is
        /// cleared first, and the defaults carry no preset id to restore one.
        /// </summary>
        public void ResetToDefault(ResultCallback cb_result)
        {
            Post(delegate(ClientContext clientcx)
            {
                // we're in Commit (done from Update)
                WriteBarrier(false);

                _module.Config.ClearDspConfig(_device.EndpointId);
                SetActivePreset(null);

                Init();

                // Not an init call, so the defaults are saved. force_apply lets the apply go ahead
                // even while the master switch is off, provided auto apply is on.
                Update(force_apply: true);
                OnChanged();

                clientcx.Post(delegate
                {
                    cb_result(Status.Success);
                });
            });
        }

        /// <summary>
        /// Upgrades an old JSON layout in place. Example: a tree with version 2 becomes version 3
        /// and gains a disabled presets-type item at the end of its items. A top-level
        /// speaker_setup dictionary moves into items, and then the convolution and headphone-eq
        /// item classes apply their own migrations.
        /// </summary>
        internal static void MigrateDspConfigIfNeeded(Module module, JDictionary data)
        {
            if (data.GetInt("version") == 2)
            {
                data["version"] = 3;
                data.GetList("items").Add(new JDictionary("type", "audeze_presets", "enabled", false));
            }

            if (data.ContainsKey("speaker_setup"))
            {
                // When items already holds a speaker_setup entry, the top-level key is left where
                // it is and nothing moves.
                if (!data.GetList("items").Any(x => x.GetString("type") == "speaker_setup"))
                {
                    data.GetList("items").Add(data.GetObject("speaker_setup"));
                    data.Remove("speaker_setup");
                }
            }

            ConvolutionItem.MigrateDspConfigIfNeeded(module, data);
            HeadphoneEqItem.MigrateDspConfigIfNeeded(module, data);
        }

        public void Init()
        {
            // Cleared first because Init also runs from LoadPreset and ResetToDefault, and without
            // this the old items would stay alongside the new ones.
            _items.Clear();

            // A missing config, or one still at version 1, is replaced by the defaults and never
            // migrated. Any other version goes through migration.
            if (!_module.Config.TryLoadDspConfig(_device.EndpointId, out _data) ||
                _data.GetInt("version") == 1)
            {
                // load new config
                _data = DefaultSettings;

                Eldelin.Debug.WriteTrace("[dspengine] created new dsp config {0}", JSON.JsonEncode(_data, false, false));
            }
            else
            {
                MigrateDspConfigIfNeeded(_module, _data);

                Eldelin.Debug.WriteTrace("[dspengine] loaded DSP config {0}", JSON.JsonEncode(_data, false, false));
            }

            // Created inside _data, not as separate objects, so the headroom and SRC items write
            // into the same tree that _Save persists.
            if (!_data.ContainsKey("headroom_adjustment"))
            {
                _data["headroom_adjustment"] = new JDictionary("type", "headroom_adjustment");
            }

            if (!_data.ContainsKey("sample_rate_conversion"))
            {
                _data["sample_rate_conversion"] = new JDictionary("type", "sample_rate_conversion");
            }

            // Only an explicit false matches, because GetOptBool returns a nullable. The stored
            // false is then overwritten with null, so this conversion sees a different value on
            // the next Init.
            if (_data.GetOptBool("is_enabled") == false)
            {
                // this is (very) roughly the effect of is_enabled=false in previous versions
                Eldelin.Debug.WriteInfo("[dspengine] migrating old is_enabled=false to bypass filters + disable headroom/src");
                _data["is_bypass_filters"] = true;
                ((JDictionary)_data["headroom_adjustment"])["is_enabled"] = false;
                ((JDictionary)_data["sample_rate_conversion"])["is_enabled"] = false;
                _data["is_enabled"] = null;
            }

            _headroom_adjustment_item = new DspConfigItem(new HeadroomAdjustmentItem(this, (JDictionary)_data["headroom_adjustment"]));
            _sample_rate_conversion_item = new DspConfigItem(new SampleRateConversionItem(this, (JDictionary)_data["sample_rate_conversion"]));

            // A missing key means not bypassed. BypassFilters sets the key, and RestoreFilters and
            // Update remove it.
            _is_bypass_filters = _data.GetOptBool("is_bypass_filters") ?? false;

            // A missing items list counts as empty, so an item-less tree still yields headroom and
            // SRC.
            foreach (JDictionary item in _data.GetOptList("items") ?? new JList())
            {
                switch (item.GetString("type"))
                {
                    case "peq":
                        _items.Add(new DspConfigItem(new PEQItem(this, item)));
                        break;

                    case "parametric_equalizer":
                        _items.Add(new DspConfigItem(new ParametricEqualizerItem(this, item)));
                        break;

                    case "convolution":
                        _items.Add(new DspConfigItem(new ConvolutionItem(this, item)));
                        break;

                    case "bs2b":
                        _items.Add(new DspConfigItem(new BS2BItem(this, item)));
                        break;

                    // Built only while the feature bit is set. Otherwise the entry is dropped, and
                    // because _Save rebuilds items from _items, the next save removes it from
                    // storage.
                    case "radiance":
                        if( Zalsabex.BitsManagement.Bits.Get( "zalsabex.broker.dsp.radiance_dev" ).GetBool( false ) )
                            _items.Add(new DspConfigItem(new RadianceItem(this, item)));
                        else
                            Eldelin.Debug.WriteWarning("[dspengine] skipping radiance; not supported");
                        break;

                    case "audeze_presets":
                        // With open-headphone support, a disabled presets-type entry that has no
                        // preset is dropped here, and the next save then leaves it out of storage.
                        if (SupportsOpenHeadphones &&
                            !item.GetBool("enabled") &&
                            item.GetOptString("preset") is null)
                        {
                            // A disabled item, but with no preset, is just spam in settings
                            break;
                        }
                        _items.Add(new DspConfigItem(new AudezePresetsItem(this, item)));
                        break;

                    case "audeze_spatializer":
                        _items.Add(new DspConfigItem(new AudezeSpatializerItem(this, item)));
                        break;

                    case "ohd_presets":
                        _items.Add(new DspConfigItem(new HeadphoneEqItem(this, item)));
                        break;

                    case "speaker_setup":
                        _items.Add(new DspConfigItem(new SpeakerSetupItem(this, item)));
                        break;

                    default:
                        // Entries of unknown type are logged and not kept, so they are lost from
                        // storage at the next save.
                        Eldelin.Debug.WriteWarning("[dspengine] unknown item type '{0}'", item.GetString("type"));
                        break;
                }
            }

            // Both flags default to true when their keys are absent. That includes the case after
            // the is_enabled conversion above.
            _auto_apply = _data.GetOptBool("auto_apply") ?? true;
            _is_enabled = _data.GetOptBool("is_enabled") ?? true;

            // When no id is stored, the active preset stays as it was. When an id is stored but no
            // preset matches, FirstOrDefault yields null and the active preset is cleared.
            var active_preset_id = _data.GetOptString("active_preset");
            if (active_preset_id != null)
            {
                SetActivePreset(_module.DspPresets.Presets.FirstOrDefault(x=>x.PresetId == active_preset_id));
            }

            // Computes derived state and client lists without saving or applying, which leaves
            // those steps to the caller.
            Update(true);
        }

        /// <summary>
        /// Moves the Deleted subscription from the old preset to the new one. The early return on
        /// the same preset keeps the handler from being attached twice.
        /// </summary>
        void SetActivePreset(DspPreset preset)
        {
            if (_active_preset == preset)
                return;

            if (_active_preset != null)
            {
                _active_preset.Deleted -= ev_active_preset_deleted;
            }

            _active_preset = preset;

            if (_active_preset != null)
            {
                _active_preset.Deleted += ev_active_preset_deleted;
            }
        }

        /// <summary>
        /// Raised by the preset when it is deleted. It clears the in-memory link only, so the
        /// stored id stays until the next save, and on Init that id then finds no preset.
        /// </summary>
        void ev_active_preset_deleted()
        {
            WriteBarrier(false);
            SetActivePreset(null);
            OnChanged();
        }

        /// <summary>
        /// A lazy iterator that yields headroom, then SRC, then _items in order. Each enumeration
        /// sees the current list, and it fails before Init because the two fixed items are null.
        /// </summary>
        internal IEnumerable<DspConfigItemImpBase> AllItems
        {
            get
            {
                yield return _headroom_adjustment_item.Imp;
                yield return _sample_rate_conversion_item.Imp;
                foreach (var item in _items)
                {
                    yield return item.Imp;
                }
            }
        }

        public void AddDspAnalyticsProps(IDictionary<string, Analytics.PropertyValue> props)
        {
            // Derives names from class names by removing every "Item" and lower-casing the rest.
            // Example: ParametricEqualizerItem gives "parametricequalizer" and
            // HeadroomAdjustmentItem gives "headroomadjustment".
            props["dsp_types_enabled"] = AllItems.Where(x => x.IsEnabled)
                .Select(x => x.GetType().Name.Replace("Item", "").ToString().ToLowerInvariant())
                .ToList();

            foreach (var item in AllItems)
            {
                if (item is HeadphoneEqItem ohd && ohd.IsEnabled)
                {
                    ohd.AddHeadphoneEqAnalyticsProps(props);
                }
            }

            // Materialized once so the three OfType scans below work over the same snapshot.
            var stage_items = AllItems.ToList();
            var src = SampleRateConversion;

            // The maximum output rate is passed only while SRC is enabled. Both equalizer kinds
            // are merged into one sequence of (enabled, band count) pairs, and convolution
            // contributes its last tap counts.
            DspStageIntensity.AddProps(
                props, src.IsEnabled, src.Mode, src.IsEnabled ? src.MaxOutputRate : null,
                stage_items.OfType<ParametricEqualizerItem>().Select(x => (x.IsEnabled, x.EnabledBandCount))
                .Concat(stage_items.OfType<PEQItem>().Select(x => (x.IsEnabled, x.EnabledParametricBandCount))),
                stage_items.OfType<ConvolutionItem>().Select(x => (x.IsEnabled, x.LastTapCount)));
        }

        public bool IsBypassFilters
        {
            get
            {
                return Read(self=>self._is_bypass_filters);
            }
        }

        public bool CanBypassFilters
        {
            get
            {
                return Read(self=>self._can_bypass_filters);
            }
        }

        /// <summary>
        /// When bypass isn't allowed this does nothing and still replies Success, so callers can't
        /// tell the two outcomes apart.
        /// </summary>
        public void BypassFilters( ResultCallback cb_result )
        {
            Post(delegate(ClientContext clientcx)
            {
                if (_can_bypass_filters)
                {
                    // we're in Commit (done from Update)
                    WriteBarrier(false);

                    _is_bypass_filters = true;
                    // Persisted so that Init restores the bypass after reload. The Update that
                    // follows saves the tree.
                    _data["is_bypass_filters"] = true;
                    Update();
                    OnChanged();
                }
                clientcx.Post( () => cb_result(Status.Success) );
            });
        }

        public bool CanRestoreFilters
        {
            get
            {
                return Read(self=>self._can_restore_filters);
            }
        }

        /// <summary>
        /// Turns bypass off when allowed. Otherwise it does nothing and still replies Success.
        /// </summary>
        public void RestoreFilters( ResultCallback cb_result )
        {
            Post(delegate(ClientContext clientcx)
            {
                if (_can_restore_filters)
                {
                    // we're in Commit (done from Update)
                    WriteBarrier(false);

                    _is_bypass_filters = false;
                    // The key is removed rather than set to false, because Init already reads a
                    // missing key as not bypassed.
                    _data.Remove("is_bypass_filters");
                    Update();
                    OnChanged();
                }
                clientcx.Post( () => cb_result(Status.Success) );
            });
        }

        internal HeadroomAdjustmentItem HeadroomAdjustment { get { return _headroom_adjustment_item.Imp as HeadroomAdjustmentItem; } }
        internal SampleRateConversionItem SampleRateConversion { get { return _sample_rate_conversion_item.Imp as SampleRateConversionItem; } }

        DataList<string> _additemtypes;                 // broker->client; not modified after Update
        public DataList<string> AddItemTypes { get { return Read(self=>self._additemtypes); } }                 // broker->client; not modified after Update

        /// <summary>
        /// Update broker and client caches; emit client SetDirty events (safe for cross-thread)
        /// but do not emit PropertyChanged/CollectionChanged (broker->broker)
        /// </summary>
        internal void Update(bool init = false, bool? apply = default, bool force_apply = false)
        {
            // Only _items count, so headroom and SRC never make bypass possible. Example: one
            // enabled equalizer and no bypass gives CanBypass true. With bypass on and two items,
            // CanRestore is true.
            _can_bypass_filters = _items.Any(x => x.IsEnabled) && !_is_bypass_filters;
            _can_restore_filters = _is_bypass_filters && _items.Count > 0;

            // bypassed items will be removed/restored so it is impossible to remove them while bypassed
            if (_items.Count == 0 && _is_bypass_filters)
            {
                // Clearing the flag here means that removing the last item while bypassed also
                // ends bypass mode.
                _is_bypass_filters = false;
                _data.Remove("is_bypass_filters");
            }

            // Every item's Compute runs before the save and before the client lists are rebuilt
            // below.
            foreach (var item in AllItems)
                item.Compute();

            // Init passes true, which skips the save and apply. Every other caller saves, and the
            // apply choice is then made from _auto_apply and the apply argument.
            if (!init)
            {
                _Save();

                Eldelin.Debug.WriteTrace("[dspengine] saved DSP config {0}", JSON.JsonEncode(_data, false, false));
                // An apply of null or true means apply: immediately through _Apply when auto apply
                // is on, or else by marking it pending. Passing false saves without applying and
                // without marking anything pending.
                if (_auto_apply && apply.GetValueOrDefault(true))
                    _Apply(true, force_apply);
                else if (apply.GetValueOrDefault(true))
                    _SetApplyPending();
            }

            // Replaced on every Update, so order changes and removals reach clients. Speaker setup
            // is split off into the after list whatever its position in _items.
            _client_before_items.Replace(new Zalsabex.Broker.Api.DspConfigItem[] { _headroom_adjustment_item, _sample_rate_conversion_item });
            _client_items.Replace(_items.Where(x=>!(x.Imp is SpeakerSetupItem)));
            _client_after_items.Replace(_items.Where(x => x.Imp is SpeakerSetupItem));

            // The first three types may be added any number of times. Each remaining type is
            // offered only while no item of it exists, and some need a dev environment or a
            // feature bit.
            var add_dsp_types = new List<string> { "peq", "parametric_equalizer", "convolution" };
            if (!_items.Any(x => x.Imp is BS2BItem)) add_dsp_types.Add("bs2b");
            if (!_items.Any(x => x.Imp is AudezePresetsItem)) add_dsp_types.Add("audeze_presets");
            if (!_items.Any(x => x.Imp is SpeakerSetupItem)) add_dsp_types.Add("speaker_setup");

            if (Zalsabex.AppEnvironment.IsDevEnvironment || Zalsabex.BitsManagement.Bits.Get( "zalsabex.broker.transport.audeze_spatializer" ).GetBool( false ))
                if (!_items.Any(x => x.Imp is AudezeSpatializerItem)) add_dsp_types.Add("audeze_spatializer");

            if (Zalsabex.AppEnvironment.IsDevEnvironment || SupportsOpenHeadphones)
                if (!_items.Any(x => x.Imp is HeadphoneEqItem)) add_dsp_types.Add("ohd_presets");

            if( Zalsabex.BitsManagement.Bits.Get( "zalsabex.broker.dsp.radiance_dev" ).GetBool( false ) )
                if (!_items.Any(x => x.Imp is RadianceItem)) add_dsp_types.Add("radiance");

            _additemtypes = add_dsp_types.ToDataList();
            // Both sides are built in comparison mode, which drops convolution filter ids and
            // copies no filter files. The settings count as modified when the two JSON texts
            // differ in any way.
            if (_active_preset != null)
            {
                _active_preset_is_modified = SnapshotForPreset( true ).ToString() != DuplicateConfig( _module, _active_preset.Data, true ).ToString();
            }
            else
            {
                _active_preset_is_modified = false;
            }

            // issue a global state change if needed
            _device.CommonConfig.OnChanged();
        }

        /// <summary>
        /// Walks the items from last to first, and the first relevant item decides. A presets-type
        /// item with autodetect data ends the walk with null, while a non-bypassed HeadphoneEqItem
        /// with a product returns that product. For the same list, this and
        /// TransducerAutodetectData never both return a value.
        /// </summary>
        public Product TransducerProduct
        {
            get
            {
                foreach (var item in _items.AsEnumerable().Reverse())
                {
                    if (item.Imp is AudezePresetsItem audeze && audeze.TransducerAutodetectData is not null)
                        return null;

                    if (!_is_bypass_filters && item.Imp is HeadphoneEqItem ohd && ohd.GetTransportProduct() is Product transport)
                        return transport;
                }

                return null;
            }
        }

        /// <summary>
        /// The mirror of TransducerProduct. A presets-type item with autodetect data wins, and a
        /// non-bypassed HeadphoneEqItem that reports a product ends the walk with null.
        /// </summary>
        public DeviceAutodetectData TransducerAutodetectData
        {
            get
            {
                foreach (var item in _items.AsEnumerable().Reverse())
                {
                    if (item.Imp is AudezePresetsItem audeze &&
                        audeze.TransducerAutodetectData is DeviceAutodetectData data)
                        return data;

                    if (!_is_bypass_filters && item.Imp is HeadphoneEqItem ohd && ohd.GetTransportProduct() is Product)
                        return null;
                }

                return null;
            }
        }

        /// <summary>
        /// Uses the same last-to-first walk, but keyed on the presets-type item's branding instead
        /// of its autodetect data.
        /// </summary>
        internal Zalsabex.Audio.AudioDeviceBranding TransducerBranding
        {
            get
            {
                foreach (var item in _items.AsEnumerable().Reverse())
                {
                    if (item.Imp is AudezePresetsItem audeze &&
                        audeze.TransducerBranding is Zalsabex.Audio.AudioDeviceBranding data)
                        return data;

                    if (!_is_bypass_filters && item.Imp is HeadphoneEqItem ohd && ohd.GetTransportProduct() is Product)
                        return null;
                }

                return null;
            }
        }

        void _Save()
        {
            // Rebuilt from the item objects so that the saved order and any removals match _items.
            // Headroom and SRC are kept under their own keys.
            _data["items"] = new JList(_items.Select(x => x.Imp.Data));
            _module.Config.SaveDspConfig(_device.EndpointId, _data);
        }

        /// <summary>
        /// Only 1-bit input is touched. With dsd_wide_ok it is wrapped as float and nothing is
        /// added to the signal path. Otherwise it is converted to PCM with the SRC item's filter
        /// and gain, and the rate change is recorded.
        /// </summary>
        internal Zalsabex.Audio.AudioStream EnsurePcmStream(Zalsabex.Audio.AudioEnv env, Zalsabex.Audio.AudioStream stream, List<SignalPathElement> signal_path, bool dsd_wide_ok = false)
        {
            if (stream.Format.BitsPerSample == 1)
            {
                if (dsd_wide_ok)
                {
                    stream = new Zalsabex.Audio.DSDToFloatStream(env, stream);
                } else {
                    var from_rate = stream.Format.SampleRate;
                    stream = new Zalsabex.Audio.DsdToDxdStream(env, stream, SampleRateConversion.InternalDsdToPcmFilter, SampleRateConversion.InternalDsdToPcmGain);
                    signal_path.Add(new DsdToPcmSignalPathElement(from_rate, stream.Format.SampleRate, SignalPathQuality.HighQuality));
                }
            }

            return stream;
        }

        internal Zalsabex.Audio.AudioStream EnsureFloatStream(Zalsabex.Audio.AudioEnv env, Zalsabex.Audio.AudioStream stream, List<SignalPathElement> signal_path)
        {
            // Always passes false, so 1-bit input takes the recorded PCM route rather than the
            // unrecorded float wrap.
            stream = EnsurePcmStream(env, stream, signal_path, false);

            if (!stream.Format.IsFloat)
            {
                // Integer PCM is widened to float, and the signal path records this as a change to
                // 64 bits.
                signal_path.Add(new UpgradeBitDepthSignalPathElement(stream.Format.BitsPerSample, 64));
                stream = Zalsabex.Audio.AudioStreamUtil.ToFloatStream(stream);
            }

            return stream;
        }

        internal IAudioDevice Device { get { return _device; } }

        Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.DspConfigItem> Zalsabex.Broker.Api.DspConfig.BeforeItems { get { return _client_before_items; } }
        Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.DspConfigItem> Zalsabex.Broker.Api.DspConfig.Items { get { return _client_items; } }
        Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.DspConfigItem> Zalsabex.Broker.Api.DspConfig.AfterItems { get { return _client_after_items; } }

        /// <summary>
        /// The caller sends the client's main list, which leaves out speaker setup. Those items are
        /// appended at the end. Example: _items [peq, conv, speaker] with input [conv, peq] becomes
        /// [conv, peq, speaker].
        /// </summary>
        public void ReorderItems( IList<Zalsabex.Broker.Api.DspConfigItem> items, ResultCallback cb_result )
        {
            Post(delegate(ClientContext clientcx)
            {
                // we're in Commit (done from Update)
                WriteBarrier(false);

                var new_items = items.ToList();
                new_items.AddRange(_items.Where(x => x.Imp is SpeakerSetupItem));

                // Only the counts are compared. A mismatch throws before _items is changed, while
                // the cast below throws for any item not built by this class.
                if (new_items.Count != _items.Count)
                    throw new InvalidOperationException();

                _items.Replace( new_items.Select(x=>(DspConfigItem)x) );
                Update(false);

                clientcx.Post(delegate
                {
                    cb_result(Status.Success);
                });
            });
        }

        public void RemoveItems( IList<Zalsabex.Broker.Api.DspConfigItem> items, ResultCallback cb_result )
        {
            Post(delegate(ClientContext clientcx)
            {
                // we're in Commit (done from Update)
                WriteBarrier(false);

                // Matching is by Contains, so entries not in _items are ignored. Headroom and SRC
                // aren't in _items and can't be removed this way.
                _items.RemoveAll(x=>items.Contains(x));
                Update();

                clientcx.Post(delegate
                {
                    cb_result(Status.Success);
                });
            });
        }

        /// <summary>
        /// Deletes the convolution filter files that a deleted preset's items reference, using the
        /// same per-entry call as the private LoadPreset.
        /// </summary>
        internal static void CleanupDeletedPreset(Module module, JDictionary data)
        {
            foreach (JDictionary preset_item_data in data.GetList("items"))
            {
                if (preset_item_data.GetString("type") == "convolution")
                {
                    ConvolutionItem.DeleteFilterFile(module, preset_item_data);
                }
            }
        }

        // duplicate (and possibly process for comparison to other nodes)
        internal static JDictionary DuplicateConfig(Module module, JDictionary data, bool for_comparison = false)
        {
            // Encoding and then decoding gives a deep copy that shares no nodes with the source.
            // Later edits to either tree don't reach the other.
            var data2 = (JDictionary)JSON.JsonDecode(JSON.JsonEncode(data, false, false));

            if (for_comparison)
            {
                // Comparison copies drop filter_id, so two configs that differ only in which
                // filter file copy they point to compare as equal.
                foreach (JDictionary preset_item_data in data2.GetList("items"))
                {
                    if (preset_item_data.GetString("type") == "convolution")
                    {
                        preset_item_data.Remove("filter_id");
                    }
                }

                return data2;
            }

            // Non-comparison copies duplicate each convolution filter file, so the copy and the
            // source don't share files that LoadPreset or CleanupDeletedPreset may delete.
            foreach (JDictionary preset_item_data in data2.GetList("items"))
            {
                if (preset_item_data.GetString("type") == "convolution")
                {
                    ConvolutionItem.DuplicateFilterFile(module, preset_item_data);
                }
            }

            return data2;
        }

        internal JDictionary SnapshotForPreset(bool for_comparison = false)
        {
            var data = DuplicateConfig(_module, _data, for_comparison);
            // Stripped so preset data never names a preset. That is why Init leaves the active
            // preset alone when it loads a preset's data.
            data.Remove("active_preset");

            return data;
        }

        /// <summary>
        /// Appends a new enabled item whose dictionary holds only type and enabled. Update(false)
        /// runs even for a rejected type, so the tree is saved and applied either way, and the
        /// reply is then InvalidArgument.
        /// </summary>
        public void AddItem(string item_type, ResultCallback<Zalsabex.Broker.Api.DspConfigItem> cb_result)
        {
            Post(delegate(ClientContext clientcx)
            {
                // we're in Commit (done from Update)
                WriteBarrier(false);

                DspConfigItem item = null;

                switch (item_type)
                {
                    case "peq":
                        // New items go at the end of _items, possibly after speaker setup. Build
                        // and Update still treat speaker setup separately wherever it sits.
                        _items.Add(item = new DspConfigItem(new PEQItem(this, new JDictionary("type", item_type, "enabled", true))));
                        break;

                    case "parametric_equalizer":
                        _items.Add(item = new DspConfigItem(new ParametricEqualizerItem(this, new JDictionary("type", item_type, "enabled", true))));
                        break;

                    case "convolution":
                        _items.Add(item = new DspConfigItem(new ConvolutionItem(this, new JDictionary("type", item_type, "enabled", true))));
                        break;

                    case "bs2b":
                        _items.Add(item = new DspConfigItem(new BS2BItem(this, new JDictionary("type", item_type, "enabled", true))));
                        break;

                    case "audeze_presets":
                        _items.Add(item = new DspConfigItem(new AudezePresetsItem(this, new JDictionary("type", item_type, "enabled", true))));
                        break;

                    case "audeze_spatializer":
                        _items.Add(item = new DspConfigItem(new AudezeSpatializerItem(this, new JDictionary("type", item_type, "enabled", true))));
                        break;

                    case "speaker_setup":
                        _items.Add(item = new DspConfigItem(new SpeakerSetupItem(this, new JDictionary("type", item_type, "enabled", true))));
                        break;

                    case "radiance":
                        if( Zalsabex.BitsManagement.Bits.Get( "zalsabex.broker.dsp.radiance_dev" ).GetBool( false ) )
                            _items.Add(item = new DspConfigItem(new RadianceItem(this, new JDictionary("type", item_type, "enabled", true))));
                        else
                            Eldelin.Debug.WriteWarning("[dspengine] skipping radiance; not supported");
                        break;

                    case "ohd_presets":
                        // Rejected without open-headphone support. Example: "ohd_presets" on such
                        // a device logs a warning, adds nothing and replies InvalidArgument.
                        if (SupportsOpenHeadphones)
                            _items.Add(item = new DspConfigItem(new HeadphoneEqItem(this, new JDictionary("type", item_type, "enabled", true))));
                        else
                            Eldelin.Debug.WriteWarning("[dspengine] skipping ohd; not supported");
                        break;

                    default:
                        Eldelin.Debug.WriteWarning("[dspengine] unknown item type '{0}'", item_type);
                        break;
                }

                Update(false);

                if (item == null)
                {
                    clientcx.Post(delegate { cb_result(Status.InvalidArgument); });
                }
                else
                {
                    clientcx.Post(delegate { cb_result(item); } );
                }
            });
        }

        /// <summary>
        /// The API copy reads through Read, while the internal copy reads the field directly for
        /// callers already on the shared object's side.
        /// </summary>
        bool Zalsabex.Broker.Api.DspConfig.IsEnabled { get { return Read(self=>self._is_enabled); } }
        internal bool IsEnabled { get { return _is_enabled; } }

        public void SetEnabled( bool is_enabled, ResultCallback cb_result)
        {
            Post(delegate(ClientContext clientcx)
            {
                // we're in Commit (done from Update)
                WriteBarrier(false);

                Eldelin.Debug.WriteInfo("[dsp] " + (is_enabled ? "enabled" : "disabled"));
                // Stored in both the tree and the field. force_apply is needed because _Apply
                // returns early while disabled, and without it switching off would never take
                // effect.
                _data["is_enabled"] = _is_enabled = is_enabled;
                Update(force_apply: true);
                OnChanged();

                clientcx.Post(delegate { cb_result(Status.Success); });
            });
        }

        public bool AutoApply { get { return Read(self=>self._auto_apply); } }

        public void SetAutoApply( bool auto_apply, ResultCallback cb_result)
        {
            Post(delegate(ClientContext clientcx)
            {
                // Does nothing when the value doesn't change, though it still replies Success.
                if (_auto_apply != auto_apply)
                {
                    // we're in Commit (done from Update)
                    WriteBarrier(false);

                    _data["auto_apply"] = _auto_apply = auto_apply;

                    // apply now if pending and new mode is auto
                    if (_auto_apply && _apply_pending)
                    {
                        // Uses the manual path, so a pending change is applied about 300 ms later
                        // without waiting for the one-second auto spacing.
                        _Apply(false);
                    }
    
                    // Saves directly without Update, because only the auto-apply flag changed and
                    // no derived state depends on it.
                    _Save();

                    OnChanged();
                }

                clientcx.Post(delegate { cb_result(Status.Success); });
            });
        }

        /// <summary>
        /// Timer bookkeeping for _Apply. _apply_seq cancels stale 300 ms timers, _auto_apply_seq
        /// cancels stale follow-up timers, and _apply_timer_pending allows at most one follow-up at
        /// a time.
        /// </summary>
        bool _apply_timer_pending = false;
        int _auto_apply_seq = 0;
        int _apply_seq = 0;
        bool _apply_pending = false;
        DateTime _last_apply_time = DateTime.MinValue;
        public bool IsApplyPending { get { return Read( self => self._apply_pending ); } }

        /// <summary>
        /// Used when auto apply is off. IsApplyPending then lets clients show that an Apply call is
        /// needed.
        /// </summary>
        void _SetApplyPending()
        {
            WriteBarrier(false);
            _apply_pending = true;
            OnChanged();
        }

        /// <summary>
        /// Debounces applies. Each call restarts a 300 ms wait. Manual calls then hiccup the device
        /// right away, while auto calls are spaced at least 1000 ms after the last hiccup. Example:
        /// last hiccup at 0 ms and an auto call at 200 ms, so the timer fires at 500 ms and a
        /// follow-up hiccups at 1000 ms.
        /// </summary>
        void _Apply(bool is_auto = false, bool force = false)
        {
            // Returns without clearing the pending flag, so a disabled, unforced apply leaves any
            // pending state as it was.
            if (!_is_enabled && !force)
                return;

            WriteBarrier(false);
            _apply_pending = false;
            OnChanged();

            // Wait 300 ms after the last change
            var apply_seq = ++_apply_seq;
            CallingThread.Current.AddOneShotTimer(300, delegate
            {
                // A newer _Apply call has started its own timer, so only the last call in a quick
                // burst goes further.
                if (apply_seq != _apply_seq)
                    return;

                var since = (DateTime.UtcNow - _last_apply_time);
                var much = TimeSpan.FromMilliseconds(1000);
                if (!is_auto)
                {
                    // This is a manual bump button, so force it no matter what
                    _ApplyForReal();
                    // Bumping the sequence makes any waiting auto follow-up timer find a mismatch
                    // and skip its hiccup.
                    _auto_apply_seq++;
                }
                else if (since > much)
                {
                    _ApplyForReal();
                }
                else if (!_apply_timer_pending)
                {
                    _apply_timer_pending = true;
                    var auto_apply_seq = ++_auto_apply_seq;
                    CallingThread.Current.AddOneShotTimer(much - since, delegate
                    {
                        _apply_timer_pending = false;
                        if (_auto_apply_seq == auto_apply_seq)
                            _ApplyForReal();
                    });
                }
            });
        }

        void _ApplyForReal()
        {
            // Stamped even when there is no zone to hiccup, so the one-second spacing counts from
            // every attempt.
            _last_apply_time = DateTime.UtcNow;
            if (_device.Endpoint != null && _device.Endpoint.Zone != null)
            {
                // just hiccup the device
                _device.Endpoint.Zone.Hiccup();
            }
        }

        public void Apply()
        {
            Post(delegate (ClientContext clientcx)
            {
                // Forces the apply while disabled. While enabled, force is false but makes no
                // difference, because _Apply only checks it when disabled.
                _Apply(false, !_is_enabled);
            });
        }

        /// <summary>
        /// Builds one stream for several devices sharing an endpoint. It plans from what every
        /// device supports, resamples through the first device's config, then adds SDM, narrows the
        /// bit depth for stereo, and maps to stereo without any channel swap.
        /// </summary>
        internal static Zalsabex.Audio.AudioStream BuildSharedEndpointStream(Zalsabex.Audio.AudioEnv env, Zalsabex.Audio.AudioStream stream, List<SignalPathElement> signal_path, bool has_volume_leveling_or_xfade, IList<IAudioDevice> devices)
        {
            var plan = GetCompatibilitySRCPlan(stream.Format, devices, has_volume_leveling_or_xfade);

            stream = BuildInitialSRCStream(devices, env, stream, plan, signal_path);
            stream = InsertSDMIfNeeded(env, stream, plan, signal_path);

            stream = ConvertBitDepthIfNeeded(env, stream, signal_path, devices, "2.0", plan);
            stream = MapChannels(env, stream, signal_path, "2.0", false);

            return stream;
        }

        /// <summary>
        /// Acts only when the plan names an SDM format. The stream is first resampled to that
        /// format's rate if needed, then modulated with the algorithm picked from the plan's
        /// modulator string, which is Order5 for unknown strings, using a gain converted from dB to
        /// linear.
        /// </summary>
        static Zalsabex.Audio.AudioStream InsertSDMIfNeeded(Zalsabex.Audio.AudioEnv env, Zalsabex.Audio.AudioStream stream, SRCPlan plan, List<SignalPathElement> signal_path)
        {
            if (plan.SDMFormat != null)
            {
                // we may need to do some resampling before feeding SDM
                if (plan.SDMFormat.SampleRate != stream.Format.SampleRate)
                {
                    // HACK: In playpath, remove a last SRC path element if there is one, so we don't get ugly
                    //       duplication in the signalpath
                    var oldsrc = signal_path.LastOrDefault() as SampleRateConversionSignalPathElement;
                    // Merges any preceding SRC entry, so the signal path shows one conversion from
                    // the earlier source rate straight to the SDM rate.
                    if (oldsrc != null)
                    {
                        signal_path.RemoveAt(signal_path.Count - 1);
                    }

                    signal_path.Add(new SampleRateConversionSignalPathElement(
                        oldsrc?.FromSampleRate ?? stream.Format.SampleRate, plan.SDMFormat.SampleRate,
                        SampleRateConversionAlgorithm.HighQuality, null, plan.SRCFilterType));

                    stream = new Zalsabex.Audio.AutoPolyphaseResamplerStream(env, stream, plan.SDMFormat.SampleRate, plan.SRCFilterType);
                }

                // Read after the optional resample, so the recorded conversion starts from the
                // rate actually fed to the modulator.
                var from_rate = stream.Format.SampleRate;

                var algo = Zalsabex.Audio.SDMAlgorithm.Order5;
                switch (plan.DSDModulator)
                {
                    case "order5": algo = Zalsabex.Audio.SDMAlgorithm.Order5; break;
                    case "order7": algo = Zalsabex.Audio.SDMAlgorithm.Order7; break;
                    case "clans_order5": algo = Zalsabex.Audio.SDMAlgorithm.ClansOrder5; break;
                    case "clans_order7": algo = Zalsabex.Audio.SDMAlgorithm.ClansOrder7; break;
                }
                stream = new Zalsabex.Audio.SDMStream(env, stream, algo, Zalsabex.Audio.AudioStreamUtil.DbGainToLinearGain(plan.DSDOutputGainAdjustment), plan.ParallelDSDModulator);

                signal_path.Add(new PcmToDsdSignalPathElement(from_rate, stream.Format.SampleRate, plan.DSDModulator));
            }

            return stream;
        }

        internal static Zalsabex.Audio.AudioStream BuildInitialSRCStream(IList<IAudioDevice> devices, Zalsabex.Audio.AudioEnv env, Zalsabex.Audio.AudioStream stream, SRCPlan plan, List<SignalPathElement> signal_path)
        {
            // Delegates to the first device's config, so the list must be non-empty, or indexing
            // throws.
            return devices[0].CommonConfig.DspConfig.BuildInitialSRCStream(env, stream, plan, signal_path);
        }

        internal Zalsabex.Audio.AudioStream BuildInitialSRCStream(Zalsabex.Audio.AudioEnv env, Zalsabex.Audio.AudioStream stream, SRCPlan plan, List<SignalPathElement> signal_path)
        {
            var outfmt = plan.InitialSRCFormat;

            // 1-bit input is turned into PCM only when the target isn't also 1-bit. Whether it
            // takes the float wrap or the recorded conversion depends on plan.AllowDSDProcessing.
            if (stream.Format.BitsPerSample == 1 && outfmt.BitsPerSample != 1)
            {
                stream = EnsurePcmStream(env, stream, signal_path, plan.AllowDSDProcessing);
            }

            // Resampling needs float input, so the stream is converted first. The signal path
            // marks high quality only when the plan came from the compatibility search.
            if (stream.Format.SampleRate != outfmt.SampleRate)
            {
                var from_rate = stream.Format.SampleRate;

                stream = EnsureFloatStream(env, stream, signal_path);

                stream = new Zalsabex.Audio.AutoPolyphaseResamplerStream(env, stream, outfmt.SampleRate, plan.SRCFilterType);
                signal_path.Add(new SampleRateConversionSignalPathElement(
                    from_rate, stream.Format.SampleRate,
                    SampleRateConversionAlgorithm.HighQuality, plan.IsCompatibilitySRC ? SignalPathQuality.HighQuality : null, plan.SRCFilterType));
            }

            return stream;
        }

        /// <summary>
        /// Steps the bit depth down in stages until every device lists the format for the channel
        /// count of chmap. Example: 64-bit float, with devices listing a 24-bit format but no
        /// 32-bit one. The first stage does nothing, the second converts to 24 with no dither, and
        /// the path records 64→24.
        /// </summary>
        static Zalsabex.Audio.AudioStream ConvertBitDepthIfNeeded(Zalsabex.Audio.AudioEnv env, Zalsabex.Audio.AudioStream stream, List<SignalPathElement> signal_path, IList<IAudioDevice> devices, string chmap, SRCPlan plan)
        {
            // Only "2.0", "5.1" and "7.1" are accepted, and any other string throws. Build passes
            // the device's OutputChannels here, so that setting must be one of these three.
            var chmap_channels = -1;
            switch (chmap)
            {
                case "2.0": chmap_channels = 2; break;
                case "5.1": chmap_channels = 6; break;
                case "7.1": chmap_channels = 8; break;
                default: throw new InvalidOperationException();
            }

            // Matches depth, rate, float-ness and the channel count of chmap, not the stream's own
            // channel count.
            Predicate<Zalsabex.Audio.StreamFormat> must_be_supported_everywhere = fmt => devices.All(dev => dev.SupportedFormats.Any(x => x.BitsPerSample == fmt.BitsPerSample &&
                                                                                                                                        x.SampleRate == fmt.SampleRate &&
                                                                                                                                        x.IsFloat == fmt.IsFloat &&
                                                                                                                                        x.Channels == chmap_channels));

            var embedded_mqb = false;

            var savedBitDepth = stream.Format.BitsPerSample;        // for MQA, we need to save for signal path

            if (stream.Format.BitsPerSample > 32 && !must_be_supported_everywhere(stream.Format))
            {
                var format32int = new Zalsabex.Audio.StreamFormat(stream.Format.Channels, 32, stream.Format.SampleRate);
                var format24int = new Zalsabex.Audio.StreamFormat(stream.Format.Channels, 24, stream.Format.SampleRate);

                if (must_be_supported_everywhere(format32int))
                {
                    // The embedding path truncates instead of converting, and prefers 24 bits when
                    // the devices list that too. It also flags that a restore element should be
                    // recorded.
                    if (plan.MQAEmbedMQB)
                    {
                        embedded_mqb = true;
                        if (must_be_supported_everywhere(format24int))
                        {
                            stream = new TruncateBitDepthStream(env, stream, 24);
                        }
                        else
                        {
                            stream = new TruncateBitDepthStream(env, stream, 32);
                        }
                    }
                    else
                    {
                        stream = new Zalsabex.Audio.ConvertBitDepthStream(env, stream, 32, Zalsabex.Audio.Dither.None);
                    }
                }
            }

            // Also catches streams that the first stage left above 24 bits when no 32-bit format
            // was listed.
            if (stream.Format.BitsPerSample > 24 && !must_be_supported_everywhere(stream.Format))
            {
                var format24int = new Zalsabex.Audio.StreamFormat(stream.Format.Channels, 24, stream.Format.SampleRate);

                if (must_be_supported_everywhere(format24int))
                {
                    if (plan.MQAEmbedMQB)
                    {
                        embedded_mqb = true;
                        stream = new TruncateBitDepthStream(env, stream, 24);
                    }
                    else
                    {
                        stream = new Zalsabex.Audio.ConvertBitDepthStream(env, stream, 24, Zalsabex.Audio.Dither.None);
                    }
                }
            }

            // Last resort: converts to 16 bits whenever the current depth is still not listed by
            // every device.
            if (stream.Format.BitsPerSample != 16 && !must_be_supported_everywhere(stream.Format))
            {
                stream = new Zalsabex.Audio.ConvertBitDepthStream(env, stream, 16, Zalsabex.Audio.Dither.None);
            }

            // Add signalpath always, so we can trigger a correct muted signalpath on the client on bitdepth change
            // Only if we haven't already added a signalpath for max_bit_depth
            if (!(signal_path.LastOrDefault() is MQASignalPathElement))
            {
                // Records a restore when bits were embedded, or a truncation when the depth
                // changed. An unchanged depth adds nothing.
                if (embedded_mqb)
                {
                    signal_path.Add(new MQBRestoreSignalPathElement(savedBitDepth, stream.Format.BitsPerSample));
                }
                else if (savedBitDepth != stream.Format.BitsPerSample)
                {
                    signal_path.Add(new TruncateSignalPathElement(savedBitDepth, stream.Format.BitsPerSample));
                }
            }

            return stream;
        }

        /// <summary>
        /// Passes through a flag from the core module config. It gates the whole core-decode branch
        /// of GetCompatibilitySRCPlan.
        /// </summary>
        internal static bool MQACoreDecoderSupported => Zalsabex.Broker.Modules.Core.Config.MQACoreDecoderSupported;

        /// <summary>
        /// Picks one target format that every device lists. It starts from the input format with a
        /// minimum_phase filter, may switch to a core-decoded format, moves unsupported 1-bit input
        /// to 352800 float, then searches rates downward and upward. When nothing fits, the plan
        /// keeps the format it had.
        /// </summary>
        static SRCPlan GetCompatibilitySRCPlan(Zalsabex.Audio.StreamFormat format, IList<IAudioDevice> devices, bool has_volume_leveling_or_xfade, bool ignoremqa = false)
        {
            // Only the sample rate is checked here. Bit depth and channel count are settled later
            // in ConvertBitDepthIfNeeded.
            Predicate<int> rate_supported_everywhere = rate => devices.All(dev => dev.SupportedFormats.Any(f => f.SampleRate == rate));
            var endpoint_mqa_capabilities = devices.Select(x => x.CommonConfig.EffectiveMQACapabilities).MinCapabilities();

            var filter = "minimum_phase";

            // Remap whole-number multiples of 44100 to corresponding multiples of 48000. e.g. 88200 -> 96000
            Func<int, int> remapMultipleOfPrimaryRateSRC = r =>
            {
                // Integer math that is exact for whole multiples. Example: 88200*480/441 gives
                // 96000, and 96000*441/480 gives 88200. For rates up to 768000 the product stays
                // far within int range.
                if (r % 44100 == 0)
                {
                    return r * 480 / 441;
                }
                if (r % 48000 == 0)
                {
                    return r * 441 / 480;
                }
                // Any rate that is a multiple of neither 44100 nor 48000, such as 32000 or 22050,
                // maps to itself, so the rate search below goes on to its next rate.
                return r;
            };

            var plan = new SRCPlan
            {
                SRCFilterType = filter,
                OriginalFormat = format,
                InitialSRCFormat = format
            };

            // The recursive call below passes true for the last argument, so this branch nests at
            // most one level deep.
            if (MQACoreDecoderSupported && !ignoremqa)
            {
                var is_original_single = format.Subtype == Zalsabex.Audio.StreamSubtype.MQA;
                var is_original_multi = format.Subtype == Zalsabex.Audio.StreamSubtype.MQA_Core;

                var core_decode_rate = AudioFileStreamWrapper.CoreDecodeOutputRate(format.SampleRate);

                // NOTE: MQA only supports stereo, so mono/multi-channel MQA files will not core decode.
                bool can_core_decode = AudioFileStreamWrapper.IsAcceptedInputRate(format.SampleRate) &&
                    devices.All(dev =>
                        dev.SupportedFormats.Any(x => x.SampleRate == core_decode_rate && x.BitsPerSample >= 24)
                    ) &&
                    devices.All(dev => dev.CommonConfig.EnableMQACoreDecoder) &&
                    is_original_single &&
                    format.Channels == 2;

                bool volume_leveling_or_xfade = has_volume_leveling_or_xfade;
                var endpoint_is_none_or_renderer = endpoint_mqa_capabilities == MQACapabilities.None || endpoint_mqa_capabilities == MQACapabilities.Renderer;
                // Decoding happens here when it is possible and either the endpoint capability is
                // None or Renderer, or volume leveling or crossfade is active.
                var do_core_decode = can_core_decode && is_original_single && (endpoint_is_none_or_renderer || volume_leveling_or_xfade);

                // When the endpoint could decode but the decoded rate would still need upsampling
                // to a higher supported rate, decoding is done here after all.
                if (!do_core_decode && endpoint_mqa_capabilities == MQACapabilities.CoreDecoder && is_original_single)
                {
                    var decoded_format = format.Clone();
                    decoded_format.SampleRate = core_decode_rate;
                    if (GetCompatibilitySRCPlan(decoded_format, devices, has_volume_leveling_or_xfade, true).InitialSRCFormat.SampleRate > decoded_format.SampleRate)
                        do_core_decode = true;
                }

                var renderer_is_needed = endpoint_mqa_capabilities == MQACapabilities.Renderer || endpoint_mqa_capabilities == MQACapabilities.CoreDecoderAndRenderer;
                var do_renderer = (is_original_single || is_original_multi) && renderer_is_needed;
                var do_renderer_mqb = is_original_single && renderer_is_needed;
                var do_renderer_embed = (is_original_single && do_renderer_mqb && volume_leveling_or_xfade) ||
                    (format.Subtype == Zalsabex.Audio.StreamSubtype.MQA_Core && renderer_is_needed);

                // Decoding turns the planning format into 64-bit float at the decode rate, and the
                // search below then works from that format.
                if (do_core_decode)
                {
                    plan.MQACoreDecode = true;
                    plan.MQAOutputMQB = do_renderer_mqb;

                    plan.InitialSRCFormat = format.Clone();
                    plan.InitialSRCFormat.SampleRate = core_decode_rate;
                    plan.InitialSRCFormat.BitsPerSample = 64;
                    plan.InitialSRCFormat.IsFloat = true;

                    format = plan.InitialSRCFormat;
                }

                if ((format.Subtype == Zalsabex.Audio.StreamSubtype.MQA_Core) ||
                    ((format.Subtype == Zalsabex.Audio.StreamSubtype.MQA) && do_core_decode))
                {
                    plan.MQAEmbedMQB = do_renderer_embed;
                }
                // Once a renderer is needed, the plan is returned without the rate search below.
                if (do_renderer) return plan;
            }

            // 1-bit input at an unlisted rate is targeted at 352800 float PCM. The search below
            // still runs if 352800 isn't listed either.
            if (format.BitsPerSample == 1 && !rate_supported_everywhere(format.SampleRate))
            {
                format = format.Clone();

                format.SampleRate = 352800;
                format.BitsPerSample = 64;
                format.IsFloat = true;

                format.SampleRate = 352800;

                plan.InitialSRCFormat = format;
            }

            // Searches downward first, then upward. Every target found is 64-bit float at the new
            // rate.
            if (!rate_supported_everywhere(format.SampleRate))
            {
                // is there an int64 conversion?
                // A) Fs1 * 2^n -> Fs2
                // B) Fm1 * 480/441 -> Fm2, or Fm1 * 441/480 -> Fm2

                // try the best sample rate first... Down first
                var fs = format.SampleRate;
                var ratio = 1;
                int? good_fs = null;
                // Stops once the rate drops below 44100. Example: 88200 with devices listing only
                // 48000: 88200 fails, 96000 fails, 44100 fails, and its partner 48000 succeeds.
                while (fs >= 44100)
                {
                    if (rate_supported_everywhere(fs))
                    {
                        good_fs = fs;
                        break;
                    }

                    var fm = remapMultipleOfPrimaryRateSRC(fs);
                    if (rate_supported_everywhere(fm))
                    {
                        good_fs = fm;
                        break;
                    }

                    // Halving can leave a rate that is no multiple of 44100 or 48000. For example,
                    // 176400 halves to 88200, 44100 and then 22050, but that last value ends the
                    // loop before any remap. An odd multiple such as 3 * 44100 halves to 66150,
                    // which the remap step maps to itself.
                    fs = fs / 2;
                    ratio *= 2;
                }

                if (good_fs != null)
                {
                    plan.InitialSRCFormat = format.Clone();
                    plan.InitialSRCFormat.SampleRate = (int)good_fs;
                    plan.InitialSRCFormat.BitsPerSample = 64;
                    plan.InitialSRCFormat.IsFloat = true;

                    return plan;
                }

                // Up! 50/50 whether it would be better to try to get it without 480/441 math.
                ratio = 1;
                fs = format.SampleRate;
                good_fs = null;
                // Doubles up to 768000. Example: 44100 with devices listing only 192000: 44100 and
                // 48000 fail, then 88200 and 96000 fail, then 176400 fails and its partner 192000
                // succeeds.
                while (fs <= 768000)
                {
                    if (rate_supported_everywhere(fs))
                    {
                        good_fs = fs;
                        break;
                    }

                    var fm = remapMultipleOfPrimaryRateSRC(fs);
                    if (rate_supported_everywhere(fm))
                    {
                        good_fs = fm;
                        break;
                    }

                    fs = fs * 2;
                    ratio *= 2;
                }

                if (good_fs != null)
                {
                    plan.InitialSRCFormat = format.Clone();
                    plan.InitialSRCFormat.SampleRate = (int)good_fs;
                    plan.InitialSRCFormat.BitsPerSample = 64;
                    plan.InitialSRCFormat.IsFloat = true;

                    return plan;
                }
            }

            // No rate fits, so the plan keeps whatever InitialSRCFormat was set earlier, which is
            // the input, decoded or 352800 format.
            return plan;
        }

        /// <summary>
        /// Asks every stage that Build will run: headroom and the enabled, non-bypassed items while
        /// enabled, and the SRC item's remix check in every case.
        /// </summary>
        internal bool RequiresFloatStream(Zalsabex.Audio.StreamFormat format)
        {
            if (_is_enabled)
            {
                if (_headroom_adjustment_item.IsEnabled && _headroom_adjustment_item.Imp.RequiresFloatStream)
                    return true;

                foreach( var item in _items )
                {
                    // While bypassed, no list item counts, even one that is enabled.
                    if( !_is_bypass_filters && item.IsEnabled && item.Imp.RequiresFloatStream )
                        return true;
                }
            }

            if (SampleRateConversion.WillRemix(format))
                return true;

            return false;
        }

        /// <summary>
        /// HACK: This function is bad, because it assumes consumers will run on the transport thread
        ///       In practice it is true now, there is no point in making it threadsafe when it doesn't need it.
        /// </summary>
        public bool HasMQACompatibleDSP
        {
            // Counts only the headroom item and, when not bypassed, enabled list items. The SRC
            // item is not consulted, and a disabled config always gives false.
            get
            {
                if (_is_enabled)
                {
                    if (_headroom_adjustment_item.IsEnabled && _headroom_adjustment_item.Imp.HasMQACompatibleDSP)
                        return true;

                    foreach (var item in _items)
                    {
                        if (!_is_bypass_filters && item.IsEnabled && item.Imp.HasMQACompatibleDSP)
                            return true;
                    }
                }

                return false;
            }
        }

        public bool HasMQAIncompatibleDSP 
        {
            // Follows the same scan as HasMQACompatibleDSP, asking each stage about incompatible
            // processing instead.
            get
            {
                if (_is_enabled)
                {
                    if (_headroom_adjustment_item.IsEnabled && _headroom_adjustment_item.Imp.HasMQAIncompatibleDSP)
                        return true;

                    foreach (var item in _items)
                    {
                        if (!_is_bypass_filters && item.IsEnabled && item.Imp.HasMQAIncompatibleDSP)
                            return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Builds one device's chain in this order: headroom, SRC, list items, SDM, bit depth,
        /// channel mapping. Speaker setup is held aside and runs either around or after channel
        /// mapping, followed by its epilogue.
        /// </summary>
        public Zalsabex.Audio.AudioStream Build(Zalsabex.Audio.AudioEnv env, Zalsabex.Audio.AudioStream stream, List<SignalPathElement> signal_path, bool has_volume_leveling_or_xfade, SRCPlan plan, bool initial_src_done = false)
        {
            if (plan == null)
            {
                // Without a plan passed in, the SRC item makes one for this device only.
                plan = SampleRateConversion.GetSRCPlan(stream.Format, has_volume_leveling_or_xfade);
            }

            var bypass_headroom_adjustment = false;
            // Below 2822400 Hz headroom runs on the input before SRC. At or above that rate it
            // runs after SRC, and the flag records which of the two happened.
            if (_is_enabled && stream.Format.SampleRate < 2822400)
            {
                stream = _headroom_adjustment_item.Imp.Build(env, stream, signal_path);
                bypass_headroom_adjustment = true;
            }

            // The caller has done, or will do, the initial SRC itself, so both SRC stages are
            // skipped.
            if (initial_src_done)
            {
                // src may already be done, or will be done externally during the core decode phase
                if (plan == null)
                    throw new InvalidOperationException();
            }
            else
            {
                stream = BuildInitialSRCStream(env, stream, plan, signal_path);
                stream = SampleRateConversion.BuildAfterSRCStream(env, stream, signal_path);
            }

            if (_is_enabled && !bypass_headroom_adjustment)
            {
                stream = _headroom_adjustment_item.Imp.Build(env, stream, signal_path);
            }

            // speaker setup belongs after output channel mapping, since it acts as a matrix by way of output channel setup
            DspConfigItem speaker_setup_item = null;
            // Non-speaker items run in list order. A speaker setup item is kept for later, and
            // when several are enabled the last one wins.
            if (_is_enabled)
            {
                foreach (var item in _items)
                {
                    if (item.IsEnabled && !_is_bypass_filters)
                    {
                        if (item.Imp is SpeakerSetupItem)
                        {
                            speaker_setup_item = item;
                        }
                        else
                        {
                            stream = item.Imp.Build(env, stream, signal_path);
                        }
                    }
                }
            }

            bool did_channel_mapping = false;

            // A guard flag makes mapping run once, whether it happens early for a float speaker
            // setup or at the end.
            void DoChannelMappingIfNeeded()
            {
                if (did_channel_mapping) return;
                did_channel_mapping = true;
                string output_channels;
                // Mono and stereo input go to "2.0" unless stereo channel mapping is enabled.
                // Example: mono with mapping off gives "2.0", and MapChannels copies channel 0 to
                // both outputs.
                if (_device.CommonConfig.EnableStereoChannelMapping || stream.Format.Channels > 2)
                    output_channels = _device.CommonConfig.OutputChannels;
                else
                    output_channels = "2.0";
                stream = MapChannels(env, stream, signal_path, output_channels, _device.CommonConfig.SwapRearAndSurroundChannels);
            }

            if (speaker_setup_item != null)
            {
                // A float-needing speaker setup gets the mapped output layout as its input.
                // Otherwise mapping waits until after the bit-depth step.
                if (speaker_setup_item.Imp.RequiresFloatStream)
                    DoChannelMappingIfNeeded();

                stream = speaker_setup_item.Imp.Build(env, stream, signal_path);
            }

            stream = InsertSDMIfNeeded(env, stream, plan, signal_path);
            // Checks against this device only, using its configured output layout.
            stream = ConvertBitDepthIfNeeded(env, stream, signal_path, new[] { Device }, _device.CommonConfig.OutputChannels, plan);

            DoChannelMappingIfNeeded();

            if (speaker_setup_item != null)
            {
                // Runs after mapping and bit depth, so the speaker setup item sees the final
                // output stream.
                stream = ((SpeakerSetupItem)speaker_setup_item.Imp).BuildEpilogue(env, stream, signal_path);
            }

            return stream;
        }

        /// <summary>
        /// Maps the stream onto the named layout. It throws on unknown names, records the change in
        /// the signal path, and for 7.1 can swap the back and surround pairs.
        /// </summary>
        public static Zalsabex.Audio.AudioStream MapChannels(Zalsabex.Audio.AudioEnv env, Zalsabex.Audio.AudioStream stream, List<SignalPathElement> signal_path, string output_channels, bool swap_rear_and_surround_channels)
        {
            Zalsabex.Audio.StreamChannelLayout output_channel_layout;
            switch (output_channels)
            {
            case "2.0":
                output_channel_layout = Zalsabex.Audio.StreamChannelLayout.Stereo;
                break;
            case "5.1":
                output_channel_layout = Zalsabex.Audio.StreamChannelLayout.CH_5_1;
                break;
            case "7.1":
                output_channel_layout = Zalsabex.Audio.StreamChannelLayout.CH_7_1;
                break;
            default: throw new InvalidOperationException();
            }
            // For each output channel in layout order, holds the source index of that channel in
            // the stream.
            var chmap = Zalsabex.Audio.StreamChannelLayoutUtils.GetChannelsInOrder( output_channel_layout ).Select( x=>stream.Format.ChannelToIndex(x) ).ToArray();

            // Mono going to stereo feeds source channel 0 to both outputs.
            if (stream.Format.Channels == 1 && chmap.Length == 2)
            {
                chmap[0] = 0;
                chmap[1] = 0;
            }

            // An identity map of the same length adds no stream and no signal path entry.
            Boolean isChanged = false;
            if ( chmap.Length != stream.Format.Channels ) {
                isChanged = true;
            } else {
                for ( int i=0; i < chmap.Length; ++i ) {
                    if ( chmap[i] != i ) {
                        isChanged = true;
                    }
                }
            }
            if ( isChanged )
            {
                var from = Zalsabex.Audio.StreamChannelLayoutUtils.ToDisplayString(stream.Format.ChannelLayout);
                var to = String.Empty;
                // When the source layout has no display name, both layouts are shown by their enum
                // names instead.
                if (from == "Other") {
                    to = stream.Format.ChannelLayout.ToString() + " → " + output_channel_layout.ToString();
                }
                else {
                    to = from + " → " + output_channels;
                }

                stream = new Zalsabex.Audio.ChannelMappingStream(env, stream, chmap, output_channel_layout);

                signal_path.Add(new ChannelMappingSignalPathElement(to));
            }

            if( output_channel_layout == Zalsabex.Audio.StreamChannelLayout.CH_7_1 && swap_rear_and_surround_channels ) {
                // Outputs 4 and 5 take inputs 6 and 7, and the reverse, which matches the back and
                // surround order in DspChannels_7_1. This step adds no signal path entry.
                var swap_map = new int?[] { 0, 1, 2, 3, 6, 7, 4, 5 };
                stream = new Zalsabex.Audio.ChannelMappingStream(env, stream, swap_map, output_channel_layout);
            }

            return stream;
        }

        /// <summary>
        /// Notifies every item, headroom and SRC included.
        /// </summary>
        public void NotifyNetworkReachabilityChanged()
        {
            foreach (var item in AllItems)
                item.NotifyNetworkReachabilityChanged();
        }

        /// <summary>
        /// ChangedEvent is implicitly thread-safe.
        /// HACK: cb arguments are expected to have Post methods to marshal tp the appropriate client thread.
        /// </summary>
        static readonly Zalsabex.Concurrency.Event<Action<Zalsabex.Broker.Api.DspConfig>> ChangedEvent = new Zalsabex.Concurrency.Event<Action<Zalsabex.Broker.Api.DspConfig>>();
        /// <summary>
        /// Each handler receives this instance, so one handler can serve the configs of several
        /// devices.
        /// </summary>
        protected void OnChanged()
        {
            FireEvent(ChangedEvent, h => h(this));
        }   // fires when oob data changes (audeze, etc)
        /// <summary>
        /// Subscriptions go through the base class with the single static event object.
        /// </summary>
        public event Action<Zalsabex.Broker.Api.DspConfig> Changed     // oob data change on transport thread
        {
            add { AddHandler(ChangedEvent, value); }
            remove { RemoveHandler(ChangedEvent, value); }
        }               // fires when oob data changes (audeze, etc)

        /// <summary>
        /// Names the channel indices of each output layout. Indices 4 to 7 follow the same order
        /// that MapChannels swaps.
        /// </summary>
        internal static readonly List<DspChannel> DspChannels_2_0 = new List<DspChannel>
        {
            new DspChannel { Channel = 0, Name = "Left" },
            new DspChannel { Channel = 1, Name = "Right" }
        };
        internal static readonly List<DspChannel> DspChannels_5_1 = new List<DspChannel>
        {
            new DspChannel { Channel = 0, Name = "Left" },
            new DspChannel { Channel = 1, Name = "Right" },
            new DspChannel { Channel = 2, Name = "Center" },
            new DspChannel { Channel = 3, Name = "LFE" },
            new DspChannel { Channel = 4, Name = "Surround Left" },
            new DspChannel { Channel = 5, Name = "Surround Right" },
        };
        internal static readonly List<DspChannel> DspChannels_7_1 = new List<DspChannel>
        {
            new DspChannel { Channel = 0, Name = "Left" },
            new DspChannel { Channel = 1, Name = "Right" },
            new DspChannel { Channel = 2, Name = "Center" },
            new DspChannel { Channel = 3, Name = "LFE" },
            new DspChannel { Channel = 4, Name = "Back Left" },
            new DspChannel { Channel = 5, Name = "Back Right" },
            new DspChannel { Channel = 6, Name = "Surround Left" },
            new DspChannel { Channel = 7, Name = "Surround Right" }
        };
        /// <summary>
        /// The first eight entries repeat the 7.1 names. Indices 8 to 31 have no name, for 32
        /// entries in all.
        /// </summary>
        internal static readonly List<DspChannel> DspChannels_GlobalAll = new List<DspChannel>
        {
            new DspChannel { Channel = 0, Name = "Left" },
            new DspChannel { Channel = 1, Name = "Right" },
            new DspChannel { Channel = 2, Name = "Center" },
            new DspChannel { Channel = 3, Name = "LFE" },
            new DspChannel { Channel = 4, Name = "Back Left" },
            new DspChannel { Channel = 5, Name = "Back Right" },
            new DspChannel { Channel = 6, Name = "Surround Left" },
            new DspChannel { Channel = 7, Name = "Surround Right" },
            new DspChannel { Channel = 8 },
            new DspChannel { Channel = 9 },
            new DspChannel { Channel = 10 },
            new DspChannel { Channel = 11 },
            new DspChannel { Channel = 12 },
            new DspChannel { Channel = 13 },
            new DspChannel { Channel = 14 },
            new DspChannel { Channel = 15 },
            new DspChannel { Channel = 16 },
            new DspChannel { Channel = 17 },
            new DspChannel { Channel = 18 },
            new DspChannel { Channel = 19 },
            new DspChannel { Channel = 20 },
            new DspChannel { Channel = 21 },
            new DspChannel { Channel = 22 },
            new DspChannel { Channel = 23 },
            new DspChannel { Channel = 24 },
            new DspChannel { Channel = 25 },
            new DspChannel { Channel = 26 },
            new DspChannel { Channel = 27 },
            new DspChannel { Channel = 28 },
            new DspChannel { Channel = 29 },
            new DspChannel { Channel = 30 },
            new DspChannel { Channel = 31 }
        };
    }
}
