/*
 * Builds four fixed lists of AudezePreset objects in the constructor: low-latency and "clear"
 * correction filters for the same headphone models, two spatial filters, and three HRTF filters.
 * Each preset is given the module and its preset key, filter key and model name. Once all four
 * lists are filled, one queued job asks every preset in turn to check for an update. The lists are
 * then served through read-only properties, and AudezePresetsItem picks AllClear or AllLowLatency
 * by filter style.
 */
using System.Collections;
using System.Collections.Generic;
using Zalsabex.Broker.Api;
using Zalsabex.Concurrency;
using Eldelin;

namespace Zalsabex.Broker.Transport
{
    /// <summary>
    /// Fixed catalogue of filters. The low-latency and clear lists hold the same models in the same
    /// order and share each PresetKey, which is how the style switch finds the matching model; only
    /// the filter key differs.
    /// </summary>
    public class AudezePresets
    {
        /// <summary>
        /// AudezePresetsItem._PickFilter selects this list for any style other than "clear",
        /// including its "lowlatency" default.
        /// </summary>
        private List<AudezePreset> _all_lowlatency = new List<AudezePreset>();
        /// <summary>
        /// Selected only when the style is exactly "clear"; an entry here sits at the same position
        /// as its low-latency twin.
        /// </summary>
        private List<AudezePreset> _all_clear = new List<AudezePreset>();
        /// <summary>
        /// Kept apart from the correction lists, so a spatial key can never be matched when the
        /// style changes.
        /// </summary>
        private List<AudezePreset> _all_spatial = new List<AudezePreset>();
        /// <summary>
        /// Filled with entries built without a model name, unlike the three lists above.
        /// </summary>
        private List<AudezePreset> _all_hrtf = new List<AudezePreset>();

