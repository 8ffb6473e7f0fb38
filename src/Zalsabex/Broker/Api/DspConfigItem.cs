/*
 * One entry in a DspConfig list. SupportsRemove and SupportsSetEnabled tell whether removal and
 * SetEnabled apply to this entry, and typed properties, one per DSP kind, expose its specific
 * settings.
 */
namespace Zalsabex.Broker.Api
{
    using Base;
    using Remoting;
    using System;
    [ByRef]
    public interface DspConfigItem
    {
        bool SupportsRemove { get; }
        bool SupportsSetEnabled { get; }
        bool IsEnabled { get; }
        void SetEnabled(bool enabled, ResultCallback cb_result);
        event Action<DspConfigItem> Changed;
        HeadroomAdjustmentItem HeadroomAdjustment { get; }
        SampleRateConversionItem SampleRateConversion { get; }
        BS2BItem BS2B { get; }
        RadianceItem Radiance { get; }
        SpeakerSetupItem SpeakerSetup { get; }
        ConvolutionItem Convolution { get; }
        PEQItem PEQ { get; }
        ParametricEqualizerItem ParametricEqualizer { get; }
        AudezePresetsItem AudezePresets { get; }
        AudezeSpatializerItem AudezeSpatializer { get; }
        SonarworksSRItem SonarworksSR { get; }
        /// <summary>
        /// The property name differs from its type here: OpenHeadphoneDatabase is typed
        /// HeadphoneEqItem.
        /// </summary>
        HeadphoneEqItem OpenHeadphoneDatabase { get; }
    }
}
