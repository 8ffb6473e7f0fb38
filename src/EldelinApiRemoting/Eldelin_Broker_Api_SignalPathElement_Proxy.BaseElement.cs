/*
 * Keeps a local copy of the state of a remote signal-path element: Populate decodes a byte buffer
 * of property updates into 47 backing fields, and read-only interface properties hand those fields
 * out. Populate is the only writer. It walks a stream of wire indices that ends with zero, maps
 * each index through the PropertyMapping array to a local id, and stores either an integer or an
 * object reference resolved through the remoting context. The first population fills a fresh
 * instance. Any later one first calls WriteBarrier and clears every field with Reset, so each
 * update replaces the whole state. Getters go through the base class Read helper, Copy makes
 * shallow clones, and the context and object id given at construction identify the remote object.
 */
using System.Linq;
using Eldelin.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker.Remoting;
using Eldelin.Concurrency;
using Zalsabex.Broker.Api;

/// <summary>
/// Every SignalPathElement member is implemented explicitly, so the properties are reachable only
/// through an interface-typed reference. None has a setter, so outside code changes this object's
/// state only by handing a buffer to Populate. The base class is parameterised with this very type
/// and with RemotingThread, and it supplies Read, WriteBarrier and the Copy hook overridden below.
/// </summary>
public class Eldelin_Broker_Api_SignalPathElement_Proxy: SharedObject<Eldelin_Broker_Api_SignalPathElement_Proxy, RemotingThread>, IReferenceTypeProxy, Zalsabex.Broker.Api.SignalPathElement
{
    /// <summary>
    /// Remoting context this proxy belongs to. Populate uses it to turn encoded object references
    /// into objects, and IReferenceTypeProxy.Context exposes it. Reset leaves it untouched.
    /// </summary>
    readonly IRemotingContext _cx;
    /// <summary>
    /// Identifier of the remote object, fixed at construction and exposed as
    /// IReferenceTypeProxy.ObjectId. It is not part of the populated state, so no update can change
    /// it.
    /// </summary>
    readonly long             _oid;

