/*
 * One equalizer band at a Frequency that cannot be changed through this interface, with a gain in
 * dB ranging from MinGainDb to MaxGainDb that is set through SetGainDb.
 */
namespace Zalsabex.Broker.Api
{
    using Base;
    using Remoting;
    using System;
    [ByRef]
    public interface EqualizerBand
    {
        double Frequency { get; }
        double MinGainDb { get; }
        double MaxGainDb { get; }
        double GainDb { get; }
        void SetGainDb(double gain_db, ResultCallback cb_result);
        event Action<EqualizerBand> Changed;
    }
}
