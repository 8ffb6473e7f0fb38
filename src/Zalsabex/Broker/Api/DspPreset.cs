/*
 * Named DSP preset with a Changed event, managed as a list by DspPresets.
 */
namespace Zalsabex.Broker.Api
{
    using Remoting;
    using System;
    [ByRef]
    public interface DspPreset
    {
        string Name { get; }
        event Action<DspPreset> Changed;
    }
}