    /// <summary>
    /// Backing store for Quality, filled by LocalId 1. The raw integer is cast to the enum, and a
    /// C# enum cast does no range check, so an integer with no matching member is stored as it is.
    /// </summary>
    SignalPathQuality _backing__Eldelin_Broker_Api_SignalPathElement_quality;
    /// <summary>
    /// Backing store for UniqueId, filled by LocalId 2. It reads 0 until an update carries it, and
    /// again after any later update that omits it.
    /// </summary>
    int _backing__Eldelin_Broker_Api_SignalPathElement_uniqueid;
    /// <summary>
    /// From here down, each field holds one nested element resolved by the remoting context, one
    /// per LocalId from 3 (this field) to 47 (speakerplacement) in declaration order. To add one, a
    /// maintainer must add a field, a Reset line, a case in Populate and a getter, all using the
    /// same id.
    /// </summary>
    SourceSignalPathElement _backing__Eldelin_Broker_Api_SignalPathElement_source;
    UpgradeBitDepthSignalPathElement _backing__Eldelin_Broker_Api_SignalPathElement_upgradebitdepth;
    VolumeNormalizationSignalPathElement _backing__Eldelin_Broker_Api_SignalPathElement_volumenormalization;
    CrossFadeSignalPathElement _backing__Eldelin_Broker_Api_SignalPathElement_crossfade;
    SampleRateConversionSignalPathElement _backing__Eldelin_Broker_Api_SignalPathElement_samplerateconversion;
    DsdSampleRateConversionSignalPathElement _backing__Eldelin_Broker_Api_SignalPathElement_dsdsamplerateconversion;
    MonoToStereoSignalPathElement _backing__Eldelin_Broker_Api_SignalPathElement_monotostereo;
    TruncateSignalPathElement _backing__Eldelin_Broker_Api_SignalPathElement_truncate;
    MQBRestoreSignalPathElement _backing__Eldelin_Broker_Api_SignalPathElement_mqbrestore;
    MQBPreserveSignalPathElement _backing__Eldelin_Broker_Api_SignalPathElement_mqbpreserve;
    DitherSignalPathElement _backing__Eldelin_Broker_Api_SignalPathElement_dither;
    DigitalVolumeSignalPathElement _backing__Eldelin_Broker_Api_SignalPathElement_digitalvolume;
    HeadroomGainSignalPathElement _backing__Eldelin_Broker_Api_SignalPathElement_headroomgain;
    AnalogVolumeSignalPathElement _backing__Eldelin_Broker_Api_SignalPathElement_analogvolume;
    OutputSignalPathElement _backing__Eldelin_Broker_Api_SignalPathElement_output;
    DsdToPcmSignalPathElement _backing__Eldelin_Broker_Api_SignalPathElement_dsdtopcm;
    PcmToDsdSignalPathElement _backing__Eldelin_Broker_Api_SignalPathElement_pcmtodsd;
    DsdEncapsulateSignalPathElement _backing__Eldelin_Broker_Api_SignalPathElement_dsdencapsulate;
    RaatSignalPathElement _backing__Eldelin_Broker_Api_SignalPathElement_raat;
    HQPlayerSignalPathElement _backing__Eldelin_Broker_Api_SignalPathElement_hqplayer;
    TelnorexAirSignalPathElement _backing__Eldelin_Broker_Api_SignalPathElement_telnorexair;
    SpeakerSetupSignalPathElement _backing__Eldelin_Broker_Api_SignalPathElement_speakersetup;
    ParametricEQSignalPathElement _backing__Eldelin_Broker_Api_SignalPathElement_parametriceq;
    ProceduralEQSignalPathElement _backing__Eldelin_Broker_Api_SignalPathElement_proceduraleq;
    OHDSignalPathElement _backing__Eldelin_Broker_Api_SignalPathElement_openheadphones;
    LoudnessSignalPathElement _backing__Eldelin_Broker_Api_SignalPathElement_loudness;
    UpmixingSignalPathElement _backing__Eldelin_Broker_Api_SignalPathElement_upmixing;
    ConvolutionSignalPathElement _backing__Eldelin_Broker_Api_SignalPathElement_convolution;
    ChannelMappingSignalPathElement _backing__Eldelin_Broker_Api_SignalPathElement_channelmapping;
    ChannelMixingSignalPathElement _backing__Eldelin_Broker_Api_SignalPathElement_channelmixing;
    CrossfeedSignalPathElement _backing__Eldelin_Broker_Api_SignalPathElement_crossfeed;
    EQSignalPathElement _backing__Eldelin_Broker_Api_SignalPathElement_eq;
    AudioDistributionSignalPathElement _backing__Eldelin_Broker_Api_SignalPathElement_audiodistribution;
    InvertPhaseSignalPathElement _backing__Eldelin_Broker_Api_SignalPathElement_invertphase;
    DownmixToMonoSignalPathElement _backing__Eldelin_Broker_Api_SignalPathElement_downmixtomono;
    BalanceSignalPathElement _backing__Eldelin_Broker_Api_SignalPathElement_balance;
    DelaySignalPathElement _backing__Eldelin_Broker_Api_SignalPathElement_delay;
    DspSignalPathElement _backing__Eldelin_Broker_Api_SignalPathElement_dsp;
    WirelessTransmissionSignalPathElement _backing__Eldelin_Broker_Api_SignalPathElement_wirelesstransmission;
    WiredTransmissionSignalPathElement _backing__Eldelin_Broker_Api_SignalPathElement_wiredtransmission;
    AmplifierSignalPathElement _backing__Eldelin_Broker_Api_SignalPathElement_amplifier;
    MQASignalPathElement _backing__Eldelin_Broker_Api_SignalPathElement_mqa;
    WisaSignalPathElement _backing__Eldelin_Broker_Api_SignalPathElement_wisa;
    MultiBandEQSignalPathElement _backing__Eldelin_Broker_Api_SignalPathElement_multibandeq;
    /// <summary>
    /// Last backing field, LocalId 47. That is the highest id the switch in Populate assigns, and
    /// any larger LocalId falls through to Skip.
    /// </summary>
    SpeakerPlacementSignalPathElement _backing__Eldelin_Broker_Api_SignalPathElement_speakerplacement;

    /// <summary>
    /// Internal, so only the same assembly creates proxies. The new instance has every backing
    /// field at its default value, which is why a first Populate with initial set to true needs
    /// neither Reset nor the barrier.
    /// </summary>
    internal Eldelin_Broker_Api_SignalPathElement_Proxy(IRemotingContext cx, long oid)
    {
        _cx        = cx;
        _oid       = oid;
    }

    /// <summary>
    /// Makes a shallow copy with MemberwiseClone. The clone gets the same context and object id,
    /// value fields such as quality and unique id are copied, and reference fields point at the
    /// same nested element objects as the original. Nothing below the first level is duplicated, so
    /// both copies share those nested proxies.
    /// </summary>
    protected override Eldelin_Broker_Api_SignalPathElement_Proxy Copy ()
    {
        Eldelin_Broker_Api_SignalPathElement_Proxy r;
        // MemberwiseClone returns object, hence the cast back to the proxy type; the cast cannot
        // fail because the clone has the runtime type of this instance.
        r = (Eldelin_Broker_Api_SignalPathElement_Proxy) MemberwiseClone();

        return r;
    }

