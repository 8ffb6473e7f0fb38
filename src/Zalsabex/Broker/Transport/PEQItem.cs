/*
 * Holds the ordered list of PEQ filters for one DSP configuration item, keeps it mirrored into the
 * item's "filters" JSON list, and chains enabled filters into the audio stream. Edits from the API
 * (add, remove, reorder, show-all-channels) are posted, change the shared list, rewrite the JSON
 * through UpdateFilters and then call Update. The array _filters_threadsafe is a snapshot of the
 * list that the channel-count, MQA, float-stream and build queries read. It is refreshed only when
 * the constructor or UpdateFilters runs, so any change to _filters must be followed by that call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zalsabex.Audio;
using Zalsabex.Concurrency;
using Base;
using Zalsabex.JSONExtensions;

namespace Zalsabex.Broker.Transport
{
    public class PEQItem : DspConfigItemImpBase<PEQItem>, Api.PEQItem
    {
        /// <summary>
        /// Snapshot array of _filters, replaced only in the constructor and in UpdateFilters.
        /// </summary>
        private PEQFilter[] _filters_threadsafe;
        private readonly SharedList<Api.PEQFilter, TransportThread> _filters = new SharedList<Api.PEQFilter, TransportThread>();
        private bool _show_all_channels;

        public PEQItem(DspConfig config, JDictionary data) : base(config, data, true)
        {
            // A missing "filters" list is treated as empty.
            var jfilters = kdc.GetOptList("filters");
            jfilters ??= new JList();
            _show_all_channels = kdc.GetOptBool("show_all_channels") ?? false;
            foreach (JDictionary jfilter in jfilters)
            {
                var filter = new PEQFilter(this, jfilter);
                // Entries of unknown type are left out of _filters, so the next UpdateFilters
                // rewrites "filters" without them.
                if (filter.Imp is not PEQUnknownFilter) _filters.Add(filter);
            }
            _filters_threadsafe = _filters.Select(x=> (PEQFilter)x).ToArray();
        }

        internal int MaxChannelCount
        {
            // Largest ChannelsUsed across all filters, enabled or not. Channel hiding uses it as
            // the visibility cut when it is above 8.
            get { return _filters_threadsafe.Max(x => x.Imp.ChannelsUsed); }
        }
        internal DspConfig DspConfig { get { return _config; } }
        internal int EnabledParametricBandCount
        {
            // Totals EnabledBandCount over enabled parametric equalizer filters only; other filter
            // kinds add nothing.
            get { return _filters_threadsafe.Where(x => x.IsEnabled).Select(x => x.Imp).OfType<PEQParametricEqualizer>().Sum(x => x.EnabledBandCount); }
        }
        internal void UpdateFilters()
        {
            // The existing list is cleared and refilled from _filters in their current order, so
            // the stored order follows RemoveFilters, ReorderFilters and AddFilter.
            JList jfilters = kdc.GetOptList("filters");
            jfilters ??= new JList();
            jfilters.Clear();
            foreach (var filter in _filters)
            {
                jfilters.Add(((PEQFilter)filter)._data);
            }
            kdc["filters"] = jfilters;
            _filters_threadsafe = _filters.Select(x => (PEQFilter)x).ToArray();
        }

        public Api.DataList<Api.PEQFilter> Filters { get { return Read<SharedList<Api.PEQFilter, TransportThread>>(self => self._filters); } }
        public void RemoveFilters(IList<Api.PEQFilter> filters, ResultCallback cb_result)
        {
            Post(clientcx =>
            {
                WriteBarrier();
                _filters.RemoveAll(x => filters.Contains(x));

                UpdateFilters();
                Update();

                clientcx.Post(() => cb_result(Status.Success));
            });
        }
        public void ReorderFilters(IList<Api.PEQFilter> filters, ResultCallback cb_result)
        {
            Post(clientcx =>
            {
                WriteBarrier();
                _filters.Replace(filters);

                UpdateFilters();
                Update();

                clientcx.Post(() => cb_result(Status.Success));
            });
        }


        public bool ShowAllChannels { get { return Read<bool>(self => self._show_all_channels); } }

        public void SetShowAllChannels(bool show_all_channels, ResultCallback cb_result)
        {
            Post(clientcx =>
            {
                WriteBarrier();
                // Stores the flag in both the field and the item's data; Update(false) then passes
                // false to the base update.
                kdc["show_all_channels"] = _show_all_channels = show_all_channels;
                Update(false);
                clientcx.Post(() => cb_result(Status.Success));
            });
        }


        private static readonly string[] _addfiltertypes = new string[]{"parametric_equalizer",
                "sos",
                "mute",
                "gain",
                "delay",
                "remix",
                "invert_phase"};

        public Api.DataList<string> AddFilterTypes { get { return _addfiltertypes.ToDataList(); } }

        static Event<Action<Api.PEQItem>> ChangedEvent = new Event<Action<Api.PEQItem>>();
        event Action<Api.PEQItem> Api.PEQItem.Changed { add { AddHandler(ChangedEvent, value); } remove { RemoveHandler(ChangedEvent, value); } }

        public override void Compute()
        {
            // Walks the shared list rather than the snapshot and computes every filter, including
            // disabled ones.
            foreach (var b in _filters)
            {
                ((PEQFilter)b).Imp.Compute();
            }
        }
        public override bool HasMQACompatibleDSP
        {
            get { return _filters_threadsafe.Any(x => x.IsEnabled && x.Imp.HasMQACompatibleDSP); }
        }

        public override bool HasMQAIncompatibleDSP
        {
            get { return _filters_threadsafe.Any(x => x.IsEnabled && x.Imp.HasMQAIncompatibleDSP); }
        }
        public override bool RequiresFloatStream
        {
            get
            {
                // Any single enabled filter makes the item ask for a float stream.
                foreach (var filter in _filters_threadsafe) if (filter.IsEnabled) return true;
                return false;
            }
        }

        protected override AudioStream BuildImp(AudioEnv env, AudioStream stream, List<SignalPathElement> signal_path)
        {
            // Enabled filters are built in list order, each taking the previous one's output, and
            // disabled ones are skipped. One ProceduralEQSignalPathElement recording the count is
            // added only when at least one filter ran, so three enabled filters out of five add
            // one element with count 3.
            int sig_count = 0;
            foreach (var filter in _filters_threadsafe)
            {
                if (!filter.IsEnabled) continue;
                stream = filter.Imp.Build(env, stream, signal_path);
                sig_count++;
            }
            if (sig_count > 0)
                signal_path.Add(new ProceduralEQSignalPathElement(sig_count));

            return stream;
        }

        public void AddFilter(string item_type, ResultCallback<Api.PEQFilter> cb_result)
        {
            Post(clientcx =>
            {
                // New filters start enabled. The type is checked by constructing the filter, and
                // an unknown type reports InvalidArgument without touching the list.
                var filter = new PEQFilter(this, new JDictionary("type", item_type, "enabled", true));
                if (filter.Imp is PEQUnknownFilter)
                {
                    clientcx.Post(() => cb_result(Status.InvalidArgument));
                    return;
                }

                WriteBarrier();
                _filters.Add(filter);

                UpdateFilters();
                Update();

                clientcx.Post(() => cb_result(new Result<Api.PEQFilter>(filter)));
            });
        }
        protected override void OnChanged()
        {
            FireEvent(ChangedEvent, h => h.Invoke(this));
        }
    }
}
