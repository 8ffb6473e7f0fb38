/*
 * Keeps named parametric equalizer presets as JSON dictionaries, loaded from and saved back to the
 * module config. ParametricEqualizerPresets wraps each entry of the "presets" list in a
 * ParametricEqualizerPreset. Its Delete, Save and Rename run their work through Post and report a
 * Status back through clientcx.Post. Each change rebuilds the "presets" list from the wrappers'
 * SaveData, sorts the live list by lowercased name and persists the document. Names match after
 * trimming and lowercasing, so saving or renaming onto an existing name removes the older presets
 * with that name.
 */
using Base;
using Zalsabex.Concurrency;
using Zalsabex.JSONExtensions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zalsabex.Broker.Transport
{
    public class ParametricEqualizerPreset : SharedObject<ParametricEqualizerPreset, TransportThread>
        , Zalsabex.Broker.Api.ParametricEqualizerPreset
    {
        /// <summary>
        /// The whole stored preset: "name" holds the display name and "data" holds the snapshotted
        /// equalizer settings.
        /// </summary>
        private JDictionary _data;
        private string _name;

        public ParametricEqualizerPreset(JDictionary data)
        {
            _data = data;
            _name = _data.GetString("name");
        }

        public string Name
        {
            get
            {
                return Read(self => self._name);
            }
        }

        internal void Rename(string newname)
        {
            WriteBarrier(false);
            // Writes both the dictionary and the cached field, so Name and the persisted SaveData
            // agree.
            _data["name"] = _name = newname;
            OnChanged();
        }

        /// <summary>
        /// Returns the live dictionary that Rename edits, which _Save places into the "presets"
        /// list.
        /// </summary>
        internal JDictionary SaveData
        {
            get
            {
                return _data;
            }
        }

        internal JDictionary Data
        {
            get
            {
                // The as cast yields null when "data" is not a JDictionary.
                return _data["data"] as JDictionary;
            }
        }

        protected void OnChanged()
        {
            FireEvent(ChangedEvent, h => h(this));
        }

        public event Action<Zalsabex.Broker.Api.ParametricEqualizerPreset> Changed
        {
            add { AddHandler(ChangedEvent, value); }
            remove { RemoveHandler(ChangedEvent, value); }
        }

        private static Event<Action<Zalsabex.Broker.Api.ParametricEqualizerPreset>> ChangedEvent = new Event<Action<Zalsabex.Broker.Api.ParametricEqualizerPreset>>();
    }

    public class ParametricEqualizerPresets : SharedObject<ParametricEqualizerPresets, TransportThread>
        , Zalsabex.Broker.Api.ParametricEqualizerPresets
    {
        public Api.DataList<Zalsabex.Broker.Api.ParametricEqualizerPreset> Presets { get { return _presets; } }

        public ParametricEqualizerPresets(Module module)
        {
            _module = module;
            // When no stored presets load, the code starts from an empty version-1 document.
            if (!_module.Config.TryLoadParametricEqualizerPresets(out _data))
            {
                _data = new JDictionary
                {
                    { "version", 1 },
                    { "presets", new JList() },
                };
            }
            // A missing "presets" list is treated as empty.
            foreach (JDictionary jpreset in _data.GetList("presets") ?? new JList())
            {
                _presets.Add(new ParametricEqualizerPreset(jpreset));
            }
        }

        private void _Save()
        {
            // Rebuilt from the wrappers on each save, so deletions, renames and additions all
            // reach the stored document.
            _data["presets"] = new JList(_presets.Select(x => (x as ParametricEqualizerPreset).SaveData));
            _presets.Sort((x, y) => { return x.Name.ToLowerInvariant().CompareTo(y.Name.ToLowerInvariant()); });
            _module.Config.SaveParametricEqualizerPresets(_data);
        }

        public void Delete(Zalsabex.Broker.Api.ParametricEqualizerPreset preset, ResultCallback cb_result)
        {
            Post(clientcx =>
            {
                // When preset is not in the list, NotFound is reported and nothing is saved.
                if (_presets.Remove(preset))
                {
                    _Save();
                    clientcx.Post(() => cb_result(Status.Success));
                }
                else
                {
                    clientcx.Post(() => cb_result(Status.NotFound));
                }
            });
        }

        private void _RemoveByName(string name, Zalsabex.Broker.Api.ParametricEqualizerPreset except = null)
        {
            // Iterates over a copy, because matching presets are removed from _presets inside the
            // loop.
            foreach (var preset in _presets.ToArray())
            {
                var normalized_name = _Normalize(name);
                // Matches by normalized name, so " Bass " and "bass" collide. except spares the
                // preset being renamed.
                if (_Normalize(preset.Name) == normalized_name && preset != except)
                    _presets.Remove(preset);
            }
        }

        private string _Normalize(string name)
        {
            return name.Trim().ToLowerInvariant();
        }

        public void Save(Zalsabex.Broker.Api.ParametricEqualizerConfig config, string name, ResultCallback cb_result)
        {
            Post(clientcx =>
            {
                // Trimming runs before the blank check, so "   " becomes "" and gets
                // InvalidArgument.
                name = name.Trim();

                if (string.IsNullOrWhiteSpace(name))
                {
                    clientcx.Post(() => cb_result(Status.InvalidArgument));
                    return;
                }

                JDictionary snapshotted_config = null;
                // Only these two config types can be snapshotted. Any other type throws inside the
                // posted action.
                if (config is ParametricEqualizerItem)
                    snapshotted_config = (config as ParametricEqualizerItem).SnapshotForPreset();
                else if (config is PEQParametricEqualizer)
                    snapshotted_config = (config as PEQParametricEqualizer).SnapshotForPreset();
                else
                    throw new InvalidOperationException();

                var new_preset = new JDictionary
                {
                    { "name", name.Trim() },
                    { "data", snapshotted_config },
                };

                // Same-name presets are removed before the add, so saving "Vocal" replaces an
                // existing "vocal ".
                _RemoveByName(name);
                _presets.Add(new ParametricEqualizerPreset(new_preset));
                _Save();
                clientcx.Post(() => cb_result(Status.Success));
            });
        }

        public void Rename(Zalsabex.Broker.Api.ParametricEqualizerPreset apipreset, string new_name, ResultCallback cb_result)
        {
            Post(clientcx =>
            {
                // This comparison is exact and untrimmed, so renaming "rock" to "Rock" still goes
                // through the full rename path.
                if (new_name == apipreset.Name)
                {
                    clientcx.Post(() => cb_result(Status.Success));
                    return;
                }

                // Drops any other preset whose normalized name matches the new name, leaving only
                // the renamed one.
                _RemoveByName(new_name, apipreset);
                (apipreset as ParametricEqualizerPreset).Rename(new_name);
                _Save();
                clientcx.Post(() => cb_result(Status.Success));
            });
        }

        private Module _module;
        private JDictionary _data;
        private SharedList<Zalsabex.Broker.Api.ParametricEqualizerPreset, TransportThread> _presets = new SharedList<Zalsabex.Broker.Api.ParametricEqualizerPreset,TransportThread>();
    }
}
