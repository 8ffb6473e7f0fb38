/*
 * Describes one stage of a signal path: its quality, a numeric UniqueId, and one property per kind
 * of stage, from source and sample-rate conversion through EQ and transmission to output.
 */
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
  [ByRef]
  public interface SignalPathElement
  {
    /// <summary>
    /// Quality uses SignalPathQuality, the same enum SignalPath reports for the path as a whole.
    /// </summary>
    SignalPathQuality Quality {get;}
    int UniqueId {get;}

    /// <summary>
    /// No field here names the stage kind directly, so telling stages apart relies on these typed
    /// properties, each typed to one stage kind.
    /// </summary>
    SourceSignalPathElement Source {get;} //It is an iterface for the element type
    UpgradeBitDepthSignalPathElement UpgradeBitDepth {get;}
    VolumeNormalizationSignalPathElement VolumeNormalization {get;}
    CrossFadeSignalPathElement CrossFade {get;}
    /// <summary>
    /// SampleRateConversion links to a record of the from and to rates, the filter type and the
    /// SampleRateConversionAlgorithm.
    /// </summary>
    SampleRateConversionSignalPathElement SampleRateConversion {get;}
    DsdSampleRateConversionSignalPathElement DsdSampleRateConversion {get;}
    MonoToStereoSignalPathElement MonoToStereo {get;}
    TruncateSignalPathElement Truncate {get;}
    MQBRestoreSignalPathElement MQBRestore {get;}
    MQBPreserveSignalPathElement MQBPreserve {get;}
    DitherSignalPathElement Dither {get;}
    DigitalVolumeSignalPathElement DigitalVolume {get;}
    HeadroomGainSignalPathElement HeadroomGain {get;}
    AnalogVolumeSignalPathElement AnalogVolume {get;}
    OutputSignalPathElement Output {get;}
    DsdToPcmSignalPathElement DsdToPcm {get;}
    PcmToDsdSignalPathElement PcmToDsd {get;}
    DsdEncapsulateSignalPathElement DsdEncapsulate {get;}
    /// <summary>
    /// Raat links to RaatSignalPathElement, which exposes the device and the server device behind
    /// that stage.
    /// </summary>
    RaatSignalPathElement Raat {get;}
    HQPlayerSignalPathElement HQPlayer {get;}
    TelnorexAirSignalPathElement TelnorexAir {get;}
    SpeakerSetupSignalPathElement SpeakerSetup {get;}
    ParametricEQSignalPathElement ParametricEQ {get;}
    ProceduralEQSignalPathElement ProceduralEQ {get;}
    /// <summary>
    /// The property name OpenHeadphones differs from its type name OHDSignalPathElement, so search
    /// by the type when tracing it.
    /// </summary>
    OHDSignalPathElement OpenHeadphones {get;}
    LoudnessSignalPathElement Loudness {get;}
    UpmixingSignalPathElement Upmixing {get;}
    ConvolutionSignalPathElement Convolution {get;}
    ChannelMappingSignalPathElement ChannelMapping {get;}
    ChannelMixingSignalPathElement ChannelMixing {get;}
    CrossfeedSignalPathElement Crossfeed {get;}
    EQSignalPathElement EQ {get;}
    AudioDistributionSignalPathElement AudioDistribution {get;}
    InvertPhaseSignalPathElement InvertPhase {get;}
    DownmixToMonoSignalPathElement DownmixToMono {get;}
    BalanceSignalPathElement Balance {get;}
    DelaySignalPathElement Delay {get;}
    DspSignalPathElement DSP {get;}
    WirelessTransmissionSignalPathElement WirelessTransmission {get;}
    WiredTransmissionSignalPathElement WiredTransmission {get;}
    AmplifierSignalPathElement Amplifier {get;}
    MQASignalPathElement MQA {get;}
    WisaSignalPathElement Wisa {get;}
    MultiBandEQSignalPathElement MultiBandEQ {get;}
    SpeakerPlacementSignalPathElement SpeakerPlacement {get;}
  }
}