    /// <summary>
    /// Explicit IReferenceTypeProxy member, returning the context passed to the constructor.
    /// </summary>
    IRemotingContext IReferenceTypeProxy.Context
    {
        get { return _cx; }
    }

    /// <summary>
    /// Explicit IReferenceTypeProxy member. It returns the id given at construction and stays the
    /// same across every Populate and Reset.
    /// </summary>
    long IReferenceTypeProxy.ObjectId
    {
        get { return _oid; }
    }


    /// <summary>
    /// Returns every backing field to its default and leaves _cx and _oid alone. Populate calls it
    /// before a non-initial update, so a field absent from that update ends at the default instead
    /// of keeping its old value. Example: an update carrying only LocalId 2 with value 7 leaves
    /// UniqueId at 7, Quality at the enum default and all 45 element fields at their defaults.
    /// </summary>
    internal void Reset()
    {

        // The default of an enum is the value 0, whether or not a member with that value is
        // declared.
        _backing__Eldelin_Broker_Api_SignalPathElement_quality = default(SignalPathQuality);
        _backing__Eldelin_Broker_Api_SignalPathElement_uniqueid = default(int);
        _backing__Eldelin_Broker_Api_SignalPathElement_source = default(SourceSignalPathElement);
        _backing__Eldelin_Broker_Api_SignalPathElement_upgradebitdepth = default(UpgradeBitDepthSignalPathElement);
        _backing__Eldelin_Broker_Api_SignalPathElement_volumenormalization = default(VolumeNormalizationSignalPathElement);
        _backing__Eldelin_Broker_Api_SignalPathElement_crossfade = default(CrossFadeSignalPathElement);
        _backing__Eldelin_Broker_Api_SignalPathElement_samplerateconversion = default(SampleRateConversionSignalPathElement);
        _backing__Eldelin_Broker_Api_SignalPathElement_dsdsamplerateconversion = default(DsdSampleRateConversionSignalPathElement);
        _backing__Eldelin_Broker_Api_SignalPathElement_monotostereo = default(MonoToStereoSignalPathElement);
        _backing__Eldelin_Broker_Api_SignalPathElement_truncate = default(TruncateSignalPathElement);
        _backing__Eldelin_Broker_Api_SignalPathElement_mqbrestore = default(MQBRestoreSignalPathElement);
        _backing__Eldelin_Broker_Api_SignalPathElement_mqbpreserve = default(MQBPreserveSignalPathElement);
        _backing__Eldelin_Broker_Api_SignalPathElement_dither = default(DitherSignalPathElement);
        _backing__Eldelin_Broker_Api_SignalPathElement_digitalvolume = default(DigitalVolumeSignalPathElement);
        _backing__Eldelin_Broker_Api_SignalPathElement_headroomgain = default(HeadroomGainSignalPathElement);
        _backing__Eldelin_Broker_Api_SignalPathElement_analogvolume = default(AnalogVolumeSignalPathElement);
        _backing__Eldelin_Broker_Api_SignalPathElement_output = default(OutputSignalPathElement);
        _backing__Eldelin_Broker_Api_SignalPathElement_dsdtopcm = default(DsdToPcmSignalPathElement);
        _backing__Eldelin_Broker_Api_SignalPathElement_pcmtodsd = default(PcmToDsdSignalPathElement);
        _backing__Eldelin_Broker_Api_SignalPathElement_dsdencapsulate = default(DsdEncapsulateSignalPathElement);
        _backing__Eldelin_Broker_Api_SignalPathElement_raat = default(RaatSignalPathElement);
        _backing__Eldelin_Broker_Api_SignalPathElement_hqplayer = default(HQPlayerSignalPathElement);
        _backing__Eldelin_Broker_Api_SignalPathElement_telnorexair = default(TelnorexAirSignalPathElement);
        _backing__Eldelin_Broker_Api_SignalPathElement_speakersetup = default(SpeakerSetupSignalPathElement);
        _backing__Eldelin_Broker_Api_SignalPathElement_parametriceq = default(ParametricEQSignalPathElement);
        _backing__Eldelin_Broker_Api_SignalPathElement_proceduraleq = default(ProceduralEQSignalPathElement);
        _backing__Eldelin_Broker_Api_SignalPathElement_openheadphones = default(OHDSignalPathElement);
        _backing__Eldelin_Broker_Api_SignalPathElement_loudness = default(LoudnessSignalPathElement);
        _backing__Eldelin_Broker_Api_SignalPathElement_upmixing = default(UpmixingSignalPathElement);
        _backing__Eldelin_Broker_Api_SignalPathElement_convolution = default(ConvolutionSignalPathElement);
        _backing__Eldelin_Broker_Api_SignalPathElement_channelmapping = default(ChannelMappingSignalPathElement);
        _backing__Eldelin_Broker_Api_SignalPathElement_channelmixing = default(ChannelMixingSignalPathElement);
        _backing__Eldelin_Broker_Api_SignalPathElement_crossfeed = default(CrossfeedSignalPathElement);
        _backing__Eldelin_Broker_Api_SignalPathElement_eq = default(EQSignalPathElement);
        _backing__Eldelin_Broker_Api_SignalPathElement_audiodistribution = default(AudioDistributionSignalPathElement);
        _backing__Eldelin_Broker_Api_SignalPathElement_invertphase = default(InvertPhaseSignalPathElement);
        _backing__Eldelin_Broker_Api_SignalPathElement_downmixtomono = default(DownmixToMonoSignalPathElement);
        _backing__Eldelin_Broker_Api_SignalPathElement_balance = default(BalanceSignalPathElement);
        _backing__Eldelin_Broker_Api_SignalPathElement_delay = default(DelaySignalPathElement);
        _backing__Eldelin_Broker_Api_SignalPathElement_dsp = default(DspSignalPathElement);
        _backing__Eldelin_Broker_Api_SignalPathElement_wirelesstransmission = default(WirelessTransmissionSignalPathElement);
        _backing__Eldelin_Broker_Api_SignalPathElement_wiredtransmission = default(WiredTransmissionSignalPathElement);
        _backing__Eldelin_Broker_Api_SignalPathElement_amplifier = default(AmplifierSignalPathElement);
        _backing__Eldelin_Broker_Api_SignalPathElement_mqa = default(MQASignalPathElement);
        _backing__Eldelin_Broker_Api_SignalPathElement_wisa = default(WisaSignalPathElement);
        _backing__Eldelin_Broker_Api_SignalPathElement_multibandeq = default(MultiBandEQSignalPathElement);
        // Each field declared above has a matching line in this method. If a field were left out
        // here, its old value would survive a non-initial update that does not mention it.
        _backing__Eldelin_Broker_Api_SignalPathElement_speakerplacement = default(SpeakerPlacementSignalPathElement);
    }