        /// <summary>
        /// All four lists are filled before the thread-pool job is queued, so the loops in that job
        /// walk finished lists and never meet one still being added to.
        /// </summary>
        public AudezePresets(Module module)
        {
            // Arguments are module, preset key, filter key and model name; the model name feeds
            // the autodetect data and branding.
            _all_lowlatency.Add(new AudezePreset(module, "audeze_crbn",     "audeze_crbn",       "CRBN"));
            // In the low-latency list the preset key and filter key are the same string, so either
            // can identify the filter.
            _all_lowlatency.Add(new AudezePreset(module, "audeze_lcd5",     "audeze_lcd5",       "LCD-5"));
            _all_lowlatency.Add(new AudezePreset(module, "audeze_lcd4",     "audeze_lcd4",       "LCD-4"));
            _all_lowlatency.Add(new AudezePreset(module, "audeze_lcd4z",    "audeze_lcd4z",      "LCD-4z"));
            _all_lowlatency.Add(new AudezePreset(module, "audeze_lcdmx4",   "audeze_lcdmx4",     "LCD-MX4"));
            _all_lowlatency.Add(new AudezePreset(module, "audeze_lcdx",     "audeze_lcdx",       "LCD-X"));
            // The 2021 revisions are separate entries with their own keys, so they do not share a
            // filter with the base LCD-X and LCD-XC.
            _all_lowlatency.Add(new AudezePreset(module, "audeze_lcdx_2021","audeze_lcdx_2021",  "LCD-X 2021"));
            _all_lowlatency.Add(new AudezePreset(module, "audeze_lcdxc",    "audeze_lcdxc",      "LCD-XC"));
            _all_lowlatency.Add(new AudezePreset(module, "audeze_lcdxc_2021","audeze_lcdxc_2021","LCD-XC 2021"));
            _all_lowlatency.Add(new AudezePreset(module, "audeze_lcd1",     "audeze_lcd1",       "LCD-1"));
            _all_lowlatency.Add(new AudezePreset(module, "audeze_lcd3",     "audeze_lcd3",       "LCD-3"));
            _all_lowlatency.Add(new AudezePreset(module, "audeze_lcd2",     "audeze_lcd2",       "LCD-2"));
            _all_lowlatency.Add(new AudezePreset(module, "audeze_lcd2c",    "audeze_lcd2c",      "LCD-2C"));
            _all_lowlatency.Add(new AudezePreset(module, "audeze_lcd2cclosed", "audeze_lcd2cclosed", "LCD-2 Closed-Back"));
            _all_lowlatency.Add(new AudezePreset(module, "audeze_lcdgx",    "audeze_lcdgx",      "LCD-GX"));
            _all_lowlatency.Add(new AudezePreset(module, "audeze_euclid",   "audeze_euclid",     "Euclid"));
            _all_lowlatency.Add(new AudezePreset(module, "audeze_lcdi4",    "audeze_lcdi4",      "LCD-i4"));
            _all_lowlatency.Add(new AudezePreset(module, "audeze_isine20",  "audeze_isine20",    "iSINE20"));
            // This model name holds two names joined by a slash, and that combined string is what
            // autodetect data and branding report as the model.
            _all_lowlatency.Add(new AudezePreset(module, "audeze_isine10",  "audeze_isine10",    "iSINE10/LX"));
            _all_lowlatency.Add(new AudezePreset(module, "audeze_el8open",  "audeze_el8open",    "EL-8 Open"));
            _all_lowlatency.Add(new AudezePreset(module, "audeze_el8c",     "audeze_el8c",       "EL-8 Closed/Ti"));
            _all_lowlatency.Add(new AudezePreset(module, "audeze_sineclosed","audeze_sineclosed", "SINE Closed"));
            _all_lowlatency.Add(new AudezePreset(module, "audeze_sineopen", "audeze_sineopen",    "SINE DX Open"));

            // Same preset keys as the low-latency list, with "clear" filter keys; adding a model
            // means adding it to both lists.
            _all_clear.Add(new AudezePreset(module, "audeze_crbn",          "audeze_clear_crbn",       "CRBN"));
            // Each filter key here is the preset key with "clear_" inserted after the "audeze_"
            // prefix. For example, "audeze_crbn" becomes "audeze_clear_crbn".
            _all_clear.Add(new AudezePreset(module, "audeze_lcd5",          "audeze_clear_lcd5",       "LCD-5"));
            _all_clear.Add(new AudezePreset(module, "audeze_lcd4",          "audeze_clear_lcd4",       "LCD-4"));
            _all_clear.Add(new AudezePreset(module, "audeze_lcd4z",         "audeze_clear_lcd4z",      "LCD-4z"));
            _all_clear.Add(new AudezePreset(module, "audeze_lcdmx4",        "audeze_clear_lcdmx4",     "LCD-MX4"));
            _all_clear.Add(new AudezePreset(module, "audeze_lcdx",          "audeze_clear_lcdx",       "LCD-X"));
            _all_clear.Add(new AudezePreset(module, "audeze_lcdx_2021",     "audeze_clear_lcdx_2021",  "LCD-X 2021"));
            _all_clear.Add(new AudezePreset(module, "audeze_lcdxc",         "audeze_clear_lcdxc",      "LCD-XC"));
            _all_clear.Add(new AudezePreset(module, "audeze_lcdxc_2021",    "audeze_clear_lcdxc_2021", "LCD-XC 2021"));
            _all_clear.Add(new AudezePreset(module, "audeze_lcd1",          "audeze_clear_lcd1",       "LCD-1"));
            _all_clear.Add(new AudezePreset(module, "audeze_lcd3",          "audeze_clear_lcd3",       "LCD-3"));
            _all_clear.Add(new AudezePreset(module, "audeze_lcd2",          "audeze_clear_lcd2",       "LCD-2"));
            _all_clear.Add(new AudezePreset(module, "audeze_lcd2c",         "audeze_clear_lcd2c",      "LCD-2C"));
            _all_clear.Add(new AudezePreset(module, "audeze_lcd2cclosed",   "audeze_clear_lcd2cclosed","LCD-2 Closed-Back"));
            _all_clear.Add(new AudezePreset(module, "audeze_lcdgx",         "audeze_clear_lcdgx",      "LCD-GX"));
            _all_clear.Add(new AudezePreset(module, "audeze_euclid",        "audeze_clear_euclid",     "Euclid"));
            _all_clear.Add(new AudezePreset(module, "audeze_lcdi4",         "audeze_clear_lcdi4",      "LCD-i4"));
            _all_clear.Add(new AudezePreset(module, "audeze_isine20",       "audeze_clear_isine20",    "iSINE20"));
            _all_clear.Add(new AudezePreset(module, "audeze_isine10",       "audeze_clear_isine10",    "iSINE10/LX"));
            _all_clear.Add(new AudezePreset(module, "audeze_el8open",       "audeze_clear_el8open",    "EL-8 Open"));
            _all_clear.Add(new AudezePreset(module, "audeze_el8c",          "audeze_clear_el8c",       "EL-8 Closed/Ti"));
            _all_clear.Add(new AudezePreset(module, "audeze_sineclosed",    "audeze_clear_sineclosed", "SINE Closed"));
            _all_clear.Add(new AudezePreset(module, "audeze_sineopen",      "audeze_clear_sineopen",   "SINE DX Open"));

            // Spatial presets exist only for these two models, and AudezePresetsItem never selects
            // from this list.
            _all_spatial.Add(new AudezePreset(module, "audeze_spatial_lcd4", "audeze_spatial_lcd4", "LCD-4"));
            // As in the low-latency list, the preset key and filter key match, and the model names
            // reuse two names from the correction lists.
            _all_spatial.Add(new AudezePreset(module, "audeze_spatial_lcdi4","audeze_spatial_lcdi4","LCD-i4"));

            // HRTF entries have no model name, so they carry no model branding.
            _all_hrtf.Add(new AudezePreset(module, "audeze_spatial_asymmetric",    "audeze_spatial_asymmetric",       null));
            // Left and right symmetric variants are separate presets, each with its own key.
            _all_hrtf.Add(new AudezePreset(module, "audeze_spatial_symmetric_left","audeze_spatial_symmetric_left",   null));
            _all_hrtf.Add(new AudezePreset(module, "audeze_spatial_symmetric_right","audeze_spatial_symmetric_right", null));

            // Update checks run on a thread-pool thread so the constructor does not wait on the
            // network.
            CallingThread.Current.DoThreadPoolWork(cx =>
            {
                // The update checks start with the clear list, then low-latency, spatial and HRTF,
                // one preset at a time within this single job.
                foreach (var preset in _all_clear) preset.CheckForUpdate();
                foreach (var preset in _all_lowlatency) preset.CheckForUpdate();
                foreach (var preset in _all_spatial) preset.CheckForUpdate();
                foreach (var preset in _all_hrtf) preset.CheckForUpdate();
            });
        }

        /// <summary>
        /// These return the live lists rather than copies; callers that change them change the
        /// catalogue.
        /// </summary>
        public IList<AudezePreset> AllLowLatency
            { get { return _all_lowlatency; } }
        
        /// <summary>
        /// SetFilterType and _PickFilter point an item's _all here for the "clear" style, so
        /// SupportedPresets then lists these entries.
        /// </summary>
        public IList<AudezePreset> AllClear
            { get { return _all_clear; } }

        /// <summary>
        /// Holds only the two entries added in the constructor.
        /// </summary>
        public IList<AudezePreset> AllSpatial
            { get { return _all_spatial; } }

        /// <summary>
        /// These entries were built with a null model name.
        /// </summary>
        public IList<AudezePreset> AllHRTF
            { get { return _all_hrtf; } }
    }
}
