using System;
using Base;
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models
{
    /// <summary>
    /// Script methods of the DSP preset list. Their results are not handed back to the script.
    /// </summary>
    [Zendazo.Extension(typeof(global::Zalsabex.Broker.Api.DspPresets))]
    public static class brooexposer_BROKERDspPresets
    {
        public static void method_save(DspPresets self, DspConfig config, string name)
        {
            self.Save(config, name, new ResultCallback(result => { }));
        }

        public static void method_rename(DspPresets self, DspPreset preset, string new_name)
        {
            self.Rename(preset, new_name, new ResultCallback(result => { }));
        }

        public static void method_delete(DspPresets self, DspPreset preset)
        {
            self.Delete(preset, new ResultCallback(result => { }));
        }
    }

    /// <summary>
    /// Script methods of the parametric equalizer preset list. Their results are not handed back
    /// to the script.
    /// </summary>
    [Zendazo.Extension(typeof(global::Zalsabex.Broker.Api.ParametricEqualizerPresets))]
    public static class brooexposer_BROKERParametricEqualizerPresets
    {
        public static void method_save(ParametricEqualizerPresets self, ParametricEqualizerConfig config, string name)
        {
            self.Save(config, name, new ResultCallback(result => { }));
        }

        public static void method_rename(ParametricEqualizerPresets self, ParametricEqualizerPreset preset, string new_name)
        {
            self.Rename(preset, new_name, new ResultCallback(result => { }));
        }

        public static void method_delete(ParametricEqualizerPresets self, ParametricEqualizerPreset preset)
        {
            self.Delete(preset, new ResultCallback(result => { }));
        }
    }
}