    /// <summary>
    /// Decodes one property record from r, starting at pos, and advances pos past everything it
    /// reads, so the caller can go on with whatever follows in the same buffer. props turns each
    /// wire index from the stream into a PropertyMapping whose LocalId picks the field, so the wire
    /// numbering and the local numbering can differ.
    /// </summary>
    internal void Populate(PropertyMapping[] props,
                           bool initial,
                           byte[] r,
                           ref int pos)
    {
        // With initial false the object already holds state. WriteBarrier(false) is called while
        // the fields still hold their previous values, and only after it does Reset clear them.
        if (!initial) {
            WriteBarrier(false);
            Reset();
        }
        // g holds the wire index of the next property. A zero ends the record, so props[0] is
        // never looked up.
        int g;
        // Each pass reads one index and then exactly one value, leaving pos on the next index. An
        // index at or beyond props.Length throws IndexOutOfRangeException before its value is
        // read. Example: a record decoding as index 5, an object reference, then 0, where
        // props[5].LocalId is 17, stores the resolved object in the output field, and the 0 ends
        // the loop.
        while ((g = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
            var p = props[g];
            // The switch is on LocalId, not on g, so which field gets a value depends only on the
            // mapping and not on the sender's numbering.
            switch (p.LocalId) {
            case 1:
                // ReadInteger decodes the value and moves pos past it; for Quality the result is
                // cast straight to SignalPathQuality.
                _backing__Eldelin_Broker_Api_SignalPathElement_quality = (SignalPathQuality) RemotingUtils.ReadInteger(r, ref pos);
                break;
            case 2:
                // Same decoding as Quality, stored without conversion.
                _backing__Eldelin_Broker_Api_SignalPathElement_uniqueid = RemotingUtils.ReadInteger(r, ref pos);
                break;
            case 3:
                // Object-valued properties are read by the context, which takes the encoded
                // reference from r and advances pos. The cast throws InvalidCastException if the
                // object has another type, and the rest of the record is then not read. A null
                // result passes the cast and is stored as null.
                _backing__Eldelin_Broker_Api_SignalPathElement_source = (SourceSignalPathElement) _cx.GetObject (r, ref pos);
                break;
            case 4:
                _backing__Eldelin_Broker_Api_SignalPathElement_upgradebitdepth = (UpgradeBitDepthSignalPathElement) _cx.GetObject (r, ref pos);
                break;
            case 5:
                _backing__Eldelin_Broker_Api_SignalPathElement_volumenormalization = (VolumeNormalizationSignalPathElement) _cx.GetObject (r, ref pos);
                break;
            case 6:
                _backing__Eldelin_Broker_Api_SignalPathElement_crossfade = (CrossFadeSignalPathElement) _cx.GetObject (r, ref pos);
                break;
            case 7:
                _backing__Eldelin_Broker_Api_SignalPathElement_samplerateconversion = (SampleRateConversionSignalPathElement) _cx.GetObject (r, ref pos);
                break;
            case 8:
                _backing__Eldelin_Broker_Api_SignalPathElement_dsdsamplerateconversion = (DsdSampleRateConversionSignalPathElement) _cx.GetObject (r, ref pos);
                break;
            case 9:
                _backing__Eldelin_Broker_Api_SignalPathElement_monotostereo = (MonoToStereoSignalPathElement) _cx.GetObject (r, ref pos);
                break;
            case 10:
                _backing__Eldelin_Broker_Api_SignalPathElement_truncate = (TruncateSignalPathElement) _cx.GetObject (r, ref pos);
                break;
            case 11:
                _backing__Eldelin_Broker_Api_SignalPathElement_mqbrestore = (MQBRestoreSignalPathElement) _cx.GetObject (r, ref pos);
                break;
            case 12:
                _backing__Eldelin_Broker_Api_SignalPathElement_mqbpreserve = (MQBPreserveSignalPathElement) _cx.GetObject (r, ref pos);
                break;
            case 13:
                _backing__Eldelin_Broker_Api_SignalPathElement_dither = (DitherSignalPathElement) _cx.GetObject (r, ref pos);
                break;
            case 14:
                _backing__Eldelin_Broker_Api_SignalPathElement_digitalvolume = (DigitalVolumeSignalPathElement) _cx.GetObject (r, ref pos);
                break;
            case 15:
                _backing__Eldelin_Broker_Api_SignalPathElement_headroomgain = (HeadroomGainSignalPathElement) _cx.GetObject (r, ref pos);
                break;
            case 16:
                _backing__Eldelin_Broker_Api_SignalPathElement_analogvolume = (AnalogVolumeSignalPathElement) _cx.GetObject (r, ref pos);
                break;
            case 17:
                // Case 17, the target in the worked example above: the resolved object becomes the
                // value of the Output property.
                _backing__Eldelin_Broker_Api_SignalPathElement_output = (OutputSignalPathElement) _cx.GetObject (r, ref pos);
                break;
            case 18:
                _backing__Eldelin_Broker_Api_SignalPathElement_dsdtopcm = (DsdToPcmSignalPathElement) _cx.GetObject (r, ref pos);
                break;
            case 19:
                _backing__Eldelin_Broker_Api_SignalPathElement_pcmtodsd = (PcmToDsdSignalPathElement) _cx.GetObject (r, ref pos);
                break;
            case 20:
                _backing__Eldelin_Broker_Api_SignalPathElement_dsdencapsulate = (DsdEncapsulateSignalPathElement) _cx.GetObject (r, ref pos);
                break;
            case 21:
                _backing__Eldelin_Broker_Api_SignalPathElement_raat = (RaatSignalPathElement) _cx.GetObject (r, ref pos);
                break;
            case 22:
                _backing__Eldelin_Broker_Api_SignalPathElement_hqplayer = (HQPlayerSignalPathElement) _cx.GetObject (r, ref pos);
                break;
            case 23:
                _backing__Eldelin_Broker_Api_SignalPathElement_telnorexair = (TelnorexAirSignalPathElement) _cx.GetObject (r, ref pos);
                break;
            case 24:
                _backing__Eldelin_Broker_Api_SignalPathElement_speakersetup = (SpeakerSetupSignalPathElement) _cx.GetObject (r, ref pos);
                break;
            case 25:
                _backing__Eldelin_Broker_Api_SignalPathElement_parametriceq = (ParametricEQSignalPathElement) _cx.GetObject (r, ref pos);
                break;
            case 26:
                _backing__Eldelin_Broker_Api_SignalPathElement_proceduraleq = (ProceduralEQSignalPathElement) _cx.GetObject (r, ref pos);
                break;
            case 27:
                _backing__Eldelin_Broker_Api_SignalPathElement_openheadphones = (OHDSignalPathElement) _cx.GetObject (r, ref pos);
                break;
            case 28:
                _backing__Eldelin_Broker_Api_SignalPathElement_loudness = (LoudnessSignalPathElement) _cx.GetObject (r, ref pos);
                break;
            case 29:
                _backing__Eldelin_Broker_Api_SignalPathElement_upmixing = (UpmixingSignalPathElement) _cx.GetObject (r, ref pos);
                break;
            case 30:
                _backing__Eldelin_Broker_Api_SignalPathElement_convolution = (ConvolutionSignalPathElement) _cx.GetObject (r, ref pos);
                break;
            case 31:
                _backing__Eldelin_Broker_Api_SignalPathElement_channelmapping = (ChannelMappingSignalPathElement) _cx.GetObject (r, ref pos);
                break;
            case 32:
                _backing__Eldelin_Broker_Api_SignalPathElement_channelmixing = (ChannelMixingSignalPathElement) _cx.GetObject (r, ref pos);
                break;
            case 33:
                _backing__Eldelin_Broker_Api_SignalPathElement_crossfeed = (CrossfeedSignalPathElement) _cx.GetObject (r, ref pos);
                break;
            case 34:
                _backing__Eldelin_Broker_Api_SignalPathElement_eq = (EQSignalPathElement) _cx.GetObject (r, ref pos);
                break;
            case 35:
                _backing__Eldelin_Broker_Api_SignalPathElement_audiodistribution = (AudioDistributionSignalPathElement) _cx.GetObject (r, ref pos);
                break;
            case 36:
                _backing__Eldelin_Broker_Api_SignalPathElement_invertphase = (InvertPhaseSignalPathElement) _cx.GetObject (r, ref pos);
                break;
            case 37:
                _backing__Eldelin_Broker_Api_SignalPathElement_downmixtomono = (DownmixToMonoSignalPathElement) _cx.GetObject (r, ref pos);
                break;
            case 38:
                _backing__Eldelin_Broker_Api_SignalPathElement_balance = (BalanceSignalPathElement) _cx.GetObject (r, ref pos);
                break;
            case 39:
                _backing__Eldelin_Broker_Api_SignalPathElement_delay = (DelaySignalPathElement) _cx.GetObject (r, ref pos);
                break;
            case 40:
                _backing__Eldelin_Broker_Api_SignalPathElement_dsp = (DspSignalPathElement) _cx.GetObject (r, ref pos);
                break;
            case 41:
                _backing__Eldelin_Broker_Api_SignalPathElement_wirelesstransmission = (WirelessTransmissionSignalPathElement) _cx.GetObject (r, ref pos);
                break;
            case 42:
                _backing__Eldelin_Broker_Api_SignalPathElement_wiredtransmission = (WiredTransmissionSignalPathElement) _cx.GetObject (r, ref pos);
                break;
            case 43:
                _backing__Eldelin_Broker_Api_SignalPathElement_amplifier = (AmplifierSignalPathElement) _cx.GetObject (r, ref pos);
                break;
            case 44:
                _backing__Eldelin_Broker_Api_SignalPathElement_mqa = (MQASignalPathElement) _cx.GetObject (r, ref pos);
                break;
            case 45:
                _backing__Eldelin_Broker_Api_SignalPathElement_wisa = (WisaSignalPathElement) _cx.GetObject (r, ref pos);
                break;
            case 46:
                _backing__Eldelin_Broker_Api_SignalPathElement_multibandeq = (MultiBandEQSignalPathElement) _cx.GetObject (r, ref pos);
                break;
            case 47:
                _backing__Eldelin_Broker_Api_SignalPathElement_speakerplacement = (SpeakerPlacementSignalPathElement) _cx.GetObject (r, ref pos);
                break;
            // A LocalId with no field here is not an error. The mapping's own Skip moves pos past
            // the value, so the next ReadFlexInt starts on an index instead of inside the skipped
            // data.
            default:
                p.Skip(r, ref pos);
                break;
            }
        }
    }

    /// <summary>
    /// This element type handles no events, so every event id is rejected. Because r and pos are
    /// not read, the caller's position stays where it was.
    /// </summary>
    void IReferenceTypeProxy.NotifyEvent(int eid,
                                         byte[] r,
                                         ref int pos)
    {

        switch (eid)
        {
        default:
            // The message carries the id, so event 3 gives "unknown event id: 3".
            throw new MissingEventException("unknown event id: " + eid);
        }
    }

    /// <summary>
    /// Each getter below hands Read a lambda that receives the instance as self and returns one
    /// backing field from it, rather than reading this directly. The value is whatever Populate
    /// last stored in that field.
    /// </summary>
    SignalPathQuality Zalsabex.Broker.Api.SignalPathElement.Quality
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_SignalPathElement_quality);
        }
    }

    int Zalsabex.Broker.Api.SignalPathElement.UniqueId
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_SignalPathElement_uniqueid);
        }
    }

    /// <summary>
    /// Filled by LocalId 3. It holds whatever object the context resolved, null included, and
    /// returns to the default after an update that omits it.
    /// </summary>
    SourceSignalPathElement Zalsabex.Broker.Api.SignalPathElement.Source
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_SignalPathElement_source);
        }
    }

    UpgradeBitDepthSignalPathElement Zalsabex.Broker.Api.SignalPathElement.UpgradeBitDepth
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_SignalPathElement_upgradebitdepth);
        }
    }

    VolumeNormalizationSignalPathElement Zalsabex.Broker.Api.SignalPathElement.VolumeNormalization
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_SignalPathElement_volumenormalization);
        }
    }

    CrossFadeSignalPathElement Zalsabex.Broker.Api.SignalPathElement.CrossFade
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_SignalPathElement_crossfade);
        }
    }

    SampleRateConversionSignalPathElement Zalsabex.Broker.Api.SignalPathElement.SampleRateConversion
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_SignalPathElement_samplerateconversion);
        }
    }

    DsdSampleRateConversionSignalPathElement Zalsabex.Broker.Api.SignalPathElement.DsdSampleRateConversion
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_SignalPathElement_dsdsamplerateconversion);
        }
    }

    MonoToStereoSignalPathElement Zalsabex.Broker.Api.SignalPathElement.MonoToStereo
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_SignalPathElement_monotostereo);
        }
    }

    TruncateSignalPathElement Zalsabex.Broker.Api.SignalPathElement.Truncate
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_SignalPathElement_truncate);
        }
    }

    MQBRestoreSignalPathElement Zalsabex.Broker.Api.SignalPathElement.MQBRestore
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_SignalPathElement_mqbrestore);
        }
    }

    MQBPreserveSignalPathElement Zalsabex.Broker.Api.SignalPathElement.MQBPreserve
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_SignalPathElement_mqbpreserve);
        }
    }

    DitherSignalPathElement Zalsabex.Broker.Api.SignalPathElement.Dither
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_SignalPathElement_dither);
        }
    }

    DigitalVolumeSignalPathElement Zalsabex.Broker.Api.SignalPathElement.DigitalVolume
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_SignalPathElement_digitalvolume);
        }
    }

    HeadroomGainSignalPathElement Zalsabex.Broker.Api.SignalPathElement.HeadroomGain
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_SignalPathElement_headroomgain);
        }
    }

    AnalogVolumeSignalPathElement Zalsabex.Broker.Api.SignalPathElement.AnalogVolume
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_SignalPathElement_analogvolume);
        }
    }

    /// <summary>
    /// Filled by LocalId 17, the case traced in Populate.
    /// </summary>
    OutputSignalPathElement Zalsabex.Broker.Api.SignalPathElement.Output
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_SignalPathElement_output);
        }
    }

    DsdToPcmSignalPathElement Zalsabex.Broker.Api.SignalPathElement.DsdToPcm
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_SignalPathElement_dsdtopcm);
        }
    }

    PcmToDsdSignalPathElement Zalsabex.Broker.Api.SignalPathElement.PcmToDsd
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_SignalPathElement_pcmtodsd);
        }
    }

    DsdEncapsulateSignalPathElement Zalsabex.Broker.Api.SignalPathElement.DsdEncapsulate
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_SignalPathElement_dsdencapsulate);
        }
    }

    RaatSignalPathElement Zalsabex.Broker.Api.SignalPathElement.Raat
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_SignalPathElement_raat);
        }
    }

    HQPlayerSignalPathElement Zalsabex.Broker.Api.SignalPathElement.HQPlayer
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_SignalPathElement_hqplayer);
        }
    }

    TelnorexAirSignalPathElement Zalsabex.Broker.Api.SignalPathElement.TelnorexAir
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_SignalPathElement_telnorexair);
        }
    }

    SpeakerSetupSignalPathElement Zalsabex.Broker.Api.SignalPathElement.SpeakerSetup
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_SignalPathElement_speakersetup);
        }
    }

    ParametricEQSignalPathElement Zalsabex.Broker.Api.SignalPathElement.ParametricEQ
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_SignalPathElement_parametriceq);
        }
    }

    ProceduralEQSignalPathElement Zalsabex.Broker.Api.SignalPathElement.ProceduralEQ
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_SignalPathElement_proceduraleq);
        }
    }

    /// <summary>
    /// The interface name is OpenHeadphones and the field is openheadphones, but the stored type is
    /// OHDSignalPathElement. It is filled by LocalId 27, and a rename has to keep all of these in
    /// step.
    /// </summary>
    OHDSignalPathElement Zalsabex.Broker.Api.SignalPathElement.OpenHeadphones
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_SignalPathElement_openheadphones);
        }
    }

    LoudnessSignalPathElement Zalsabex.Broker.Api.SignalPathElement.Loudness
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_SignalPathElement_loudness);
        }
    }

    UpmixingSignalPathElement Zalsabex.Broker.Api.SignalPathElement.Upmixing
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_SignalPathElement_upmixing);
        }
    }

    ConvolutionSignalPathElement Zalsabex.Broker.Api.SignalPathElement.Convolution
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_SignalPathElement_convolution);
        }
    }

    ChannelMappingSignalPathElement Zalsabex.Broker.Api.SignalPathElement.ChannelMapping
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_SignalPathElement_channelmapping);
        }
    }

    ChannelMixingSignalPathElement Zalsabex.Broker.Api.SignalPathElement.ChannelMixing
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_SignalPathElement_channelmixing);
        }
    }

    CrossfeedSignalPathElement Zalsabex.Broker.Api.SignalPathElement.Crossfeed
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_SignalPathElement_crossfeed);
        }
    }

    EQSignalPathElement Zalsabex.Broker.Api.SignalPathElement.EQ
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_SignalPathElement_eq);
        }
    }

    AudioDistributionSignalPathElement Zalsabex.Broker.Api.SignalPathElement.AudioDistribution
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_SignalPathElement_audiodistribution);
        }
    }

    InvertPhaseSignalPathElement Zalsabex.Broker.Api.SignalPathElement.InvertPhase
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_SignalPathElement_invertphase);
        }
    }

    DownmixToMonoSignalPathElement Zalsabex.Broker.Api.SignalPathElement.DownmixToMono
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_SignalPathElement_downmixtomono);
        }
    }

    BalanceSignalPathElement Zalsabex.Broker.Api.SignalPathElement.Balance
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_SignalPathElement_balance);
        }
    }

    DelaySignalPathElement Zalsabex.Broker.Api.SignalPathElement.Delay
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_SignalPathElement_delay);
        }
    }

    /// <summary>
    /// The interface member is called DSP, while its field and the LocalId 40 case use dsp.
    /// Renaming one does not rename the others.
    /// </summary>
    DspSignalPathElement Zalsabex.Broker.Api.SignalPathElement.DSP
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_SignalPathElement_dsp);
        }
    }

    WirelessTransmissionSignalPathElement Zalsabex.Broker.Api.SignalPathElement.WirelessTransmission
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_SignalPathElement_wirelesstransmission);
        }
    }

    WiredTransmissionSignalPathElement Zalsabex.Broker.Api.SignalPathElement.WiredTransmission
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_SignalPathElement_wiredtransmission);
        }
    }

    AmplifierSignalPathElement Zalsabex.Broker.Api.SignalPathElement.Amplifier
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_SignalPathElement_amplifier);
        }
    }

    /// <summary>
    /// Filled by LocalId 44, and like the rest it is cleared by Reset on every non-initial update.
    /// </summary>
    MQASignalPathElement Zalsabex.Broker.Api.SignalPathElement.MQA
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_SignalPathElement_mqa);
        }
    }

    WisaSignalPathElement Zalsabex.Broker.Api.SignalPathElement.Wisa
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_SignalPathElement_wisa);
        }
    }

    MultiBandEQSignalPathElement Zalsabex.Broker.Api.SignalPathElement.MultiBandEQ
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_SignalPathElement_multibandeq);
        }
    }

    /// <summary>
    /// Last property, filled by LocalId 47. Like every getter here it has no setter, so its value
    /// changes only when Populate decodes a record.
    /// </summary>
    SpeakerPlacementSignalPathElement Zalsabex.Broker.Api.SignalPathElement.SpeakerPlacement
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_SignalPathElement_speakerplacement);
        }
    }

}
