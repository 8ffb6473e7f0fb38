/*
 * Preset list offering Delete, Rename and Save. Save takes a DspConfig and a name, and each
 * operation reports through a ResultCallback.
 */
namespace Zalsabex.Broker.Api
{
    using Base;
    using Remoting;
    [ByRef]
    public interface DspPresets
    {
        DataList<DspPreset> Presets { get; }
        void Delete(DspPreset preset, ResultCallback cb_result);
        void Rename(DspPreset preset, string new_name, ResultCallback cb_result);
        void Save(DspConfig config, string name, ResultCallback cb_result);
    }
}
