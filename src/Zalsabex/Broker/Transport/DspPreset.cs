/*
 * Wraps one stored DSP preset dictionary, keeping its name and id in fields while "name" and the
 * nested "data" stay in the same dictionary that DspPresets saves. Each mutation calls
 * WriteBarrier first and then fires Changed.
 */
using System;
using Base;
using Zalsabex.Broker.Api;
using Zalsabex;
using Zalsabex.Concurrency;
using Zalsabex.JSONExtensions;

namespace Zalsabex.Broker.Transport
{
    public class DspPreset : SharedObject<DspPreset, TransportThread>, Api.DspPreset
    {
        readonly JDictionary _data;
        private string _name;
        private string _preset_id;

        public DspPreset(Module module, JDictionary data)
        {
            _data = data;
            _name = data.GetString("name");
            _preset_id = data.GetString("preset_id");
            var dspdata = _data["data"] as JDictionary;
            // The migration result is not kept, so it takes effect only through changes to the
            // nested dictionary itself.
            DspConfig.MigrateDspConfigIfNeeded(module, dspdata);
        }

        public string Name => Read(self => self._name);

        internal void Update(JDictionary data)
        {
            WriteBarrier(false);
            // Replaces only the settings; the name and id stay unchanged.
            _data["data"] = data;
            OnChanged();
        }

        internal void Rename(string newname)
        {
            WriteBarrier(false);
            _data["name"] = _name = newname;
            OnChanged();
        }

        internal void NotifyDeleted()
        {
            if (Deleted is not null)
                Deleted();
        }

        internal event Action Deleted;

        internal string PresetId => _preset_id;

        /// <summary>
        /// The whole dictionary, including name and id, which DspPresets._Save writes back.
        /// </summary>
        internal JDictionary SaveData => _data;

        internal JDictionary Data => _data["data"] as JDictionary;

        protected void OnChanged()
        {
            FireEvent(ChangedEvent, h => h(this));
        }

        /// <summary>
        /// Static key shared by all presets and used with AddHandler, RemoveHandler and FireEvent.
        /// </summary>
        static Event<Action<Api.DspPreset>> ChangedEvent = new Event<Action<Api.DspPreset>>();

        public event Action<Api.DspPreset> Changed
        {
            add { AddHandler(ChangedEvent, value); }
            remove { RemoveHandler(ChangedEvent, value); }
        }
    }
}
