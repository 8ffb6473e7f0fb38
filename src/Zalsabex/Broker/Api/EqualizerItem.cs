/*
 * Equalizer made of a band list plus a preamp gain with its own limits. Gains for single bands are
 * set on each EqualizerBand, and ResetAll reports through its callback.
 */
namespace Zalsabex.Broker.Api
{
    using Base;
    using Remoting;
    using System;
    [ByRef]
    public interface EqualizerItem
    {
        DataList<EqualizerBand> Bands { get; }
        double MinPreampGainDb { get; }
        double MaxPreampGainDb { get; }
        double PreampGainDb { get; }
        void SetPreampGainDb(double gain_db, ResultCallback cb_result);
        void ResetAll(ResultCallback cb_result);
        event Action<EqualizerItem> Changed;
    }
}
