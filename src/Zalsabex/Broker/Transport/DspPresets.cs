/*
 * Keeps the list of DSP presets, which the constructor loads once from the module config and _Save
 * writes back whole after every change. Presets are matched by name after trimming and
 * lowercasing, so saving or renaming onto a taken name removes the older preset. Public operations
 * run inside Post and answer through the client context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.Concurrency;
using Zalsabex.JSONExtensions;
using Eldelin;

namespace Zalsabex.Broker.Transport
{
    public class DspPresets : SharedObject<DspPresets, TransportThread>, Api.DspPresets
    {
        readonly Module _module;
        JDictionary _data;
        readonly SharedList<Api.DspPreset, TransportThread> _presets = new SharedList<Api.DspPreset, TransportThread>();

        Zalsabex.Broker.Api.DataList<Api.DspPreset> Api.DspPresets.Presets => _presets;

        public IEnumerable<DspPreset> Presets => _presets.Select(x => (DspPreset)x);

        public DspPresets(Module module)
        {
            _module = module;

            if (!_module.Config.TryLoadDspPresets(out _data))
                _data = new JDictionary { { "version", 1 }, { "presets", new JList() } };

            bool rewritedb = false;
            // A missing presets list is treated as empty.
            foreach (JDictionary cfg in _data.GetList("presets") ?? new JList())
            {
                var presetid = cfg.GetOptString("preset_id");
                // A preset with no id, or with the all-zero id, gets a fresh GUID, and one save
                // then runs at the end of loading.
                if (presetid is null || presetid == "00000000-0000-0000-0000-000000000000")
                {
                    cfg["preset_id"] = Guid.NewGuid().ToString();
                    rewritedb = true;
                }
                _presets.Add(new DspPreset(_module, cfg));
            }
            // Case-insensitive by name, e.g. "bass" sorts before "Rock".
            _presets.Sort((x, y) => x.Name.ToLowerInvariant().CompareTo(y.Name.ToLowerInvariant()));

            if (rewritedb)
                _Save();
        }

        private void _Save()
        {
            // Stores each preset's own dictionary, so name changes made through DspPreset are
            // included; the list is written in its current order and then sorted in memory.
            _data["presets"] = new JList(_presets.Select(x => ((DspPreset)x).SaveData));
            _presets.Sort((x, y) => x.Name.ToLowerInvariant().CompareTo(y.Name.ToLowerInvariant()));

            _module.Config.SaveDspPresets(_data);
        }

        public void Delete(Api.DspPreset preset, ResultCallback cb_result)
        {
            SharedObject<DspPresets, TransportThread>.Post(clientcx =>
            {
                // A preset not in the list gives NotFound; on success the Deleted handlers run
                // before the save.
                if (_presets.Remove(preset))
                {
                    ((DspPreset)preset).NotifyDeleted();
                    _Save();
                    clientcx.Post(() => cb_result(Status.Success));
                }
                else
                {
                    clientcx.Post(() => cb_result(Status.NotFound));
                }
            });
        }

        private void _RemoveByName(string name)
        {
            // Iterates a copy because matches are removed inside the loop; every match is removed,
            // each after CleanupDeletedPreset runs on its data.
            foreach (DspPreset preset in _presets.ToArray())
            {
                var normalizedName = _Normalize(name);
                if (_Normalize(preset.Name) == normalizedName)
                {
                    DspConfig.CleanupDeletedPreset(_module, preset.Data);
                    _presets.Remove(preset);
                }
            }
        }

        /// <summary>
        /// Example: "  Rock " and "rock" both become "rock".
        /// </summary>
        private string _Normalize(string name)
        {
            return name.Trim().ToLowerInvariant();
        }

        internal void Update(DspPreset preset, DspConfig config)
        {
            // Passes false to SnapshotForPreset, as Save does.
            preset.Update(config.SnapshotForPreset(false));
            _Save();
        }

        public void Save(Api.DspConfig config, string name, ResultCallback cb_result)
        {
            SharedObject<DspPresets, TransportThread>.Post(clientcx =>
            {
                // Blank names are rejected, and the trimmed name is the one stored.
                name = name.Trim();
                if (string.IsNullOrWhiteSpace(name))
                {
                    clientcx.Post(() => cb_result(Status.InvalidArgument));
                    return;
                }

                var cfg = new JDictionary
                {
                    { "preset_id", Guid.NewGuid().ToString() },
                    { "name", name.Trim() },
                    { "data", ((DspConfig)config).SnapshotForPreset(false) },
                };

                // The snapshot in cfg is taken before older presets with this name are removed;
                // the new preset then gets a fresh id, and NotifySaveAs passes it to the config.
                _RemoveByName(name);
                var preset = new DspPreset(_module, cfg);
                _presets.Add(preset);
                ((DspConfig)config).NotifySaveAs(preset);
                _Save();
                
                clientcx.Post(() => cb_result(Status.Success));
            });
        }

        public void Rename(Api.DspPreset apipreset, string new_name, ResultCallback cb_result)
        {
            SharedObject<DspPresets, TransportThread>.Post(clientcx =>
            {
                // An identical name changes nothing and still reports Success.
                if (new_name == apipreset.Name)
                {
                    clientcx.Post(() => cb_result(Status.Success));
                    return;
                }

                // Removal is skipped when the names differ only in case or outer spaces, because
                // the preset being renamed would itself match and be removed.
                if (_Normalize(new_name) != _Normalize(apipreset.Name))
                {
                    _RemoveByName(new_name);
                }

                ((DspPreset)apipreset).Rename(new_name);
                _Save();

                clientcx.Post(() => cb_result(Status.Success));
            });
        }
    }
}
