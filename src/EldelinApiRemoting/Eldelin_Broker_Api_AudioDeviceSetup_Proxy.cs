/*
 * Mirrors one remote audio device setup on the client. Populate decodes property blocks from the
 * server into private backing fields, and the interface getters return those fields through Read.
 * Each setter serializes its arguments and sends them through the remoting context as a numbered
 * method call on _oid. No setter writes a backing field, so the mirrored state changes only when
 * the server pushes a block. The first block fills a fresh proxy without raising Changed; each
 * later block passes WriteBarrier, resets every field, reads the listed properties and then raises
 * Changed once.
 */
#pragma warning disable 105
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Base;
using Eldelin.Broker;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using Eldelin.Concurrency;
/// <summary>
/// Client-side mirror of a remote AudioDeviceSetup, addressed by the object id _oid through the
/// context _cx. The backing fields hold the last snapshot the server sent. Every setter is a remote
/// call; nothing is written locally, so a new value shows up only after the server sends a later
/// update to Populate.
/// </summary>
public class Eldelin_Broker_Api_AudioDeviceSetup_Proxy : SharedObject<Eldelin_Broker_Api_AudioDeviceSetup_Proxy, Zalsabex.Broker.RemotingThread> , IReferenceTypeProxy, AudioDeviceSetup
{
    /// <summary>
    /// The context has three jobs in this class. It resolves object and list references while
    /// Populate decodes a block, it encodes object arguments with PutObject in the setters, and it
    /// carries every CallMethod. It is fixed in the constructor and is the same instance that
    /// IReferenceTypeProxy.Context returns, so the proxy never switches contexts during its life.
    /// </summary>
    private readonly IRemotingContext _cx;
    /// <summary>
    /// Every CallMethod in this class passes this id as its first argument, so the method ids 245
    /// to 285 always apply to the object it names. It is readonly, and Copy carries it over
    /// unchanged, so a copy addresses the same remote object as its source.
    /// </summary>
    private readonly long _oid;
    /// <summary>
    /// The constructor is internal, so proxies are created only from code in this assembly, and
    /// neither argument is checked here. The backing fields start at their C# defaults: null for
    /// references and nullables, false for flags, 0 for numbers and the zero value for the enum.
    /// Those are the values Reset assigns, so a new proxy can take its initial Populate without a
    /// Reset first.
    /// </summary>
    internal Eldelin_Broker_Api_AudioDeviceSetup_Proxy(IRemotingContext cx, long oid)
    {
        _cx = cx;
        _oid = oid;
    }

    /// <summary>
    /// The copy is shallow. Lists and object references are shared with the source, and only the
    /// field slots are duplicated.
    /// </summary>
    protected override Eldelin_Broker_Api_AudioDeviceSetup_Proxy Copy()
    {
        // MemberwiseClone copies _cx and _oid along with the backing fields. The copy therefore
        // sends its calls through the same context to the same remote object as the source.
        Eldelin_Broker_Api_AudioDeviceSetup_Proxy h = (Eldelin_Broker_Api_AudioDeviceSetup_Proxy)MemberwiseClone();
        return h;
    }

    /// <summary>
    /// The property is implemented explicitly, so the context is reachable only through an
    /// IReferenceTypeProxy reference. It is not a public member of the class itself.
    /// </summary>
    IRemotingContext IReferenceTypeProxy.Context
    {
        get
        {
            return _cx;
        }
    }

    /// <summary>
    /// This returns the same id that the setters pass to CallMethod. Like Context, it is visible
    /// only through the interface.
    /// </summary>
    long IReferenceTypeProxy.ObjectId
    {
        get
        {
            return _oid;
        }
    }

    /// <summary>
    /// One backing field for each interface property. Each "supports" flag is paired with its
    /// value, and usually with a list of allowed values. Each field is read only through Read in
    /// the matching property getter.
    /// </summary>
    private AudioDevice _backing__Eldelin_Broker_Api_AudioDeviceSetup_device;

    /// <summary>
    /// Only local id 2 fills this field, and no setter in this class sends it. After Commit or
    /// Abort it keeps its old value until the server sends a block that carries it. A reset block
    /// that leaves it out clears it to false.
    /// </summary>
    private bool _backing__Eldelin_Broker_Api_AudioDeviceSetup_hasunsavedchanges;

    /// <summary>
    /// The flag arrives at local id 3. The product itself arrives at id 4 as an object reference
    /// resolved through _cx. SetProduct, method 250, is the only way this class asks the server for
    /// a different product.
    /// </summary>
    private bool _backing__Eldelin_Broker_Api_AudioDeviceSetup_supportsproduct;

    private Product _backing__Eldelin_Broker_Api_AudioDeviceSetup_product;

    /// <summary>
    /// This follows the product pair's layout: the flag at local id 5, the product reference at id
    /// 6, and SetBridgedProduct, method 251, to request a change.
    /// </summary>
    private bool _backing__Eldelin_Broker_Api_AudioDeviceSetup_supportsbridgedproduct;

    private Product _backing__Eldelin_Broker_Api_AudioDeviceSetup_bridgedproduct;

    /// <summary>
    /// The flag arrives at local id 7 and the value at id 8. SetIsPrivate sends a new value as
    /// method 252, and the change appears here only once the server answers with a block.
    /// </summary>
    private bool _backing__Eldelin_Broker_Api_AudioDeviceSetup_supportsisprivate;

    private bool _backing__Eldelin_Broker_Api_AudioDeviceSetup_isprivate;

    /// <summary>
    /// Three fields belong together here: the flag at local id 9, alwaysexclusivemode at id 10 and
    /// the current mode at id 11. No setter in this class sends alwaysexclusivemode.
    /// SetExclusiveMode requests a new current mode through method 253.
    /// </summary>
    private bool _backing__Eldelin_Broker_Api_AudioDeviceSetup_supportsexclusivemode;

    private bool _backing__Eldelin_Broker_Api_AudioDeviceSetup_alwaysexclusivemode;

    private bool _backing__Eldelin_Broker_Api_AudioDeviceSetup_exclusivemode;

    private bool _backing__Eldelin_Broker_Api_AudioDeviceSetup_supportsdsdstrategy;

    /// <summary>
    /// The allowed list arrives at local id 13 and the chosen value at id 14. Populate decodes the
    /// two independently and never checks that the chosen value appears in the list.
    /// </summary>
    private DataList<DsdStrategy> _backing__Eldelin_Broker_Api_AudioDeviceSetup_supporteddsdstrategies;

    private DsdStrategy _backing__Eldelin_Broker_Api_AudioDeviceSetup_dsdstrategy;

    private bool _backing__Eldelin_Broker_Api_AudioDeviceSetup_supportsvolumecontrol;

    /// <summary>
    /// The allowed list (local id 16) and the chosen control (id 17) are both object references
    /// resolved through _cx. SetVolumeControl sends a choice back by reference as method 255.
    /// </summary>
    private DataList<AudioDeviceVolumeControl> _backing__Eldelin_Broker_Api_AudioDeviceSetup_supportedvolumecontrols;

    private AudioDeviceVolumeControl _backing__Eldelin_Broker_Api_AudioDeviceSetup_volumecontrol;

    private bool _backing__Eldelin_Broker_Api_AudioDeviceSetup_supportsmaxsampleratemultiplier;

    /// <summary>
    /// This is a nullable int, so a reset leaves it at null instead of zero. The flag, the list and
    /// the value arrive at local ids 18, 19 and 20. The setter uses method 256.
    /// </summary>
    private DataList<int> _backing__Eldelin_Broker_Api_AudioDeviceSetup_supportedmaxsampleratemultipliers;

    private int? _backing__Eldelin_Broker_Api_AudioDeviceSetup_maxsampleratemultiplier;

    private bool _backing__Eldelin_Broker_Api_AudioDeviceSetup_supportsmaxdsdsampleratemultiplier;

    /// <summary>
    /// This triple has the same shape as the sample-rate multiplier. It arrives at local ids 21 to
    /// 23, and changes go out as method 257.
    /// </summary>
    private DataList<int> _backing__Eldelin_Broker_Api_AudioDeviceSetup_supportedmaxdsdsampleratemultipliers;

    private int? _backing__Eldelin_Broker_Api_AudioDeviceSetup_maxdsdsampleratemultiplier;

    private bool _backing__Eldelin_Broker_Api_AudioDeviceSetup_supportsmaxbitspersample;

    /// <summary>
    /// The flag, list and value arrive at local ids 24 to 26. SetMaxBitsPerSample writes an
    /// optional integer as method 258.
    /// </summary>
    private DataList<int> _backing__Eldelin_Broker_Api_AudioDeviceSetup_supportedmaxbitspersample;

    private int? _backing__Eldelin_Broker_Api_AudioDeviceSetup_maxbitspersample;

    private bool _backing__Eldelin_Broker_Api_AudioDeviceSetup_supportsresyncdelay;

    /// <summary>
    /// Unlike most values here, this is a plain double. Reset leaves it at 0.0, so an update that
    /// omits local id 28 cannot be told apart from the server sending zero.
    /// </summary>
    private double _backing__Eldelin_Broker_Api_AudioDeviceSetup_resyncdelay;

    private bool _backing__Eldelin_Broker_Api_AudioDeviceSetup_airplay_supportscompatmode;

    /// <summary>
    /// The flag arrives at local id 29 and the value at id 30. AirPlay_SetIsCompatMode sends
    /// changes as method 260.
    /// </summary>
    private bool _backing__Eldelin_Broker_Api_AudioDeviceSetup_airplay_iscompatmode;

    private bool _backing__Eldelin_Broker_Api_AudioDeviceSetup_squeezebox_supportsnowplayingdisplay;

    /// <summary>
    /// This is the first of four squeezebox string triples, which occupy local ids 31 to 42. Each
    /// triple has a flag, a list of strings resolved as one object through _cx, and the current
    /// string read inline with ReadString.
    /// </summary>
    private DataList<string> _backing__Eldelin_Broker_Api_AudioDeviceSetup_squeezebox_supportednowplayingdisplayvalues;

    private string _backing__Eldelin_Broker_Api_AudioDeviceSetup_squeezebox_nowplayingdisplay;

    private bool _backing__Eldelin_Broker_Api_AudioDeviceSetup_squeezebox_supportsnowplayingdisplay2;

    private DataList<string> _backing__Eldelin_Broker_Api_AudioDeviceSetup_squeezebox_supportednowplayingdisplay2values;

    private string _backing__Eldelin_Broker_Api_AudioDeviceSetup_squeezebox_nowplayingdisplay2;

    private bool _backing__Eldelin_Broker_Api_AudioDeviceSetup_squeezebox_supportsinactivedisplay;

    private DataList<string> _backing__Eldelin_Broker_Api_AudioDeviceSetup_squeezebox_supportedinactivedisplayvalues;

    private string _backing__Eldelin_Broker_Api_AudioDeviceSetup_squeezebox_inactivedisplay;

    private bool _backing__Eldelin_Broker_Api_AudioDeviceSetup_squeezebox_supportstimezone;

    private DataList<string> _backing__Eldelin_Broker_Api_AudioDeviceSetup_squeezebox_supportedtimezonevalues;

    private string _backing__Eldelin_Broker_Api_AudioDeviceSetup_squeezebox_timezone;

    private bool _backing__Eldelin_Broker_Api_AudioDeviceSetup_squeezebox_supportsuse24hourclock;

    /// <summary>
    /// The flag arrives at local id 43 and the value at id 44. Squeezebox_SetUse24HourClock sends
    /// changes as method 265.
    /// </summary>
    private bool _backing__Eldelin_Broker_Api_AudioDeviceSetup_squeezebox_use24hourclock;

    private bool _backing__Eldelin_Broker_Api_AudioDeviceSetup_squeezebox_supportsuseflaccompression;

    private bool _backing__Eldelin_Broker_Api_AudioDeviceSetup_squeezebox_useflaccompression;

    private bool _backing__Eldelin_Broker_Api_AudioDeviceSetup_squeezebox_supportsbrightness;

    /// <summary>
    /// This is a plain int that Reset sets to 0. Populate reads it at local id 48 with ReadInteger,
    /// and Squeezebox_SetBrightness sends it as a plain integer with method 267.
    /// </summary>
    private int _backing__Eldelin_Broker_Api_AudioDeviceSetup_squeezebox_brightness;

    private bool _backing__Eldelin_Broker_Api_AudioDeviceSetup_telnorex_supportsbuffersize;

    /// <summary>
    /// The flag, list and value arrive at local ids 49 to 51. The value is a nullable int, and
    /// changes go out as method 268.
    /// </summary>
    private DataList<int> _backing__Eldelin_Broker_Api_AudioDeviceSetup_telnorex_supportedbuffersizes;

    private int? _backing__Eldelin_Broker_Api_AudioDeviceSetup_telnorex_buffersize;

