/*
 * Defines the conversion algorithm kinds and the settings for sample-rate and DSD processing on an
 * item. Most settings follow the same shape: a Supports flag, often a list of allowed values, the
 * current value, and a setter that reports completion through a callback. Changed announces
 * updates. Conversion rules are exposed as a list of SampleRateConversionRule objects, each with
 * its own setter, rather than through one setter here.
 */
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
  public enum SampleRateConversionAlgorithm
  {
    BestEffort,
    HighQuality,
    Other,
    MQA,
  }

  [ByRef]
  public interface SampleRateConversionItem
  {
    bool SupportsSRCFilterType {get;}
    DataList<string> SupportedSRCFilterType {get;}
    string SRCFilterType {get;}
    void SetSRCFilterType(string value, Base.ResultCallback cb_result);

    bool SupportsDSDModulator {get;}
    DataList<string> SupportedDSDModulator {get;}
    string DSDModulator {get;}
    void SetDSDModulator(string value, Base.ResultCallback cb_result);

    bool SupportsParallelDSDModulator {get;}
    bool ParallelDSDModulator {get;}
    void SetParallelDSDModulator (bool enable, Base.ResultCallback cb_result);

    bool SupportsAllowDSDProcessing {get;}
    bool AllowDSDProcessing {get;}
    void SetAllowDSDProcessing (bool enable, Base.ResultCallback cb_result);

    bool SupportsSampleRateConversionMode {get;}
    DataList<string> SupportedSampleRateConversionModes {get;}
    string SampleRateConversionMode {get;}
    void SetSampleRateConversionMode(string mode, Base.ResultCallback cb_result);

    bool SupportsSampleRateConversionRules {get;}
    DataList<SampleRateConversionRule> SampleRateConversionRules {get;}

    bool SupportsDsdOutputRate {get;}
    DataList<int> SupportedDsdOutputRates {get;}
    int DsdOutputRate {get;}
    void SetDsdOutputRate(int rate, Base.ResultCallback cb_result);

    bool SupportsDsdOutputGainAdjustmentDb {get;}
    DataList<double> SupportedDsdOutputGainAdjustmentDb {get;}
    double DsdOutputGainAdjustmentDb {get;}
    void SetDsdOutputGainAdjustmentDb(double db, Base.ResultCallback cb_result);

    bool SupportsDsdToPcmFilter {get;}
    string DsdToPcmFilter {get;}
    DataList<string> SupportedDsdToPcmFilterValues {get;}
    void SetDsdToPcmFilter(string filt, Base.ResultCallback cb_result);

    /// <summary>
    /// Unlike most settings here, DsdToPcmGain has no list of supported values, so the interface
    /// puts no range on the double passed to its setter.
    /// </summary>
    bool SupportsDsdToPcmGain {get;}
    double DsdToPcmGain {get;}
    void SetDsdToPcmGain(double gain, Base.ResultCallback cb_result);

    event System.Action<SampleRateConversionItem> Changed;
  }
}