    /// <summary>
    /// The raat-prefixed settings run from local id 52 to 72 and map to methods 269 to 278. Both
    /// run in the same order as these field declarations, so the first raat field pairs with method
    /// 269 and the last with 278.
    /// </summary>
    private bool _backing__Eldelin_Broker_Api_AudioDeviceSetup_raat_supportsclockmasterpriority;

    private int? _backing__Eldelin_Broker_Api_AudioDeviceSetup_raat_clockmasterpriority;

    private bool _backing__Eldelin_Broker_Api_AudioDeviceSetup_raat_supportssyncadjustment;

    /// <summary>
    /// This nullable double is read with ReadOptionalDouble at local id 55. Null is therefore a
    /// state of its own, separate from 0.0.
    /// </summary>
    private double? _backing__Eldelin_Broker_Api_AudioDeviceSetup_raat_syncadjustment;

    private bool _backing__Eldelin_Broker_Api_AudioDeviceSetup_raat_supportsforcemaxvolume;

    private bool _backing__Eldelin_Broker_Api_AudioDeviceSetup_raat_forcemaxvolume;

    private bool _backing__Eldelin_Broker_Api_AudioDeviceSetup_raat_supportsdisablemqadevicesupport;

    private bool _backing__Eldelin_Broker_Api_AudioDeviceSetup_raat_disablemqadevicesupport;

    private bool _backing__Eldelin_Broker_Api_AudioDeviceSetup_raat_supportsintegermode;

    private bool _backing__Eldelin_Broker_Api_AudioDeviceSetup_raat_integermode;

    private bool _backing__Eldelin_Broker_Api_AudioDeviceSetup_raat_supportsnastyformatprobe;

    private bool _backing__Eldelin_Broker_Api_AudioDeviceSetup_raat_nastyformatprobe;

    private bool _backing__Eldelin_Broker_Api_AudioDeviceSetup_raat_supportseventdrivenmode;

    private bool _backing__Eldelin_Broker_Api_AudioDeviceSetup_raat_eventdrivenmode;

    private bool _backing__Eldelin_Broker_Api_AudioDeviceSetup_raat_supportsbuffersize;

    /// <summary>
    /// Every other list of allowed numbers here holds ints, but this one holds doubles. That
    /// matches the nullable double value at local id 68 and the optional double that
    /// RAAT_SetBufferSize writes.
    /// </summary>
    private DataList<double> _backing__Eldelin_Broker_Api_AudioDeviceSetup_raat_supportedbuffersizes;

    private double? _backing__Eldelin_Broker_Api_AudioDeviceSetup_raat_buffersize;

    private bool _backing__Eldelin_Broker_Api_AudioDeviceSetup_raat_supportsusemaxbuffersize;

    private bool _backing__Eldelin_Broker_Api_AudioDeviceSetup_raat_usemaxbuffersize;

    private bool _backing__Eldelin_Broker_Api_AudioDeviceSetup_raat_supportsusepoweroftwobuffersize;

    private bool _backing__Eldelin_Broker_Api_AudioDeviceSetup_raat_usepoweroftwobuffersize;

    private bool _backing__Eldelin_Broker_Api_AudioDeviceSetup_supportsexternalsourcecontrols;

    /// <summary>
    /// No list of allowed values pairs with this field. The list at local id 74 is itself the
    /// setting, and SetExternalSourceControls replaces it as a whole through method 279.
    /// </summary>
    private DataList<ExternalSourceControl> _backing__Eldelin_Broker_Api_AudioDeviceSetup_externalsourcecontrols;

    private bool _backing__Eldelin_Broker_Api_AudioDeviceSetup_supportsoutputchannels;

    /// <summary>
    /// The flag arrives at local id 75, the allowed strings at 76 and the current string at 77.
    /// SetOutputChannels sends changes as method 280.
    /// </summary>
    private DataList<string> _backing__Eldelin_Broker_Api_AudioDeviceSetup_supportedoutputchannels;

    private string _backing__Eldelin_Broker_Api_AudioDeviceSetup_outputchannels;

    private bool _backing__Eldelin_Broker_Api_AudioDeviceSetup_supportsswaprearandsurroundchannels;

    private bool _backing__Eldelin_Broker_Api_AudioDeviceSetup_swaprearandsurroundchannels;

    private bool _backing__Eldelin_Broker_Api_AudioDeviceSetup_supportsenablestereochannelmapping;

    private bool _backing__Eldelin_Broker_Api_AudioDeviceSetup_enablestereochannelmapping;

    private bool _backing__Eldelin_Broker_Api_AudioDeviceSetup_supportsoutputmixing;

    /// <summary>
    /// This triple arrives at local ids 82 to 84. SetOutputMixing sends changes as method 283.
    /// </summary>
    private DataList<string> _backing__Eldelin_Broker_Api_AudioDeviceSetup_supportedoutputmixing;

    private string _backing__Eldelin_Broker_Api_AudioDeviceSetup_outputmixing;

    private bool _backing__Eldelin_Broker_Api_AudioDeviceSetup_supportsmqacapabilities;

    /// <summary>
    /// Here the value (local id 86) comes before its allowed list (id 87), the reverse of the other
    /// triples. Populate keys on local ids, so declaration order has no effect on parsing.
    /// </summary>
    private string _backing__Eldelin_Broker_Api_AudioDeviceSetup_mqacapabilities;

    private DataList<string> _backing__Eldelin_Broker_Api_AudioDeviceSetup_supportedmqacapabilities;

    private bool _backing__Eldelin_Broker_Api_AudioDeviceSetup_supportsenablemqacoredecoder;

    private bool _backing__Eldelin_Broker_Api_AudioDeviceSetup_enablemqacoredecoder;

    private bool _backing__Eldelin_Broker_Api_AudioDeviceSetup_supportsautosleepseconds;

    private DataList<int> _backing__Eldelin_Broker_Api_AudioDeviceSetup_supportedautosleepsecondsvalues;

    /// <summary>
    /// The value is a nullable int at local id 92, with the allowed values as an int list at id 91.
    /// SetAutoSleepSeconds sends it as method 245, the lowest method id in this class.
    /// </summary>
    private int? _backing__Eldelin_Broker_Api_AudioDeviceSetup_autosleepseconds;

    private bool _backing__Eldelin_Broker_Api_AudioDeviceSetup_supportsvolumelimits;

    /// <summary>
    /// The three limits are plain doubles at local ids 94, 95 and 96, after the flag at 93. A block
    /// may carry any subset of them. On a reset block, every limit it leaves out reads 0.0.
    /// </summary>
    private double _backing__Eldelin_Broker_Api_AudioDeviceSetup_volumehardlimitmin;

    private double _backing__Eldelin_Broker_Api_AudioDeviceSetup_volumehardlimitmax;

    private double _backing__Eldelin_Broker_Api_AudioDeviceSetup_volumesoftlimit;

    /// <summary>
    /// Returns every mirrored field to its type default. Nullable settings and lists become null,
    /// meaning "no value", and flags become false. A new field must be added both here and in
    /// Populate, or it survives updates that omit it.
    /// </summary>
    internal void Reset()
    {
        // The references are only cleared. Reset makes no call on _cx and raises no Changed event,
        // so code that calls it outside Populate gets no notification.
        _backing__Eldelin_Broker_Api_AudioDeviceSetup_device = null;
        _backing__Eldelin_Broker_Api_AudioDeviceSetup_hasunsavedchanges = false;
        _backing__Eldelin_Broker_Api_AudioDeviceSetup_supportsproduct = false;
        _backing__Eldelin_Broker_Api_AudioDeviceSetup_product = null;
        _backing__Eldelin_Broker_Api_AudioDeviceSetup_supportsbridgedproduct = false;
        _backing__Eldelin_Broker_Api_AudioDeviceSetup_bridgedproduct = null;
        _backing__Eldelin_Broker_Api_AudioDeviceSetup_supportsisprivate = false;
        _backing__Eldelin_Broker_Api_AudioDeviceSetup_isprivate = false;
        _backing__Eldelin_Broker_Api_AudioDeviceSetup_supportsexclusivemode = false;
        _backing__Eldelin_Broker_Api_AudioDeviceSetup_alwaysexclusivemode = false;
        _backing__Eldelin_Broker_Api_AudioDeviceSetup_exclusivemode = false;
        _backing__Eldelin_Broker_Api_AudioDeviceSetup_supportsdsdstrategy = false;
        _backing__Eldelin_Broker_Api_AudioDeviceSetup_supporteddsdstrategies = null;
        // default(DsdStrategy) is the enum's zero value, whether or not the enum defines a member
        // for zero.
        _backing__Eldelin_Broker_Api_AudioDeviceSetup_dsdstrategy = default(DsdStrategy);
        _backing__Eldelin_Broker_Api_AudioDeviceSetup_supportsvolumecontrol = false;
        _backing__Eldelin_Broker_Api_AudioDeviceSetup_supportedvolumecontrols = null;
        _backing__Eldelin_Broker_Api_AudioDeviceSetup_volumecontrol = null;
        _backing__Eldelin_Broker_Api_AudioDeviceSetup_supportsmaxsampleratemultiplier = false;
        _backing__Eldelin_Broker_Api_AudioDeviceSetup_supportedmaxsampleratemultipliers = null;
        // Nullable settings return to null here. The server can also send null explicitly through
        // the optional readers, so a getter cannot tell a cleared field from a value the server
        // sent as empty.
        _backing__Eldelin_Broker_Api_AudioDeviceSetup_maxsampleratemultiplier = null;
        _backing__Eldelin_Broker_Api_AudioDeviceSetup_supportsmaxdsdsampleratemultiplier = false;
        _backing__Eldelin_Broker_Api_AudioDeviceSetup_supportedmaxdsdsampleratemultipliers = null;
        _backing__Eldelin_Broker_Api_AudioDeviceSetup_maxdsdsampleratemultiplier = null;
        _backing__Eldelin_Broker_Api_AudioDeviceSetup_supportsmaxbitspersample = false;
        _backing__Eldelin_Broker_Api_AudioDeviceSetup_supportedmaxbitspersample = null;
        _backing__Eldelin_Broker_Api_AudioDeviceSetup_maxbitspersample = null;
        _backing__Eldelin_Broker_Api_AudioDeviceSetup_supportsresyncdelay = false;
        _backing__Eldelin_Broker_Api_AudioDeviceSetup_resyncdelay = 0.0;
        _backing__Eldelin_Broker_Api_AudioDeviceSetup_airplay_supportscompatmode = false;
        _backing__Eldelin_Broker_Api_AudioDeviceSetup_airplay_iscompatmode = false;
        _backing__Eldelin_Broker_Api_AudioDeviceSetup_squeezebox_supportsnowplayingdisplay = false;
        _backing__Eldelin_Broker_Api_AudioDeviceSetup_squeezebox_supportednowplayingdisplayvalues = null;
        _backing__Eldelin_Broker_Api_AudioDeviceSetup_squeezebox_nowplayingdisplay = null;
        _backing__Eldelin_Broker_Api_AudioDeviceSetup_squeezebox_supportsnowplayingdisplay2 = false;
        _backing__Eldelin_Broker_Api_AudioDeviceSetup_squeezebox_supportednowplayingdisplay2values = null;
        _backing__Eldelin_Broker_Api_AudioDeviceSetup_squeezebox_nowplayingdisplay2 = null;
        _backing__Eldelin_Broker_Api_AudioDeviceSetup_squeezebox_supportsinactivedisplay = false;
        _backing__Eldelin_Broker_Api_AudioDeviceSetup_squeezebox_supportedinactivedisplayvalues = null;
        _backing__Eldelin_Broker_Api_AudioDeviceSetup_squeezebox_inactivedisplay = null;
        _backing__Eldelin_Broker_Api_AudioDeviceSetup_squeezebox_supportstimezone = false;
        _backing__Eldelin_Broker_Api_AudioDeviceSetup_squeezebox_supportedtimezonevalues = null;
        _backing__Eldelin_Broker_Api_AudioDeviceSetup_squeezebox_timezone = null;
        _backing__Eldelin_Broker_Api_AudioDeviceSetup_squeezebox_supportsuse24hourclock = false;
        _backing__Eldelin_Broker_Api_AudioDeviceSetup_squeezebox_use24hourclock = false;
        _backing__Eldelin_Broker_Api_AudioDeviceSetup_squeezebox_supportsuseflaccompression = false;
        _backing__Eldelin_Broker_Api_AudioDeviceSetup_squeezebox_useflaccompression = false;
        _backing__Eldelin_Broker_Api_AudioDeviceSetup_squeezebox_supportsbrightness = false;
        _backing__Eldelin_Broker_Api_AudioDeviceSetup_squeezebox_brightness = 0;
        _backing__Eldelin_Broker_Api_AudioDeviceSetup_telnorex_supportsbuffersize = false;
        _backing__Eldelin_Broker_Api_AudioDeviceSetup_telnorex_supportedbuffersizes = null;
        _backing__Eldelin_Broker_Api_AudioDeviceSetup_telnorex_buffersize = null;
        _backing__Eldelin_Broker_Api_AudioDeviceSetup_raat_supportsclockmasterpriority = false;
        _backing__Eldelin_Broker_Api_AudioDeviceSetup_raat_clockmasterpriority = null;
        _backing__Eldelin_Broker_Api_AudioDeviceSetup_raat_supportssyncadjustment = false;
        _backing__Eldelin_Broker_Api_AudioDeviceSetup_raat_syncadjustment = null;
        _backing__Eldelin_Broker_Api_AudioDeviceSetup_raat_supportsforcemaxvolume = false;
        _backing__Eldelin_Broker_Api_AudioDeviceSetup_raat_forcemaxvolume = false;
        _backing__Eldelin_Broker_Api_AudioDeviceSetup_raat_supportsdisablemqadevicesupport = false;
        _backing__Eldelin_Broker_Api_AudioDeviceSetup_raat_disablemqadevicesupport = false;
        _backing__Eldelin_Broker_Api_AudioDeviceSetup_raat_supportsintegermode = false;
        _backing__Eldelin_Broker_Api_AudioDeviceSetup_raat_integermode = false;
        _backing__Eldelin_Broker_Api_AudioDeviceSetup_raat_supportsnastyformatprobe = false;
        _backing__Eldelin_Broker_Api_AudioDeviceSetup_raat_nastyformatprobe = false;
        _backing__Eldelin_Broker_Api_AudioDeviceSetup_raat_supportseventdrivenmode = false;
        _backing__Eldelin_Broker_Api_AudioDeviceSetup_raat_eventdrivenmode = false;
        _backing__Eldelin_Broker_Api_AudioDeviceSetup_raat_supportsbuffersize = false;
        _backing__Eldelin_Broker_Api_AudioDeviceSetup_raat_supportedbuffersizes = null;
        _backing__Eldelin_Broker_Api_AudioDeviceSetup_raat_buffersize = null;
        _backing__Eldelin_Broker_Api_AudioDeviceSetup_raat_supportsusemaxbuffersize = false;
        _backing__Eldelin_Broker_Api_AudioDeviceSetup_raat_usemaxbuffersize = false;
        _backing__Eldelin_Broker_Api_AudioDeviceSetup_raat_supportsusepoweroftwobuffersize = false;
        _backing__Eldelin_Broker_Api_AudioDeviceSetup_raat_usepoweroftwobuffersize = false;
        _backing__Eldelin_Broker_Api_AudioDeviceSetup_supportsexternalsourcecontrols = false;
        // The list becomes null, not an empty list, so readers of ExternalSourceControls must
        // allow for null after any reset.
        _backing__Eldelin_Broker_Api_AudioDeviceSetup_externalsourcecontrols = null;
        _backing__Eldelin_Broker_Api_AudioDeviceSetup_supportsoutputchannels = false;
        _backing__Eldelin_Broker_Api_AudioDeviceSetup_supportedoutputchannels = null;
        _backing__Eldelin_Broker_Api_AudioDeviceSetup_outputchannels = null;
        _backing__Eldelin_Broker_Api_AudioDeviceSetup_supportsswaprearandsurroundchannels = false;
        _backing__Eldelin_Broker_Api_AudioDeviceSetup_swaprearandsurroundchannels = false;
        _backing__Eldelin_Broker_Api_AudioDeviceSetup_supportsenablestereochannelmapping = false;
        _backing__Eldelin_Broker_Api_AudioDeviceSetup_enablestereochannelmapping = false;
        _backing__Eldelin_Broker_Api_AudioDeviceSetup_supportsoutputmixing = false;
        _backing__Eldelin_Broker_Api_AudioDeviceSetup_supportedoutputmixing = null;
        _backing__Eldelin_Broker_Api_AudioDeviceSetup_outputmixing = null;
        _backing__Eldelin_Broker_Api_AudioDeviceSetup_supportsmqacapabilities = false;
        _backing__Eldelin_Broker_Api_AudioDeviceSetup_mqacapabilities = null;
        _backing__Eldelin_Broker_Api_AudioDeviceSetup_supportedmqacapabilities = null;
        _backing__Eldelin_Broker_Api_AudioDeviceSetup_supportsenablemqacoredecoder = false;
        _backing__Eldelin_Broker_Api_AudioDeviceSetup_enablemqacoredecoder = false;
        _backing__Eldelin_Broker_Api_AudioDeviceSetup_supportsautosleepseconds = false;
        _backing__Eldelin_Broker_Api_AudioDeviceSetup_supportedautosleepsecondsvalues = null;
        _backing__Eldelin_Broker_Api_AudioDeviceSetup_autosleepseconds = null;
        _backing__Eldelin_Broker_Api_AudioDeviceSetup_supportsvolumelimits = false;
        _backing__Eldelin_Broker_Api_AudioDeviceSetup_volumehardlimitmin = 0.0;
        _backing__Eldelin_Broker_Api_AudioDeviceSetup_volumehardlimitmax = 0.0;
        // Every backing field declared above has one line in this method, in declaration order.
        // Keeping that order makes a missing field easy to spot when a property is added.
        _backing__Eldelin_Broker_Api_AudioDeviceSetup_volumesoftlimit = 0.0;
    }

    /// <summary>
    /// Applies one property block read from r, starting at pos, and leaves pos just past the
    /// terminating zero id. When initial is false the block replaces the whole state: every field
    /// is first reset, so any property the server leaves out of the block ends up at its default,
    /// not at its earlier value.
    /// </summary>
    internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
    {
        // With initial true, the reads land on top of the current fields, so any property missing
        // from the block keeps the value it held. On that path there is no WriteBarrier, no Reset
        // and no Changed event.
        if (!initial)
        {
            // WriteBarrier is called before any field is touched, so Reset and the reads below all
            // happen after it and none of them precede it.
            WriteBarrier();
            // Reset must come before the read loop. If it ran after, it would wipe the values just
            // read; if it were dropped, properties missing from this block would keep stale
            // values.
            Reset();
        }
        // id holds the wire id, and zero ends the loop, so props[0] is never read. Example: a
        // block holding wire ids a and b and then 0, where props[a].LocalId is 11 and
        // props[b].LocalId is 20, reads a boolean into exclusivemode, then an optional integer
        // into maxsampleratemultiplier, then stops.
        int id;
        // A wire id of zero ends the block. Every other id indexes props, so an id past the end of
        // props throws instead of being skipped.
        while ((id = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
        {
            // The wire id is translated through props to the local id. The switch therefore
            // depends on LocalId and not on the server's numbering, and the two numberings may
            // differ.
            PropertyMapping p = props[id];
            // Each arm must read exactly one value of the kind the server wrote. An arm that read
            // the wrong kind would leave pos misaligned, and every later id in the same block
            // would be misread.
            switch (p.LocalId)
            {
                case 1:
                    // Object-valued properties, lists included, are resolved through the context
                    // from the stream, not decoded inline here.
                    _backing__Eldelin_Broker_Api_AudioDeviceSetup_device = (AudioDevice) _cx.GetObject(r, ref pos);
                    break;
                // Most arms have this shape: one ReadBoolean, then break. No arm falls through to
                // the next.
                case 2:
                    _backing__Eldelin_Broker_Api_AudioDeviceSetup_hasunsavedchanges = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 3:
                    _backing__Eldelin_Broker_Api_AudioDeviceSetup_supportsproduct = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                // If GetObject yields null, the cast still succeeds and the field becomes null. If
                // it yields an object of another type, the cast throws and the block stops part
                // way, with earlier fields already written.
                case 4:
                    _backing__Eldelin_Broker_Api_AudioDeviceSetup_product = (Product) _cx.GetObject(r, ref pos);
                    break;
                case 5:
                    _backing__Eldelin_Broker_Api_AudioDeviceSetup_supportsbridgedproduct = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 6:
                    _backing__Eldelin_Broker_Api_AudioDeviceSetup_bridgedproduct = (Product) _cx.GetObject(r, ref pos);
                    break;
                case 7:
                    _backing__Eldelin_Broker_Api_AudioDeviceSetup_supportsisprivate = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 8:
                    _backing__Eldelin_Broker_Api_AudioDeviceSetup_isprivate = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 9:
                    _backing__Eldelin_Broker_Api_AudioDeviceSetup_supportsexclusivemode = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 10:
                    _backing__Eldelin_Broker_Api_AudioDeviceSetup_alwaysexclusivemode = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 11:
                    _backing__Eldelin_Broker_Api_AudioDeviceSetup_exclusivemode = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 12:
                    _backing__Eldelin_Broker_Api_AudioDeviceSetup_supportsdsdstrategy = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                // Lists come back from the context as whole objects. Populate replaces the field
                // reference and never adds items to or removes items from a list it already holds.
                case 13:
                    _backing__Eldelin_Broker_Api_AudioDeviceSetup_supporteddsdstrategies = (DataList<DsdStrategy>) _cx.GetObject(r, ref pos);
                    break;
                case 14:
                    // The enum travels as a plain integer. The cast accepts any value, including
                    // one not defined in DsdStrategy.
                    _backing__Eldelin_Broker_Api_AudioDeviceSetup_dsdstrategy = (DsdStrategy) RemotingUtils.ReadInteger(r, ref pos);
                    break;
                case 15:
                    _backing__Eldelin_Broker_Api_AudioDeviceSetup_supportsvolumecontrol = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 16:
                    _backing__Eldelin_Broker_Api_AudioDeviceSetup_supportedvolumecontrols = (DataList<AudioDeviceVolumeControl>) _cx.GetObject(r, ref pos);
                    break;
                case 17:
                    _backing__Eldelin_Broker_Api_AudioDeviceSetup_volumecontrol = (AudioDeviceVolumeControl) _cx.GetObject(r, ref pos);
                    break;
                case 18:
                    _backing__Eldelin_Broker_Api_AudioDeviceSetup_supportsmaxsampleratemultiplier = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 19:
                    _backing__Eldelin_Broker_Api_AudioDeviceSetup_supportedmaxsampleratemultipliers = (DataList<int>) _cx.GetObject(r, ref pos);
                    break;
                // ReadOptionalInteger lets the server send "no value" for this property
                // explicitly. On a reset block, sending no value and leaving the id out both end
                // at null. On an initial block, leaving it out keeps the current value.
                case 20:
                    _backing__Eldelin_Broker_Api_AudioDeviceSetup_maxsampleratemultiplier = RemotingUtils.ReadOptionalInteger(r, ref pos);
                    break;
                case 21:
                    _backing__Eldelin_Broker_Api_AudioDeviceSetup_supportsmaxdsdsampleratemultiplier = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 22:
                    _backing__Eldelin_Broker_Api_AudioDeviceSetup_supportedmaxdsdsampleratemultipliers = (DataList<int>) _cx.GetObject(r, ref pos);
                    break;
                case 23:
                    _backing__Eldelin_Broker_Api_AudioDeviceSetup_maxdsdsampleratemultiplier = RemotingUtils.ReadOptionalInteger(r, ref pos);
                    break;
                case 24:
                    _backing__Eldelin_Broker_Api_AudioDeviceSetup_supportsmaxbitspersample = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 25:
                    _backing__Eldelin_Broker_Api_AudioDeviceSetup_supportedmaxbitspersample = (DataList<int>) _cx.GetObject(r, ref pos);
                    break;
                case 26:
                    _backing__Eldelin_Broker_Api_AudioDeviceSetup_maxbitspersample = RemotingUtils.ReadOptionalInteger(r, ref pos);
                    break;
                case 27:
                    _backing__Eldelin_Broker_Api_AudioDeviceSetup_supportsresyncdelay = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                // ReadDouble, not ReadOptionalDouble, is used here, so this read always produces a
                // number and the field has no empty state.
                case 28:
                    _backing__Eldelin_Broker_Api_AudioDeviceSetup_resyncdelay = RemotingUtils.ReadDouble(r, ref pos);
                    break;
                case 29:
                    _backing__Eldelin_Broker_Api_AudioDeviceSetup_airplay_supportscompatmode = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 30:
                    _backing__Eldelin_Broker_Api_AudioDeviceSetup_airplay_iscompatmode = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 31:
                    _backing__Eldelin_Broker_Api_AudioDeviceSetup_squeezebox_supportsnowplayingdisplay = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 32:
                    _backing__Eldelin_Broker_Api_AudioDeviceSetup_squeezebox_supportednowplayingdisplayvalues = (DataList<string>) _cx.GetObject(r, ref pos);
                    break;
                // Strings are decoded inline with ReadString. The list of allowed strings at local
                // id 32 is resolved as an object through _cx instead.
                case 33:
                    _backing__Eldelin_Broker_Api_AudioDeviceSetup_squeezebox_nowplayingdisplay = RemotingUtils.ReadString(r, ref pos);
                    break;
                case 34:
                    _backing__Eldelin_Broker_Api_AudioDeviceSetup_squeezebox_supportsnowplayingdisplay2 = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 35:
                    _backing__Eldelin_Broker_Api_AudioDeviceSetup_squeezebox_supportednowplayingdisplay2values = (DataList<string>) _cx.GetObject(r, ref pos);
                    break;
                case 36:
                    _backing__Eldelin_Broker_Api_AudioDeviceSetup_squeezebox_nowplayingdisplay2 = RemotingUtils.ReadString(r, ref pos);
                    break;
                case 37:
                    _backing__Eldelin_Broker_Api_AudioDeviceSetup_squeezebox_supportsinactivedisplay = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 38:
                    _backing__Eldelin_Broker_Api_AudioDeviceSetup_squeezebox_supportedinactivedisplayvalues = (DataList<string>) _cx.GetObject(r, ref pos);
                    break;
                case 39:
                    _backing__Eldelin_Broker_Api_AudioDeviceSetup_squeezebox_inactivedisplay = RemotingUtils.ReadString(r, ref pos);
                    break;
                case 40:
                    _backing__Eldelin_Broker_Api_AudioDeviceSetup_squeezebox_supportstimezone = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 41:
                    _backing__Eldelin_Broker_Api_AudioDeviceSetup_squeezebox_supportedtimezonevalues = (DataList<string>) _cx.GetObject(r, ref pos);
                    break;
                case 42:
                    _backing__Eldelin_Broker_Api_AudioDeviceSetup_squeezebox_timezone = RemotingUtils.ReadString(r, ref pos);
                    break;
                case 43:
                    _backing__Eldelin_Broker_Api_AudioDeviceSetup_squeezebox_supportsuse24hourclock = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 44:
                    _backing__Eldelin_Broker_Api_AudioDeviceSetup_squeezebox_use24hourclock = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 45:
                    _backing__Eldelin_Broker_Api_AudioDeviceSetup_squeezebox_supportsuseflaccompression = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 46:
                    _backing__Eldelin_Broker_Api_AudioDeviceSetup_squeezebox_useflaccompression = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 47:
                    _backing__Eldelin_Broker_Api_AudioDeviceSetup_squeezebox_supportsbrightness = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                // ReadInteger yields a plain int. It is the same reader used for the enum value at
                // local id 14.
                case 48:
                    _backing__Eldelin_Broker_Api_AudioDeviceSetup_squeezebox_brightness = RemotingUtils.ReadInteger(r, ref pos);
                    break;
                case 49:
                    _backing__Eldelin_Broker_Api_AudioDeviceSetup_telnorex_supportsbuffersize = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 50:
                    _backing__Eldelin_Broker_Api_AudioDeviceSetup_telnorex_supportedbuffersizes = (DataList<int>) _cx.GetObject(r, ref pos);
                    break;
                case 51:
                    _backing__Eldelin_Broker_Api_AudioDeviceSetup_telnorex_buffersize = RemotingUtils.ReadOptionalInteger(r, ref pos);
                    break;
                case 52:
                    _backing__Eldelin_Broker_Api_AudioDeviceSetup_raat_supportsclockmasterpriority = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 53:
                    _backing__Eldelin_Broker_Api_AudioDeviceSetup_raat_clockmasterpriority = RemotingUtils.ReadOptionalInteger(r, ref pos);
                    break;
                case 54:
                    _backing__Eldelin_Broker_Api_AudioDeviceSetup_raat_supportssyncadjustment = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                // ReadOptionalDouble lets the server clear the sync adjustment to null. The resync
                // delay at local id 28 has no such form.
                case 55:
                    _backing__Eldelin_Broker_Api_AudioDeviceSetup_raat_syncadjustment = RemotingUtils.ReadOptionalDouble(r, ref pos);
                    break;
                case 56:
                    _backing__Eldelin_Broker_Api_AudioDeviceSetup_raat_supportsforcemaxvolume = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 57:
                    _backing__Eldelin_Broker_Api_AudioDeviceSetup_raat_forcemaxvolume = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 58:
                    _backing__Eldelin_Broker_Api_AudioDeviceSetup_raat_supportsdisablemqadevicesupport = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 59:
                    _backing__Eldelin_Broker_Api_AudioDeviceSetup_raat_disablemqadevicesupport = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 60:
                    _backing__Eldelin_Broker_Api_AudioDeviceSetup_raat_supportsintegermode = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 61:
                    _backing__Eldelin_Broker_Api_AudioDeviceSetup_raat_integermode = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 62:
                    _backing__Eldelin_Broker_Api_AudioDeviceSetup_raat_supportsnastyformatprobe = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 63:
                    _backing__Eldelin_Broker_Api_AudioDeviceSetup_raat_nastyformatprobe = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 64:
                    _backing__Eldelin_Broker_Api_AudioDeviceSetup_raat_supportseventdrivenmode = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 65:
                    _backing__Eldelin_Broker_Api_AudioDeviceSetup_raat_eventdrivenmode = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 66:
                    _backing__Eldelin_Broker_Api_AudioDeviceSetup_raat_supportsbuffersize = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 67:
                    _backing__Eldelin_Broker_Api_AudioDeviceSetup_raat_supportedbuffersizes = (DataList<double>) _cx.GetObject(r, ref pos);
                    break;
                case 68:
                    _backing__Eldelin_Broker_Api_AudioDeviceSetup_raat_buffersize = RemotingUtils.ReadOptionalDouble(r, ref pos);
                    break;
                case 69:
                    _backing__Eldelin_Broker_Api_AudioDeviceSetup_raat_supportsusemaxbuffersize = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 70:
                    _backing__Eldelin_Broker_Api_AudioDeviceSetup_raat_usemaxbuffersize = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 71:
                    _backing__Eldelin_Broker_Api_AudioDeviceSetup_raat_supportsusepoweroftwobuffersize = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 72:
                    _backing__Eldelin_Broker_Api_AudioDeviceSetup_raat_usepoweroftwobuffersize = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 73:
                    _backing__Eldelin_Broker_Api_AudioDeviceSetup_supportsexternalsourcecontrols = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 74:
                    _backing__Eldelin_Broker_Api_AudioDeviceSetup_externalsourcecontrols = (DataList<ExternalSourceControl>) _cx.GetObject(r, ref pos);
                    break;
                case 75:
                    _backing__Eldelin_Broker_Api_AudioDeviceSetup_supportsoutputchannels = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 76:
                    _backing__Eldelin_Broker_Api_AudioDeviceSetup_supportedoutputchannels = (DataList<string>) _cx.GetObject(r, ref pos);
                    break;
                case 77:
                    _backing__Eldelin_Broker_Api_AudioDeviceSetup_outputchannels = RemotingUtils.ReadString(r, ref pos);
                    break;
                case 78:
                    _backing__Eldelin_Broker_Api_AudioDeviceSetup_supportsswaprearandsurroundchannels = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 79:
                    _backing__Eldelin_Broker_Api_AudioDeviceSetup_swaprearandsurroundchannels = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 80:
                    _backing__Eldelin_Broker_Api_AudioDeviceSetup_supportsenablestereochannelmapping = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 81:
                    _backing__Eldelin_Broker_Api_AudioDeviceSetup_enablestereochannelmapping = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 82:
                    _backing__Eldelin_Broker_Api_AudioDeviceSetup_supportsoutputmixing = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 83:
                    _backing__Eldelin_Broker_Api_AudioDeviceSetup_supportedoutputmixing = (DataList<string>) _cx.GetObject(r, ref pos);
                    break;
                case 84:
                    _backing__Eldelin_Broker_Api_AudioDeviceSetup_outputmixing = RemotingUtils.ReadString(r, ref pos);
                    break;
                case 85:
                    _backing__Eldelin_Broker_Api_AudioDeviceSetup_supportsmqacapabilities = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                // The value is read on this arm and its allowed list on the next one. The server
                // may send the two in either order, because each id is handled on its own.
                case 86:
                    _backing__Eldelin_Broker_Api_AudioDeviceSetup_mqacapabilities = RemotingUtils.ReadString(r, ref pos);
                    break;
                case 87:
                    _backing__Eldelin_Broker_Api_AudioDeviceSetup_supportedmqacapabilities = (DataList<string>) _cx.GetObject(r, ref pos);
                    break;
                case 88:
                    _backing__Eldelin_Broker_Api_AudioDeviceSetup_supportsenablemqacoredecoder = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 89:
                    _backing__Eldelin_Broker_Api_AudioDeviceSetup_enablemqacoredecoder = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 90:
                    _backing__Eldelin_Broker_Api_AudioDeviceSetup_supportsautosleepseconds = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 91:
                    _backing__Eldelin_Broker_Api_AudioDeviceSetup_supportedautosleepsecondsvalues = (DataList<int>) _cx.GetObject(r, ref pos);
                    break;
                case 92:
                    _backing__Eldelin_Broker_Api_AudioDeviceSetup_autosleepseconds = RemotingUtils.ReadOptionalInteger(r, ref pos);
                    break;
                case 93:
                    _backing__Eldelin_Broker_Api_AudioDeviceSetup_supportsvolumelimits = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                // Each limit has its own id, so a block can update the minimum without touching
                // the maximum or the soft limit. On a reset block, any limit it leaves out drops
                // to 0.0.
                case 94:
                    _backing__Eldelin_Broker_Api_AudioDeviceSetup_volumehardlimitmin = RemotingUtils.ReadDouble(r, ref pos);
                    break;
                case 95:
                    _backing__Eldelin_Broker_Api_AudioDeviceSetup_volumehardlimitmax = RemotingUtils.ReadDouble(r, ref pos);
                    break;
                case 96:
                    _backing__Eldelin_Broker_Api_AudioDeviceSetup_volumesoftlimit = RemotingUtils.ReadDouble(r, ref pos);
                    break;
                // A local id this class does not know is skipped through its mapping. This keeps
                // pos aligned with the next id, so fields added on the server side do not break
                // parsing.
                default:
                    p.Skip(r, ref pos);
                    break;
            }
        }
        // Changed is raised only for updates, never for the initial fill. It is raised once per
        // block, after all fields are read, so handlers see the complete new state.
        if (!initial)
        {
            // Handlers receive this proxy as the AudioDeviceSetup argument, so they read the new
            // values through the same getters as every other caller.
            FireEvent<System.Action<AudioDeviceSetup>>(Eldelin_Broker_Api_AudioDeviceSetup_ChangedEvent, (System.Action<AudioDeviceSetup> h) => h.Invoke(this));
        }
    }

    /// <summary>
    /// This type declares no server-pushed events; any event id sent for it throws
    /// MissingEventException.
    /// </summary>
    void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
    {
        // Only eid is used. r and pos are left as they were, because the default arm throws before
        // any read.
        switch(eid)
        {
            default:
                // The message carries the id in decimal. For example, eid 3 gives "unknown event
                // id: 3".
                throw new MissingEventException("unknown event id: " + eid);
        }
    }

    /// <summary>
    /// The Event key is static and shared by all instances. Handlers are still stored per instance
    /// through AddHandler and RemoveHandler on the shared-object base.
    /// </summary>
    private static Event<System.Action<AudioDeviceSetup>> Eldelin_Broker_Api_AudioDeviceSetup_ChangedEvent = new Event<System.Action<AudioDeviceSetup>>();

    /// <summary>
    /// The event is implemented explicitly, so handlers can be added only through an
    /// AudioDeviceSetup reference.
    /// </summary>
    event System.Action<AudioDeviceSetup> AudioDeviceSetup.Changed
    {
        add
        {
            // The handler is filed under the static key that Populate passes to FireEvent, so it
            // runs after each update block of this instance.
            AddHandler(Eldelin_Broker_Api_AudioDeviceSetup_ChangedEvent, value);
        }
        remove
        {
            RemoveHandler(Eldelin_Broker_Api_AudioDeviceSetup_ChangedEvent, value);
        }
    }

    /// <summary>
    /// The request is queued with Post, so this method returns before anything is sent. A null
    /// value is sent as "no value", not rejected. Method id 245 must match the server's numbering.
    /// </summary>
    void AudioDeviceSetup.SetAutoSleepSeconds(int? value, ResultCallback cb_result)
    {
        Post((ClientContext clientcx) =>
            {
                using (MemoryStream msg = new MemoryStream())
                {
                    // The payload is one optional integer, the same form Populate reads at local
                    // id 92 with ReadOptionalInteger. A null value therefore goes out in the form
                    // that comes back as a null field.
                    RemotingUtils.WriteOptionalInteger(value, msg);
                    // The reply arrives on the remoting side and is re-posted to the caller's
                    // client context, so cb_result runs there. When cb_result is null the call is
                    // still made and its result is discarded.
                    _cx.CallMethod(_oid, 245, msg.ToArray(), new ResultCallback<byte[]>((Result<byte[]> result) =>
                    {
                        // cb_result receives a Result built from the raw Result<byte[]>. No return
                        // value is decoded from the reply bytes here, and every setter below
                        // repeats this shape.
                        if (cb_result != null)
                            clientcx.Post(() => cb_result(new Result(result)));
                    }));
                }
            });
    }

    /// <summary>
    /// The three limits are written in a fixed order: hard minimum, hard maximum, then soft limit.
    /// The server reads them in that same order, so the parameters must not be reordered. Any of
    /// them may be null.
    /// </summary>
    void AudioDeviceSetup.SetVolumeLimits(double? hard_limit_min, double? hard_limit_max, double? soft_limit, ResultCallback cb_result)
    {
        Post((ClientContext clientcx) =>
            {
                using (MemoryStream msg = new MemoryStream())
                {
                    // Example: SetVolumeLimits(0.0, 100.0, null, cb) writes three optional doubles
                    // in this order: 0.0, then 100.0, then one with no value.
                    RemotingUtils.WriteOptionalDouble(hard_limit_min, msg);
                    RemotingUtils.WriteOptionalDouble(hard_limit_max, msg);
                    RemotingUtils.WriteOptionalDouble(soft_limit, msg);
                    // The request goes out as method id 246. The mirrored limits come back only in
                    // a later block, at local ids 94 to 96.
                    _cx.CallMethod(_oid, 246, msg.ToArray(), new ResultCallback<byte[]>((Result<byte[]> result) =>
                    {
                        if (cb_result != null)
                            clientcx.Post(() => cb_result(new Result(result)));
                    }));
                }
            });
    }

    /// <summary>
    /// The payload is empty; the call is identified only by method id 247.
    /// </summary>
    void AudioDeviceSetup.RestoreDefaults(ResultCallback cb_result)
    {
        Post((ClientContext clientcx) =>
            {
                using (MemoryStream msg = new MemoryStream())
                {
                    // RestoreDefaults, Commit and Abort share this shape, with methods 247, 248
                    // and 249; only the method id differs. Any defaults the server restores reach
                    // this proxy through a later block.
                    _cx.CallMethod(_oid, 247, msg.ToArray(), new ResultCallback<byte[]>((Result<byte[]> result) =>
                    {
                        if (cb_result != null)
                            clientcx.Post(() => cb_result(new Result(result)));
                    }));
                }
            });
    }

    /// <summary>
    /// The payload is empty. The result reports only whether the server accepted the call; the
    /// mirrored fields, such as HasUnsavedChanges, change only on a later update.
    /// </summary>
    void AudioDeviceSetup.Commit(ResultCallback cb_result)
    {
        Post((ClientContext clientcx) =>
            {
                using (MemoryStream msg = new MemoryStream())
                {
                    // The callback only reports how the call ended. HasUnsavedChanges keeps its
                    // mirrored value until the server sends a block carrying local id 2.
                    _cx.CallMethod(_oid, 248, msg.ToArray(), new ResultCallback<byte[]>((Result<byte[]> result) =>
                    {
                        if (cb_result != null)
                            clientcx.Post(() => cb_result(new Result(result)));
                    }));
                }
            });
    }

    /// <summary>
    /// The payload is empty. Dropping pending changes is reflected locally only after the server
    /// sends a new property block.
    /// </summary>
    void AudioDeviceSetup.Abort(ResultCallback cb_result)
    {
        Post((ClientContext clientcx) =>
            {
                using (MemoryStream msg = new MemoryStream())
                {
                    // Abort uses method 249. This class keeps no record of which settings were
                    // changed, so after the call every getter shows whatever the next block
                    // reports.
                    _cx.CallMethod(_oid, 249, msg.ToArray(), new ResultCallback<byte[]>((Result<byte[]> result) =>
                    {
                        if (cb_result != null)
                            clientcx.Post(() => cb_result(new Result(result)));
                    }));
                }
            });
    }

    /// <summary>
    /// The product is written by reference through the context, in the same form in which Populate
    /// reads object properties.
    /// </summary>
    void AudioDeviceSetup.SetProduct(Product product, ResultCallback cb_result)
    {
        Post((ClientContext clientcx) =>
            {
                using (MemoryStream msg = new MemoryStream())
                {
                    // PutObject receives product exactly as given, with no null check here. The
                    // reference form it writes is the same form Populate resolves at local id 4.
                    _cx.PutObject(product, msg);
                    _cx.CallMethod(_oid, 250, msg.ToArray(), new ResultCallback<byte[]>((Result<byte[]> result) =>
                    {
                        if (cb_result != null)
                            clientcx.Post(() => cb_result(new Result(result)));
                    }));
                }
            });
    }

    void AudioDeviceSetup.SetBridgedProduct(Product bridged_product, ResultCallback cb_result)
    {
        Post((ClientContext clientcx) =>
            {
                using (MemoryStream msg = new MemoryStream())
                {
                    // The bridged product goes out like the product in SetProduct, but as method
                    // 251, and comes back at local id 6.
                    _cx.PutObject(bridged_product, msg);
                    _cx.CallMethod(_oid, 251, msg.ToArray(), new ResultCallback<byte[]>((Result<byte[]> result) =>
                    {
                        if (cb_result != null)
                            clientcx.Post(() => cb_result(new Result(result)));
                    }));
                }
            });
    }

    void AudioDeviceSetup.SetIsPrivate(bool value, ResultCallback cb_result)
    {
        Post((ClientContext clientcx) =>
            {
                using (MemoryStream msg = new MemoryStream())
                {
                    // One boolean is the whole payload for method 252. It matches the ReadBoolean
                    // at local id 8.
                    RemotingUtils.WriteBoolean(value, msg);
                    _cx.CallMethod(_oid, 252, msg.ToArray(), new ResultCallback<byte[]>((Result<byte[]> result) =>
                    {
                        if (cb_result != null)
                            clientcx.Post(() => cb_result(new Result(result)));
                    }));
                }
            });
    }

    void AudioDeviceSetup.SetExclusiveMode(bool value, ResultCallback cb_result)
    {
        Post((ClientContext clientcx) =>
            {
                using (MemoryStream msg = new MemoryStream())
                {
                    // Only the current mode is sent, as method 253. AlwaysExclusiveMode at local
                    // id 10 has no setter in this class.
                    RemotingUtils.WriteBoolean(value, msg);
                    _cx.CallMethod(_oid, 253, msg.ToArray(), new ResultCallback<byte[]>((Result<byte[]> result) =>
                    {
                        if (cb_result != null)
                            clientcx.Post(() => cb_result(new Result(result)));
                    }));
                }
            });
    }

    /// <summary>
    /// Written as an int, to match the ReadInteger cast used when this property is read back in
    /// Populate.
    /// </summary>
    void AudioDeviceSetup.SetDsdStrategy(DsdStrategy value, ResultCallback cb_result)
    {
        Post((ClientContext clientcx) =>
            {
                using (MemoryStream msg = new MemoryStream())
                {
                    // The cast keeps the enum's underlying number: a member whose value is 2 goes
                    // out as the integer 2. A number outside the defined members goes out
                    // unchanged.
                    RemotingUtils.WriteInteger((int) value, msg);
                    _cx.CallMethod(_oid, 254, msg.ToArray(), new ResultCallback<byte[]>((Result<byte[]> result) =>
                    {
                        if (cb_result != null)
                            clientcx.Post(() => cb_result(new Result(result)));
                    }));
                }
            });
    }

    void AudioDeviceSetup.SetVolumeControl(AudioDeviceVolumeControl value, ResultCallback cb_result)
    {
        Post((ClientContext clientcx) =>
            {
                using (MemoryStream msg = new MemoryStream())
                {
                    // The chosen control goes out by reference as method 255. This code does not
                    // check it against SupportedVolumeControls.
                    _cx.PutObject(value, msg);
                    _cx.CallMethod(_oid, 255, msg.ToArray(), new ResultCallback<byte[]>((Result<byte[]> result) =>
                    {
                        if (cb_result != null)
                            clientcx.Post(() => cb_result(new Result(result)));
                    }));
                }
            });
    }

    /// <summary>
    /// A null value is written as an absent optional integer, just as Populate reads the value back
    /// with ReadOptionalInteger.
    /// </summary>
    void AudioDeviceSetup.SetMaxSampleRateMultiplier(int? value, ResultCallback cb_result)
    {
        Post((ClientContext clientcx) =>
            {
                using (MemoryStream msg = new MemoryStream())
                {
                    // The request goes out as method 256, and the value returns in a later block
                    // at local id 20. A null value goes out as an absent optional integer.
                    RemotingUtils.WriteOptionalInteger(value, msg);
                    _cx.CallMethod(_oid, 256, msg.ToArray(), new ResultCallback<byte[]>((Result<byte[]> result) =>
                    {
                        if (cb_result != null)
                            clientcx.Post(() => cb_result(new Result(result)));
                    }));
                }
            });
    }

    void AudioDeviceSetup.SetMaxDsdSampleRateMultiplier(int? value, ResultCallback cb_result)
    {
        Post((ClientContext clientcx) =>
            {
                using (MemoryStream msg = new MemoryStream())
                {
                    // The DSD multiplier goes out as method 257 and is mirrored back at local id
                    // 23.
                    RemotingUtils.WriteOptionalInteger(value, msg);
                    _cx.CallMethod(_oid, 257, msg.ToArray(), new ResultCallback<byte[]>((Result<byte[]> result) =>
                    {
                        if (cb_result != null)
                            clientcx.Post(() => cb_result(new Result(result)));
                    }));
                }
            });
    }

    void AudioDeviceSetup.SetMaxBitsPerSample(int? value, ResultCallback cb_result)
    {
        Post((ClientContext clientcx) =>
            {
                using (MemoryStream msg = new MemoryStream())
                {
                    // Bits per sample go out as method 258 and are mirrored back at local id 26.
                    RemotingUtils.WriteOptionalInteger(value, msg);
                    _cx.CallMethod(_oid, 258, msg.ToArray(), new ResultCallback<byte[]>((Result<byte[]> result) =>
                    {
                        if (cb_result != null)
                            clientcx.Post(() => cb_result(new Result(result)));
                    }));
                }
            });
    }

    /// <summary>
    /// A plain double is written here, unlike the optional doubles used for the RAAT settings and
    /// the volume limits.
    /// </summary>
    void AudioDeviceSetup.SetResyncDelay(double value, ResultCallback cb_result)
    {
        Post((ClientContext clientcx) =>
            {
                using (MemoryStream msg = new MemoryStream())
                {
                    // A plain double is written, so this call cannot clear the delay to "no
                    // value". That matches the plain double Populate reads at local id 28. The
                    // request goes out as method 259.
                    RemotingUtils.WriteDouble(value, msg);
                    _cx.CallMethod(_oid, 259, msg.ToArray(), new ResultCallback<byte[]>((Result<byte[]> result) =>
                    {
                        if (cb_result != null)
                            clientcx.Post(() => cb_result(new Result(result)));
                    }));
                }
            });
    }

    void AudioDeviceSetup.AirPlay_SetIsCompatMode(bool value, ResultCallback cb_result)
    {
        Post((ClientContext clientcx) =>
            {
                using (MemoryStream msg = new MemoryStream())
                {
                    // The request goes out as method 260 and is mirrored back at local id 30.
                    RemotingUtils.WriteBoolean(value, msg);
                    _cx.CallMethod(_oid, 260, msg.ToArray(), new ResultCallback<byte[]>((Result<byte[]> result) =>
                    {
                        if (cb_result != null)
                            clientcx.Post(() => cb_result(new Result(result)));
                    }));
                }
            });
    }

    /// <summary>
    /// The string is sent as given. This code does not check it against the values listed in
    /// Squeezebox_SupportedNowPlayingDisplayValues.
    /// </summary>
    void AudioDeviceSetup.Squeezebox_SetNowPlayingDisplay(string value, ResultCallback cb_result)
    {
        Post((ClientContext clientcx) =>
            {
                using (MemoryStream msg = new MemoryStream())
                {
                    RemotingUtils.WriteString(value, msg);
                    _cx.CallMethod(_oid, 261, msg.ToArray(), new ResultCallback<byte[]>((Result<byte[]> result) =>
                    {
                        if (cb_result != null)
                            clientcx.Post(() => cb_result(new Result(result)));
                    }));
                }
            });
    }

    void AudioDeviceSetup.Squeezebox_SetNowPlayingDisplay2(string value, ResultCallback cb_result)
    {
        Post((ClientContext clientcx) =>
            {
                using (MemoryStream msg = new MemoryStream())
                {
                    // This works like Squeezebox_SetNowPlayingDisplay but uses method 262, and the
                    // value is mirrored at local id 36. A null string is handed to WriteString
                    // unchanged.
                    RemotingUtils.WriteString(value, msg);
                    _cx.CallMethod(_oid, 262, msg.ToArray(), new ResultCallback<byte[]>((Result<byte[]> result) =>
                    {
                        if (cb_result != null)
                            clientcx.Post(() => cb_result(new Result(result)));
                    }));
                }
            });
    }

    void AudioDeviceSetup.Squeezebox_SetInactiveDisplay(string value, ResultCallback cb_result)
    {
        Post((ClientContext clientcx) =>
            {
                using (MemoryStream msg = new MemoryStream())
                {
                    // The request goes out as method 263 and is mirrored at local id 39. The
                    // string is not checked against Squeezebox_SupportedInactiveDisplayValues
                    // here.
                    RemotingUtils.WriteString(value, msg);
                    _cx.CallMethod(_oid, 263, msg.ToArray(), new ResultCallback<byte[]>((Result<byte[]> result) =>
                    {
                        if (cb_result != null)
                            clientcx.Post(() => cb_result(new Result(result)));
                    }));
                }
            });
    }

    void AudioDeviceSetup.Squeezebox_SetTimeZone(string value, ResultCallback cb_result)
    {
        Post((ClientContext clientcx) =>
            {
                using (MemoryStream msg = new MemoryStream())
                {
                    // The request goes out as method 264. The zone may be any string, and this
                    // code does not check it against Squeezebox_SupportedTimeZoneValues.
                    RemotingUtils.WriteString(value, msg);
                    _cx.CallMethod(_oid, 264, msg.ToArray(), new ResultCallback<byte[]>((Result<byte[]> result) =>
                    {
                        if (cb_result != null)
                            clientcx.Post(() => cb_result(new Result(result)));
                    }));
                }
            });
    }

    void AudioDeviceSetup.Squeezebox_SetUse24HourClock(bool value, ResultCallback cb_result)
    {
        Post((ClientContext clientcx) =>
            {
                using (MemoryStream msg = new MemoryStream())
                {
                    // The request goes out as method 265 and is mirrored at local id 44.
                    RemotingUtils.WriteBoolean(value, msg);
                    _cx.CallMethod(_oid, 265, msg.ToArray(), new ResultCallback<byte[]>((Result<byte[]> result) =>
                    {
                        if (cb_result != null)
                            clientcx.Post(() => cb_result(new Result(result)));
                    }));
                }
            });
    }

    void AudioDeviceSetup.Squeezebox_SetUseFlacCompression(bool value, ResultCallback cb_result)
    {
        Post((ClientContext clientcx) =>
            {
                using (MemoryStream msg = new MemoryStream())
                {
                    // The request goes out as method 266 and is mirrored at local id 46.
                    RemotingUtils.WriteBoolean(value, msg);
                    _cx.CallMethod(_oid, 266, msg.ToArray(), new ResultCallback<byte[]>((Result<byte[]> result) =>
                    {
                        if (cb_result != null)
                            clientcx.Post(() => cb_result(new Result(result)));
                    }));
                }
            });
    }

    void AudioDeviceSetup.Squeezebox_SetBrightness(int value, ResultCallback cb_result)
    {
        Post((ClientContext clientcx) =>
            {
                using (MemoryStream msg = new MemoryStream())
                {
                    // A plain int goes out as method 267, matching the plain int read at local id
                    // 48. Brightness has no null form.
                    RemotingUtils.WriteInteger(value, msg);
                    _cx.CallMethod(_oid, 267, msg.ToArray(), new ResultCallback<byte[]>((Result<byte[]> result) =>
                    {
                        if (cb_result != null)
                            clientcx.Post(() => cb_result(new Result(result)));
                    }));
                }
            });
    }

    void AudioDeviceSetup.Telnorex_SetBufferSize(int? value, ResultCallback cb_result)
    {
        Post((ClientContext clientcx) =>
            {
                using (MemoryStream msg = new MemoryStream())
                {
                    // The request goes out as method 268 and is mirrored at local id 51. A null
                    // value goes out as an absent optional integer.
                    RemotingUtils.WriteOptionalInteger(value, msg);
                    _cx.CallMethod(_oid, 268, msg.ToArray(), new ResultCallback<byte[]>((Result<byte[]> result) =>
                    {
                        if (cb_result != null)
                            clientcx.Post(() => cb_result(new Result(result)));
                    }));
                }
            });
    }

    void AudioDeviceSetup.RAAT_SetClockMasterPriority(int? value, ResultCallback cb_result)
    {
        Post((ClientContext clientcx) =>
            {
                using (MemoryStream msg = new MemoryStream())
                {
                    // The request goes out as method 269 and is mirrored at local id 53.
                    RemotingUtils.WriteOptionalInteger(value, msg);
                    _cx.CallMethod(_oid, 269, msg.ToArray(), new ResultCallback<byte[]>((Result<byte[]> result) =>
                    {
                        if (cb_result != null)
                            clientcx.Post(() => cb_result(new Result(result)));
                    }));
                }
            });
    }

    void AudioDeviceSetup.RAAT_SetSyncAdjustment(double? value, ResultCallback cb_result)
    {
        Post((ClientContext clientcx) =>
            {
                using (MemoryStream msg = new MemoryStream())
                {
                    // The request goes out as method 270. A null value is sent as an absent
                    // optional double, the form ReadOptionalDouble decodes at local id 55.
                    RemotingUtils.WriteOptionalDouble(value, msg);
                    _cx.CallMethod(_oid, 270, msg.ToArray(), new ResultCallback<byte[]>((Result<byte[]> result) =>
                    {
                        if (cb_result != null)
                            clientcx.Post(() => cb_result(new Result(result)));
                    }));
                }
            });
    }

    void AudioDeviceSetup.RAAT_SetForceMaxVolume(bool value, ResultCallback cb_result)
    {
        Post((ClientContext clientcx) =>
            {
                using (MemoryStream msg = new MemoryStream())
                {
                    // Methods 271 to 275 each send one boolean. Their values are mirrored back at
                    // local ids 57, 59, 61, 63 and 65, in that order.
                    RemotingUtils.WriteBoolean(value, msg);
                    _cx.CallMethod(_oid, 271, msg.ToArray(), new ResultCallback<byte[]>((Result<byte[]> result) =>
                    {
                        if (cb_result != null)
                            clientcx.Post(() => cb_result(new Result(result)));
                    }));
                }
            });
    }

    void AudioDeviceSetup.RAAT_SetDisableMQADeviceSupport(bool value, ResultCallback cb_result)
    {
        Post((ClientContext clientcx) =>
            {
                using (MemoryStream msg = new MemoryStream())
                {
                    // This boolean goes out as method 272 and is mirrored at local id 59.
                    RemotingUtils.WriteBoolean(value, msg);
                    _cx.CallMethod(_oid, 272, msg.ToArray(), new ResultCallback<byte[]>((Result<byte[]> result) =>
                    {
                        if (cb_result != null)
                            clientcx.Post(() => cb_result(new Result(result)));
                    }));
                }
            });
    }

    void AudioDeviceSetup.RAAT_SetIntegerMode(bool value, ResultCallback cb_result)
    {
        Post((ClientContext clientcx) =>
            {
                using (MemoryStream msg = new MemoryStream())
                {
                    // This boolean goes out as method 273 and is mirrored at local id 61.
                    RemotingUtils.WriteBoolean(value, msg);
                    _cx.CallMethod(_oid, 273, msg.ToArray(), new ResultCallback<byte[]>((Result<byte[]> result) =>
                    {
                        if (cb_result != null)
                            clientcx.Post(() => cb_result(new Result(result)));
                    }));
                }
            });
    }

    void AudioDeviceSetup.RAAT_SetNastyFormatProbe(bool value, ResultCallback cb_result)
    {
        Post((ClientContext clientcx) =>
            {
                using (MemoryStream msg = new MemoryStream())
                {
                    // This boolean goes out as method 274 and is mirrored at local id 63.
                    RemotingUtils.WriteBoolean(value, msg);
                    _cx.CallMethod(_oid, 274, msg.ToArray(), new ResultCallback<byte[]>((Result<byte[]> result) =>
                    {
                        if (cb_result != null)
                            clientcx.Post(() => cb_result(new Result(result)));
                    }));
                }
            });
    }

    void AudioDeviceSetup.RAAT_SetEventDrivenMode(bool value, ResultCallback cb_result)
    {
        Post((ClientContext clientcx) =>
            {
                using (MemoryStream msg = new MemoryStream())
                {
                    // This boolean goes out as method 275 and is mirrored at local id 65.
                    RemotingUtils.WriteBoolean(value, msg);
                    _cx.CallMethod(_oid, 275, msg.ToArray(), new ResultCallback<byte[]>((Result<byte[]> result) =>
                    {
                        if (cb_result != null)
                            clientcx.Post(() => cb_result(new Result(result)));
                    }));
                }
            });
    }

    void AudioDeviceSetup.RAAT_SetBufferSize(double? value, ResultCallback cb_result)
    {
        Post((ClientContext clientcx) =>
            {
                using (MemoryStream msg = new MemoryStream())
                {
                    // An optional double goes out as method 276. It matches the list of allowed
                    // double sizes at local id 67 and the value at id 68.
                    RemotingUtils.WriteOptionalDouble(value, msg);
                    _cx.CallMethod(_oid, 276, msg.ToArray(), new ResultCallback<byte[]>((Result<byte[]> result) =>
                    {
                        if (cb_result != null)
                            clientcx.Post(() => cb_result(new Result(result)));
                    }));
                }
            });
    }

    void AudioDeviceSetup.RAAT_SetUseMaxBufferSize(bool value, ResultCallback cb_result)
    {
        Post((ClientContext clientcx) =>
            {
                using (MemoryStream msg = new MemoryStream())
                {
                    // Methods 277 and 278 each send one boolean. Their values are mirrored at
                    // local ids 70 and 72.
                    RemotingUtils.WriteBoolean(value, msg);
                    _cx.CallMethod(_oid, 277, msg.ToArray(), new ResultCallback<byte[]>((Result<byte[]> result) =>
                    {
                        if (cb_result != null)
                            clientcx.Post(() => cb_result(new Result(result)));
                    }));
                }
            });
    }

    void AudioDeviceSetup.RAAT_SetUsePowerOfTwoBufferSize(bool value, ResultCallback cb_result)
    {
        Post((ClientContext clientcx) =>
            {
                using (MemoryStream msg = new MemoryStream())
                {
                    RemotingUtils.WriteBoolean(value, msg);
                    _cx.CallMethod(_oid, 278, msg.ToArray(), new ResultCallback<byte[]>((Result<byte[]> result) =>
                    {
                        if (cb_result != null)
                            clientcx.Post(() => cb_result(new Result(result)));
                    }));
                }
            });
    }

    /// <summary>
    /// value must not be null. Its Count is read inside the posted work, so a null value fails
    /// there, and cb_result is not called from this code.
    /// </summary>
    void AudioDeviceSetup.SetExternalSourceControls(IList<ExternalSourceControl> value, ResultCallback cb_result)
    {
        Post((ClientContext clientcx) =>
            {
                using (MemoryStream msg = new MemoryStream())
                {
                    // A length slot is reserved first and back-filled by EndLengthPrefix once all
                    // items are written. The reader can then skip the whole list without decoding
                    // it. An empty list still sends a zero count.
                    int size_pos = RemotingUtils.BeginLengthPrefix(msg);
                    // Example: for three controls, the body holds the count 3 followed by three
                    // object references, all inside the length prefix.
                    RemotingUtils.WriteInteger(value.Count, msg);
                    // Items are sent in the list's own order, each one as an object reference.
                    foreach(var v in value)
                    {
                        _cx.PutObject(v, msg);
                    }
                    RemotingUtils.EndLengthPrefix(msg, size_pos);
                    // The request goes out as method 279. The list comes back as a new object at
                    // local id 74 in a later block.
                    _cx.CallMethod(_oid, 279, msg.ToArray(), new ResultCallback<byte[]>((Result<byte[]> result) =>
                    {
                        if (cb_result != null)
                            clientcx.Post(() => cb_result(new Result(result)));
                    }));
                }
            });
    }

    /// <summary>
    /// This is not checked against SupportedOutputChannels; any string is forwarded to the server.
    /// </summary>
    void AudioDeviceSetup.SetOutputChannels(string value, ResultCallback cb_result)
    {
        Post((ClientContext clientcx) =>
            {
                using (MemoryStream msg = new MemoryStream())
                {
                    // The request goes out as method 280 and is mirrored at local id 77.
                    RemotingUtils.WriteString(value, msg);
                    _cx.CallMethod(_oid, 280, msg.ToArray(), new ResultCallback<byte[]>((Result<byte[]> result) =>
                    {
                        if (cb_result != null)
                            clientcx.Post(() => cb_result(new Result(result)));
                    }));
                }
            });
    }

    void AudioDeviceSetup.SetSwapRearAndSurroundChannels(bool value, ResultCallback cb_result)
    {
        Post((ClientContext clientcx) =>
            {
                using (MemoryStream msg = new MemoryStream())
                {
                    // The request goes out as method 281 and is mirrored at local id 79.
                    RemotingUtils.WriteBoolean(value, msg);
                    _cx.CallMethod(_oid, 281, msg.ToArray(), new ResultCallback<byte[]>((Result<byte[]> result) =>
                    {
                        if (cb_result != null)
                            clientcx.Post(() => cb_result(new Result(result)));
                    }));
                }
            });
    }

    void AudioDeviceSetup.SetEnableStereoChannelMapping(bool value, ResultCallback cb_result)
    {
        Post((ClientContext clientcx) =>
            {
                using (MemoryStream msg = new MemoryStream())
                {
                    // The request goes out as method 282 and is mirrored at local id 81.
                    RemotingUtils.WriteBoolean(value, msg);
                    _cx.CallMethod(_oid, 282, msg.ToArray(), new ResultCallback<byte[]>((Result<byte[]> result) =>
                    {
                        if (cb_result != null)
                            clientcx.Post(() => cb_result(new Result(result)));
                    }));
                }
            });
    }

    void AudioDeviceSetup.SetOutputMixing(string value, ResultCallback cb_result)
    {
        Post((ClientContext clientcx) =>
            {
                using (MemoryStream msg = new MemoryStream())
                {
                    // The request goes out as method 283 and is mirrored at local id 84. The
                    // string is not checked against SupportedOutputMixing.
                    RemotingUtils.WriteString(value, msg);
                    _cx.CallMethod(_oid, 283, msg.ToArray(), new ResultCallback<byte[]>((Result<byte[]> result) =>
                    {
                        if (cb_result != null)
                            clientcx.Post(() => cb_result(new Result(result)));
                    }));
                }
            });
    }

    void AudioDeviceSetup.SetMQACapabilities(string value, ResultCallback cb_result)
    {
        Post((ClientContext clientcx) =>
            {
                using (MemoryStream msg = new MemoryStream())
                {
                    // The request goes out as method 284 and is mirrored at local id 86. The
                    // string is not checked against SupportedMQACapabilities.
                    RemotingUtils.WriteString(value, msg);
                    _cx.CallMethod(_oid, 284, msg.ToArray(), new ResultCallback<byte[]>((Result<byte[]> result) =>
                    {
                        if (cb_result != null)
                            clientcx.Post(() => cb_result(new Result(result)));
                    }));
                }
            });
    }

    void AudioDeviceSetup.SetEnableMQACoreDecoder(bool value, ResultCallback cb_result)
    {
        Post((ClientContext clientcx) =>
            {
                using (MemoryStream msg = new MemoryStream())
                {
                    // The request goes out as method 285, the highest method id in this class, and
                    // is mirrored at local id 89.
                    RemotingUtils.WriteBoolean(value, msg);
                    _cx.CallMethod(_oid, 285, msg.ToArray(), new ResultCallback<byte[]>((Result<byte[]> result) =>
                    {
                        if (cb_result != null)
                            clientcx.Post(() => cb_result(new Result(result)));
                    }));
                }
            });
    }

    /// <summary>
    /// Every getter reads its field through Read on the shared-object base, so it sees the state
    /// left by the last completed Populate.
    /// </summary>
    AudioDevice Zalsabex.Broker.Api.AudioDeviceSetup.Device
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_AudioDeviceSetup_device);
        }
    }

    bool Zalsabex.Broker.Api.AudioDeviceSetup.HasUnsavedChanges
    {
        get
        {
            // This reflects the last block only. Calling a setter does not change it, because
            // setters write no fields.
            return Read(self => self._backing__Eldelin_Broker_Api_AudioDeviceSetup_hasunsavedchanges);
        }
    }

    bool Zalsabex.Broker.Api.AudioDeviceSetup.SupportsProduct
    {
        get
        {
            // Support flags reset to false, so a reset block that omits local id 3 reports product
            // selection as unsupported.
            return Read(self => self._backing__Eldelin_Broker_Api_AudioDeviceSetup_supportsproduct);
        }
    }

    Product Zalsabex.Broker.Api.AudioDeviceSetup.Product
    {
        get
        {
            // This is null until local id 4 arrives, and null again after any reset block that
            // omits it.
            return Read(self => self._backing__Eldelin_Broker_Api_AudioDeviceSetup_product);
        }
    }

    bool Zalsabex.Broker.Api.AudioDeviceSetup.SupportsBridgedProduct
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_AudioDeviceSetup_supportsbridgedproduct);
        }
    }

    Product Zalsabex.Broker.Api.AudioDeviceSetup.BridgedProduct
    {
        get
        {
            // This is null until local id 6 arrives, and null again after a reset block without
            // it.
            return Read(self => self._backing__Eldelin_Broker_Api_AudioDeviceSetup_bridgedproduct);
        }
    }

    bool Zalsabex.Broker.Api.AudioDeviceSetup.SupportsIsPrivate
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_AudioDeviceSetup_supportsisprivate);
        }
    }

    bool Zalsabex.Broker.Api.AudioDeviceSetup.IsPrivate
    {
        get
        {
            // This returns false after a reset block without local id 8, the same as a server-sent
            // false.
            return Read(self => self._backing__Eldelin_Broker_Api_AudioDeviceSetup_isprivate);
        }
    }

    bool Zalsabex.Broker.Api.AudioDeviceSetup.SupportsExclusiveMode
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_AudioDeviceSetup_supportsexclusivemode);
        }
    }

    bool Zalsabex.Broker.Api.AudioDeviceSetup.AlwaysExclusiveMode
    {
        get
        {
            // No setter in this class sends this value, so it changes only through a block
            // carrying local id 10.
            return Read(self => self._backing__Eldelin_Broker_Api_AudioDeviceSetup_alwaysexclusivemode);
        }
    }

    bool Zalsabex.Broker.Api.AudioDeviceSetup.ExclusiveMode
    {
        get
        {
            // This returns false after a reset block without local id 11. A SetExclusiveMode call
            // shows here only after the server answers with a block.
            return Read(self => self._backing__Eldelin_Broker_Api_AudioDeviceSetup_exclusivemode);
        }
    }

    bool Zalsabex.Broker.Api.AudioDeviceSetup.SupportsDsdStrategy
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_AudioDeviceSetup_supportsdsdstrategy);
        }
    }

    DataList<DsdStrategy> Zalsabex.Broker.Api.AudioDeviceSetup.SupportedDsdStrategies
    {
        get
        {
            // This is null, not an empty list, before local id 13 arrives and after a reset block
            // that omits it.
            return Read(self => self._backing__Eldelin_Broker_Api_AudioDeviceSetup_supporteddsdstrategies);
        }
    }

    DsdStrategy Zalsabex.Broker.Api.AudioDeviceSetup.DsdStrategy
    {
        get
        {
            // After a reset, this returns the enum's zero value, because Reset assigns
            // default(DsdStrategy).
            return Read(self => self._backing__Eldelin_Broker_Api_AudioDeviceSetup_dsdstrategy);
        }
    }

    bool Zalsabex.Broker.Api.AudioDeviceSetup.SupportsVolumeControl
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_AudioDeviceSetup_supportsvolumecontrol);
        }
    }

    DataList<AudioDeviceVolumeControl> Zalsabex.Broker.Api.AudioDeviceSetup.SupportedVolumeControls
    {
        get
        {
            // This is null after a reset block without local id 16.
            return Read(self => self._backing__Eldelin_Broker_Api_AudioDeviceSetup_supportedvolumecontrols);
        }
    }

    AudioDeviceVolumeControl Zalsabex.Broker.Api.AudioDeviceSetup.VolumeControl
    {
        get
        {
            // This returns the reference resolved at local id 17, or null after a reset block that
            // did not carry it.
            return Read(self => self._backing__Eldelin_Broker_Api_AudioDeviceSetup_volumecontrol);
        }
    }

    bool Zalsabex.Broker.Api.AudioDeviceSetup.SupportsMaxSampleRateMultiplier
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_AudioDeviceSetup_supportsmaxsampleratemultiplier);
        }
    }

    DataList<int> Zalsabex.Broker.Api.AudioDeviceSetup.SupportedMaxSampleRateMultipliers
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_AudioDeviceSetup_supportedmaxsampleratemultipliers);
        }
    }

    int? Zalsabex.Broker.Api.AudioDeviceSetup.MaxSampleRateMultiplier
    {
        get
        {
            // This is null both when the server sent no value and when a reset block omitted local
            // id 20.
            return Read(self => self._backing__Eldelin_Broker_Api_AudioDeviceSetup_maxsampleratemultiplier);
        }
    }

    bool Zalsabex.Broker.Api.AudioDeviceSetup.SupportsMaxDsdSampleRateMultiplier
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_AudioDeviceSetup_supportsmaxdsdsampleratemultiplier);
        }
    }

    DataList<int> Zalsabex.Broker.Api.AudioDeviceSetup.SupportedMaxDsdSampleRateMultipliers
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_AudioDeviceSetup_supportedmaxdsdsampleratemultipliers);
        }
    }

    int? Zalsabex.Broker.Api.AudioDeviceSetup.MaxDsdSampleRateMultiplier
    {
        get
        {
            // This is null both when the server sent no value and when a reset block omitted local
            // id 23.
            return Read(self => self._backing__Eldelin_Broker_Api_AudioDeviceSetup_maxdsdsampleratemultiplier);
        }
    }

    bool Zalsabex.Broker.Api.AudioDeviceSetup.SupportsMaxBitsPerSample
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_AudioDeviceSetup_supportsmaxbitspersample);
        }
    }

    DataList<int> Zalsabex.Broker.Api.AudioDeviceSetup.SupportedMaxBitsPerSample
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_AudioDeviceSetup_supportedmaxbitspersample);
        }
    }

    int? Zalsabex.Broker.Api.AudioDeviceSetup.MaxBitsPerSample
    {
        get
        {
            // This is null both when the server sent no value and when a reset block omitted local
            // id 26.
            return Read(self => self._backing__Eldelin_Broker_Api_AudioDeviceSetup_maxbitspersample);
        }
    }

    bool Zalsabex.Broker.Api.AudioDeviceSetup.SupportsResyncDelay
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_AudioDeviceSetup_supportsresyncdelay);
        }
    }

    double Zalsabex.Broker.Api.AudioDeviceSetup.ResyncDelay
    {
        get
        {
            // This returns 0.0 after a reset block without local id 28, the same as a server-sent
            // zero.
            return Read(self => self._backing__Eldelin_Broker_Api_AudioDeviceSetup_resyncdelay);
        }
    }

    bool Zalsabex.Broker.Api.AudioDeviceSetup.AirPlay_SupportsCompatMode
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_AudioDeviceSetup_airplay_supportscompatmode);
        }
    }

    bool Zalsabex.Broker.Api.AudioDeviceSetup.AirPlay_IsCompatMode
    {
        get
        {
            // This returns false after a reset block without local id 30.
            return Read(self => self._backing__Eldelin_Broker_Api_AudioDeviceSetup_airplay_iscompatmode);
        }
    }

    bool Zalsabex.Broker.Api.AudioDeviceSetup.Squeezebox_SupportsNowPlayingDisplay
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_AudioDeviceSetup_squeezebox_supportsnowplayingdisplay);
        }
    }

    DataList<string> Zalsabex.Broker.Api.AudioDeviceSetup.Squeezebox_SupportedNowPlayingDisplayValues
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_AudioDeviceSetup_squeezebox_supportednowplayingdisplayvalues);
        }
    }

    string Zalsabex.Broker.Api.AudioDeviceSetup.Squeezebox_NowPlayingDisplay
    {
        get
        {
            // This is null after a reset block without local id 33. Otherwise it returns the
            // string ReadString produced.
            return Read(self => self._backing__Eldelin_Broker_Api_AudioDeviceSetup_squeezebox_nowplayingdisplay);
        }
    }

    bool Zalsabex.Broker.Api.AudioDeviceSetup.Squeezebox_SupportsNowPlayingDisplay2
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_AudioDeviceSetup_squeezebox_supportsnowplayingdisplay2);
        }
    }

    DataList<string> Zalsabex.Broker.Api.AudioDeviceSetup.Squeezebox_SupportedNowPlayingDisplay2Values
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_AudioDeviceSetup_squeezebox_supportednowplayingdisplay2values);
        }
    }

    string Zalsabex.Broker.Api.AudioDeviceSetup.Squeezebox_NowPlayingDisplay2
    {
        get
        {
            // This is null after a reset block without local id 36.
            return Read(self => self._backing__Eldelin_Broker_Api_AudioDeviceSetup_squeezebox_nowplayingdisplay2);
        }
    }

    bool Zalsabex.Broker.Api.AudioDeviceSetup.Squeezebox_SupportsInactiveDisplay
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_AudioDeviceSetup_squeezebox_supportsinactivedisplay);
        }
    }

    DataList<string> Zalsabex.Broker.Api.AudioDeviceSetup.Squeezebox_SupportedInactiveDisplayValues
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_AudioDeviceSetup_squeezebox_supportedinactivedisplayvalues);
        }
    }

    string Zalsabex.Broker.Api.AudioDeviceSetup.Squeezebox_InactiveDisplay
    {
        get
        {
            // This is null after a reset block without local id 39.
            return Read(self => self._backing__Eldelin_Broker_Api_AudioDeviceSetup_squeezebox_inactivedisplay);
        }
    }

    bool Zalsabex.Broker.Api.AudioDeviceSetup.Squeezebox_SupportsTimeZone
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_AudioDeviceSetup_squeezebox_supportstimezone);
        }
    }

    DataList<string> Zalsabex.Broker.Api.AudioDeviceSetup.Squeezebox_SupportedTimeZoneValues
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_AudioDeviceSetup_squeezebox_supportedtimezonevalues);
        }
    }

    string Zalsabex.Broker.Api.AudioDeviceSetup.Squeezebox_TimeZone
    {
        get
        {
            // Populate stores whatever ReadString yields at local id 42, without checking it
            // against Squeezebox_SupportedTimeZoneValues.
            return Read(self => self._backing__Eldelin_Broker_Api_AudioDeviceSetup_squeezebox_timezone);
        }
    }

    bool Zalsabex.Broker.Api.AudioDeviceSetup.Squeezebox_SupportsUse24HourClock
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_AudioDeviceSetup_squeezebox_supportsuse24hourclock);
        }
    }

    bool Zalsabex.Broker.Api.AudioDeviceSetup.Squeezebox_Use24HourClock
    {
        get
        {
            // This returns false after a reset block without local id 44.
            return Read(self => self._backing__Eldelin_Broker_Api_AudioDeviceSetup_squeezebox_use24hourclock);
        }
    }

    bool Zalsabex.Broker.Api.AudioDeviceSetup.Squeezebox_SupportsUseFlacCompression
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_AudioDeviceSetup_squeezebox_supportsuseflaccompression);
        }
    }

    bool Zalsabex.Broker.Api.AudioDeviceSetup.Squeezebox_UseFlacCompression
    {
        get
        {
            // This returns false after a reset block without local id 46.
            return Read(self => self._backing__Eldelin_Broker_Api_AudioDeviceSetup_squeezebox_useflaccompression);
        }
    }

    bool Zalsabex.Broker.Api.AudioDeviceSetup.Squeezebox_SupportsBrightness
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_AudioDeviceSetup_squeezebox_supportsbrightness);
        }
    }

    int Zalsabex.Broker.Api.AudioDeviceSetup.Squeezebox_Brightness
    {
        get
        {
            // This is a plain int that reads 0 after a reset block without local id 48.
            return Read(self => self._backing__Eldelin_Broker_Api_AudioDeviceSetup_squeezebox_brightness);
        }
    }

    bool Zalsabex.Broker.Api.AudioDeviceSetup.Telnorex_SupportsBufferSize
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_AudioDeviceSetup_telnorex_supportsbuffersize);
        }
    }

    DataList<int> Zalsabex.Broker.Api.AudioDeviceSetup.Telnorex_SupportedBufferSizes
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_AudioDeviceSetup_telnorex_supportedbuffersizes);
        }
    }

    int? Zalsabex.Broker.Api.AudioDeviceSetup.Telnorex_BufferSize
    {
        get
        {
            // This is null after a reset block without local id 51, or when the server sent no
            // value.
            return Read(self => self._backing__Eldelin_Broker_Api_AudioDeviceSetup_telnorex_buffersize);
        }
    }

    bool Zalsabex.Broker.Api.AudioDeviceSetup.RAAT_SupportsClockMasterPriority
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_AudioDeviceSetup_raat_supportsclockmasterpriority);
        }
    }

    int? Zalsabex.Broker.Api.AudioDeviceSetup.RAAT_ClockMasterPriority
    {
        get
        {
            // This is null after a reset block without local id 53, or when the server sent no
            // value.
            return Read(self => self._backing__Eldelin_Broker_Api_AudioDeviceSetup_raat_clockmasterpriority);
        }
    }

    bool Zalsabex.Broker.Api.AudioDeviceSetup.RAAT_SupportsSyncAdjustment
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_AudioDeviceSetup_raat_supportssyncadjustment);
        }
    }

    double? Zalsabex.Broker.Api.AudioDeviceSetup.RAAT_SyncAdjustment
    {
        get
        {
            // This is null after a reset block without local id 55, which is a different state
            // from a sent 0.0.
            return Read(self => self._backing__Eldelin_Broker_Api_AudioDeviceSetup_raat_syncadjustment);
        }
    }

    bool Zalsabex.Broker.Api.AudioDeviceSetup.RAAT_SupportsForceMaxVolume
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_AudioDeviceSetup_raat_supportsforcemaxvolume);
        }
    }

    bool Zalsabex.Broker.Api.AudioDeviceSetup.RAAT_ForceMaxVolume
    {
        get
        {
            // This returns false after a reset block without local id 57.
            return Read(self => self._backing__Eldelin_Broker_Api_AudioDeviceSetup_raat_forcemaxvolume);
        }
    }

    bool Zalsabex.Broker.Api.AudioDeviceSetup.RAAT_SupportsDisableMQADeviceSupport
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_AudioDeviceSetup_raat_supportsdisablemqadevicesupport);
        }
    }

    bool Zalsabex.Broker.Api.AudioDeviceSetup.RAAT_DisableMQADeviceSupport
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_AudioDeviceSetup_raat_disablemqadevicesupport);
        }
    }

    bool Zalsabex.Broker.Api.AudioDeviceSetup.RAAT_SupportsIntegerMode
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_AudioDeviceSetup_raat_supportsintegermode);
        }
    }

    bool Zalsabex.Broker.Api.AudioDeviceSetup.RAAT_IntegerMode
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_AudioDeviceSetup_raat_integermode);
        }
    }

    bool Zalsabex.Broker.Api.AudioDeviceSetup.RAAT_SupportsNastyFormatProbe
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_AudioDeviceSetup_raat_supportsnastyformatprobe);
        }
    }

    bool Zalsabex.Broker.Api.AudioDeviceSetup.RAAT_NastyFormatProbe
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_AudioDeviceSetup_raat_nastyformatprobe);
        }
    }

    bool Zalsabex.Broker.Api.AudioDeviceSetup.RAAT_SupportsEventDrivenMode
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_AudioDeviceSetup_raat_supportseventdrivenmode);
        }
    }

    bool Zalsabex.Broker.Api.AudioDeviceSetup.RAAT_EventDrivenMode
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_AudioDeviceSetup_raat_eventdrivenmode);
        }
    }

    bool Zalsabex.Broker.Api.AudioDeviceSetup.RAAT_SupportsBufferSize
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_AudioDeviceSetup_raat_supportsbuffersize);
        }
    }

    DataList<double> Zalsabex.Broker.Api.AudioDeviceSetup.RAAT_SupportedBufferSizes
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_AudioDeviceSetup_raat_supportedbuffersizes);
        }
    }

    double? Zalsabex.Broker.Api.AudioDeviceSetup.RAAT_BufferSize
    {
        get
        {
            // This is null after a reset block without local id 68, or when the server sent no
            // value.
            return Read(self => self._backing__Eldelin_Broker_Api_AudioDeviceSetup_raat_buffersize);
        }
    }

    bool Zalsabex.Broker.Api.AudioDeviceSetup.RAAT_SupportsUseMaxBufferSize
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_AudioDeviceSetup_raat_supportsusemaxbuffersize);
        }
    }

    bool Zalsabex.Broker.Api.AudioDeviceSetup.RAAT_UseMaxBufferSize
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_AudioDeviceSetup_raat_usemaxbuffersize);
        }
    }

    bool Zalsabex.Broker.Api.AudioDeviceSetup.RAAT_SupportsUsePowerOfTwoBufferSize
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_AudioDeviceSetup_raat_supportsusepoweroftwobuffersize);
        }
    }

    bool Zalsabex.Broker.Api.AudioDeviceSetup.RAAT_UsePowerOfTwoBufferSize
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_AudioDeviceSetup_raat_usepoweroftwobuffersize);
        }
    }

    bool Zalsabex.Broker.Api.AudioDeviceSetup.SupportsExternalSourceControls
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_AudioDeviceSetup_supportsexternalsourcecontrols);
        }
    }

    DataList<ExternalSourceControl> Zalsabex.Broker.Api.AudioDeviceSetup.ExternalSourceControls
    {
        get
        {
            // This is null rather than empty after a reset block without local id 74.
            return Read(self => self._backing__Eldelin_Broker_Api_AudioDeviceSetup_externalsourcecontrols);
        }
    }

    bool Zalsabex.Broker.Api.AudioDeviceSetup.SupportsOutputChannels
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_AudioDeviceSetup_supportsoutputchannels);
        }
    }

    DataList<string> Zalsabex.Broker.Api.AudioDeviceSetup.SupportedOutputChannels
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_AudioDeviceSetup_supportedoutputchannels);
        }
    }

    string Zalsabex.Broker.Api.AudioDeviceSetup.OutputChannels
    {
        get
        {
            // This is null after a reset block without local id 77.
            return Read(self => self._backing__Eldelin_Broker_Api_AudioDeviceSetup_outputchannels);
        }
    }

    bool Zalsabex.Broker.Api.AudioDeviceSetup.SupportsSwapRearAndSurroundChannels
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_AudioDeviceSetup_supportsswaprearandsurroundchannels);
        }
    }

    bool Zalsabex.Broker.Api.AudioDeviceSetup.SwapRearAndSurroundChannels
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_AudioDeviceSetup_swaprearandsurroundchannels);
        }
    }

    bool Zalsabex.Broker.Api.AudioDeviceSetup.SupportsEnableStereoChannelMapping
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_AudioDeviceSetup_supportsenablestereochannelmapping);
        }
    }

    bool Zalsabex.Broker.Api.AudioDeviceSetup.EnableStereoChannelMapping
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_AudioDeviceSetup_enablestereochannelmapping);
        }
    }

    bool Zalsabex.Broker.Api.AudioDeviceSetup.SupportsOutputMixing
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_AudioDeviceSetup_supportsoutputmixing);
        }
    }

    DataList<string> Zalsabex.Broker.Api.AudioDeviceSetup.SupportedOutputMixing
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_AudioDeviceSetup_supportedoutputmixing);
        }
    }

    string Zalsabex.Broker.Api.AudioDeviceSetup.OutputMixing
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_AudioDeviceSetup_outputmixing);
        }
    }

    bool Zalsabex.Broker.Api.AudioDeviceSetup.SupportsMQACapabilities
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_AudioDeviceSetup_supportsmqacapabilities);
        }
    }

    string Zalsabex.Broker.Api.AudioDeviceSetup.MQACapabilities
    {
        get
        {
            // This is null after a reset block without local id 86.
            return Read(self => self._backing__Eldelin_Broker_Api_AudioDeviceSetup_mqacapabilities);
        }
    }

    DataList<string> Zalsabex.Broker.Api.AudioDeviceSetup.SupportedMQACapabilities
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_AudioDeviceSetup_supportedmqacapabilities);
        }
    }

    bool Zalsabex.Broker.Api.AudioDeviceSetup.SupportsEnableMQACoreDecoder
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_AudioDeviceSetup_supportsenablemqacoredecoder);
        }
    }

    bool Zalsabex.Broker.Api.AudioDeviceSetup.EnableMQACoreDecoder
    {
        get
        {
            // This returns false after a reset block without local id 89.
            return Read(self => self._backing__Eldelin_Broker_Api_AudioDeviceSetup_enablemqacoredecoder);
        }
    }

    bool Zalsabex.Broker.Api.AudioDeviceSetup.SupportsAutoSleepSeconds
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_AudioDeviceSetup_supportsautosleepseconds);
        }
    }

    DataList<int> Zalsabex.Broker.Api.AudioDeviceSetup.SupportedAutoSleepSecondsValues
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_AudioDeviceSetup_supportedautosleepsecondsvalues);
        }
    }

    int? Zalsabex.Broker.Api.AudioDeviceSetup.AutoSleepSeconds
    {
        get
        {
            // This is null after a reset block without local id 92, or when the server sent no
            // value.
            return Read(self => self._backing__Eldelin_Broker_Api_AudioDeviceSetup_autosleepseconds);
        }
    }

    bool Zalsabex.Broker.Api.AudioDeviceSetup.SupportsVolumeLimits
    {
        get
        {
            // This returns false after a reset block without local id 93, even if that block
            // carried the limit values.
            return Read(self => self._backing__Eldelin_Broker_Api_AudioDeviceSetup_supportsvolumelimits);
        }
    }

    double Zalsabex.Broker.Api.AudioDeviceSetup.VolumeHardLimitMin
    {
        get
        {
            // This returns 0.0 after a reset block without local id 94.
            return Read(self => self._backing__Eldelin_Broker_Api_AudioDeviceSetup_volumehardlimitmin);
        }
    }

    double Zalsabex.Broker.Api.AudioDeviceSetup.VolumeHardLimitMax
    {
        get
        {
            // This returns 0.0 after a reset block without local id 95.
            return Read(self => self._backing__Eldelin_Broker_Api_AudioDeviceSetup_volumehardlimitmax);
        }
    }

    double Zalsabex.Broker.Api.AudioDeviceSetup.VolumeSoftLimit
    {
        get
        {
            // This returns 0.0 after a reset block without local id 96. Like the other getters, it
            // does not reflect a SetVolumeLimits call until the server sends a block.
            return Read(self => self._backing__Eldelin_Broker_Api_AudioDeviceSetup_volumesoftlimit);
        }
    }
}
