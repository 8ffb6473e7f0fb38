/*
 * Builds and reads Cast protocol messages for several channels that share one CastClient. Each
 * channel subclass fixes a namespace plus sender and receiver ids. It turns requests into JSON or
 * binary CastMessage objects through CastChannel.CreateMessage, then passes them to
 * CastClient.SendCastMessage, adding a request id and a callback where the reply is consumed.
 * HandleCastMessage takes an incoming message: the heartbeat and receiver channels decode its JSON
 * and raise events, and nested classes parse receiver status JSON into typed values. Request ids
 * come from one static counter shared by every channel, and BoundedIdSet is a separate set of ints
 * that evicts its oldest ids.
 */
using System.Threading;
using Base;
using Google.Protobuf;
using Zalsabex.BitsManagement;
using Zalsabex.Audio.Cast.Protobuf;
using Zalsabex.JSONExtensions;
using Zalsabex.Logging;
using Zalsabex;
using CastMessage = Zalsabex.Audio.Cast.Protobuf.CastMessage;

namespace Zalsabex.Audio.Cast;

/// <summary>
/// Set of ints capped at _capacity entries; once full, each new id evicts the oldest one by
/// insertion order. For example, with capacity 2, adding 1, 2, 3 leaves {2, 3}.
/// </summary>
internal sealed class BoundedIdSet
{
    private readonly int _capacity;
    private readonly HashSet<int>   _set   = new();
    /// <summary>
    /// Mirrors _set in insertion order so eviction knows which id is oldest; Add and Remove keep
    /// the two in step.
    /// </summary>
    private          Queue<int>     _order = new();

    public BoundedIdSet(int capacity) => _capacity = capacity;

    public void Add(int id)
    {
        // A duplicate is ignored and keeps its original position, so re-adding an id does not
        // refresh its age.
        if (!_set.Add(id)) return;
        _order.Enqueue(id);
        while (_set.Count > _capacity) _set.Remove(_order.Dequeue());
        if (_order.Count > _capacity * 2)
        {
            Queue<int> q = new(_set.Count);
            foreach (int e in _order) if (_set.Contains(e)) q.Enqueue(e);
            _order = q;
        }
    }

    public bool Contains(int id) => _set.Contains(id);

    /// <summary>
    /// Rebuilds the whole queue without the removed id, which costs time proportional to the stored
    /// count, so _order never holds ids missing from _set.
    /// </summary>
    public bool Remove(int id)
    {
        if (!_set.Remove(id)) return false;
        Queue<int> q = new(_order.Count);
        foreach (int e in _order) if (e != id) q.Enqueue(e);   // preserve FIFO of survivors
        _order = q;
        return true;
    }

    public void Clear() { _set.Clear(); _order.Clear(); }

    public int  Count     => _set.Count;
}

public abstract class CastChannel
{
    /// <summary>
    /// Shared by all channel instances; incremented atomically so concurrent requests on different
    /// channels still get distinct ids. Interlocked.Increment wraps from int.MaxValue to
    /// int.MinValue.
    /// </summary>
    private static int _requestId;

    protected readonly Logger     _logger;
    protected readonly CastClient _client;

    public List<string> Namespaces { get; }
    public string       Sender     { get; }
    public string       Receiver   { get; }


    public abstract void HandleCastMessage(Zalsabex.Audio.Cast.Protobuf.CastMessage msg);

    /// <summary>
    /// The namespaces sequence is copied into a new list, so later changes to the caller's
    /// collection do not affect the channel.
    /// </summary>
    protected CastChannel(CastClient client, IEnumerable<string> namespaces, string sender, string receiver)
    {
        _logger    = new(null, "castdebug", Bits.Gate(new string[] { "zalsabex.broker.transport.cast_debug" }), new string[] { "cast/client", GetType().Name }, null, false);
        _client    = client;
        Namespaces = new List<string>(namespaces);
        Sender     = sender;
        Receiver   = receiver;
    }

    protected CastChannel(CastClient client, string ns, string sender, string receiver)
        : this(client, [ ns ], sender, receiver)
    {
    }
    
    /// <summary>
    /// A null receiver falls back to Receiver and a null ns to the first entry of Namespaces; if
    /// Namespaces is empty and ns is null, First throws InvalidOperationException.
    /// </summary>
    protected CastMessage CreateMessage(CastMessage.Types.PayloadType payloadType, string ns, string? receiver = null)
    {
        return new()
               {
                   ProtocolVersion = CastMessage.Types.ProtocolVersion.Castv210,
                   SourceId        = Sender,
                   DestinationId   = receiver ?? Receiver,
                   Namespace       = ns ?? Namespaces.First(),
                   PayloadType     = payloadType
               };
    }

    protected CastMessage CreateMessage(JDictionary json, string? ns = null, string? receiver = null)
    {
        CastMessage ret = CreateMessage(CastMessage.Types.PayloadType.String, ns, receiver);
        // The JSON is written on one line and sent as the UTF-8 string payload.
        ret.PayloadUtf8 = json.ToOneLine();
        return ret;
    }

    protected CastMessage CreateMessage(byte[] payload, string? ns = null, string? receiver = null)
    {
        CastMessage ret = CreateMessage(CastMessage.Types.PayloadType.Binary, ns, receiver);
        // ByteString.CopyFrom copies the array, so changing payload afterwards does not alter the
        // message.
        ret.PayloadBinary = ByteString.CopyFrom(payload);
        return ret;
    }

    protected JDictionary CreateTypedPayload(string type) =>
        new()
        {
            [ "type" ] = type
        };

    /// <summary>
    /// Each call consumes a new id from the shared counter, even when the caller discards it with
    /// out _. Only callers that pass the id to SendCastMessage get a matched reply callback.
    /// </summary>
    protected virtual JDictionary CreateTypedRequestPayload(string type, out int requestId)
    {
        requestId = Interlocked.Increment(ref _requestId);
        return new()
               {
                   [ "requestId" ] = requestId,
                   [ "type" ]      = type
               };
    }
}

public class CastConnectionChannel: CastChannel
{
    private static string KCastConnectionNamespace = "urn:x-cast:com.google.cast.tp.connection";

    public CastConnectionChannel(CastClient client)
        : base(client, KCastConnectionNamespace, "sender-0", "receiver-0")
    {
        
    }
    /// <summary>
    /// CreateMessage always stamps Sender as the source, so SourceId is overwritten here, letting
    /// one channel open virtual connections for any sender/receiver pair. The origin field is sent
    /// as an empty object.
    /// </summary>
    public void Connect(string sender, string receiver)
    {
        JDictionary connectPayload = CreateTypedPayload("CONNECT");
        connectPayload["origin"] = new JDictionary();
        
        var msg = CreateMessage(connectPayload, KCastConnectionNamespace, receiver);
        msg.SourceId = sender; 

        _client.SendCastMessage(msg);
    }

    /// <summary>
    /// Incoming connection-namespace messages are ignored.
    /// </summary>
    public override void HandleCastMessage(CastMessage msg) { }
}

public class CastHeartbeatChannel: CastChannel
{
    public event Action<string>? HeartBeatMessageReceived;

    public CastHeartbeatChannel(CastClient client)
        : base(client, "urn:x-cast:com.google.cast.tp.heartbeat", "sender-0", "receiver-0")
    {
    }

    /// <summary>
    /// Uses the heartbeat namespace and the default receiver-0 destination; no request id is added.
    /// </summary>
    public void SendPing()
    {
        CastMessage message = CreateMessage(CreateTypedPayload("PING"));
        _client.SendCastMessage(message);
    }

    public void SendPong()
    {
        CastMessage message = CreateMessage(CreateTypedPayload("PONG"));
        _client.SendCastMessage(message);
    }

    /// <summary>
    /// Only raises the event with the message's type string, for example "PING"; the subscriber
    /// decides whether to answer with SendPong. Payloads that do not decode to a dictionary with a
    /// type are dropped.
    /// </summary>
    public override void HandleCastMessage(CastMessage msg)
    {
        if (JSON.JsonDecode(msg.PayloadUtf8) is JDictionary json &&
            json.GetOptString("type") is { } type)
        {
            HeartBeatMessageReceived?.Invoke(type);
        }
    }
}

public class CastReceiverChannel : CastChannel
{
    public event Action<CastReceiverStatus>?        ReceiverStatusChangedEvent;
    
    public CastReceiverChannel(CastClient client)
        : base(client, "urn:x-cast:com.google.cast.receiver", "sender-0", "receiver-0")
    {
        
    }
    
    /// <summary>
    /// No callback is registered, so the status reply can only reach listeners through
    /// HandleCastMessage and ReceiverStatusChangedEvent.
    /// </summary>
    public void RequestStatus()
    {
        CastMessage message = CreateMessage(CreateTypedRequestPayload("GET_STATUS", out int _));
        _client.SendCastMessage(message);
    }
    
    public void RequestApplicationAvailability(string[] appIds, Action<Dictionary<string, bool>?>? resultListener = null)
    {
        JDictionary getAvailabitlityMessage = CreateTypedRequestPayload("GET_APP_AVAILABILITY", out int requestId);
        getAvailabitlityMessage["appId"] = new JList(appIds);
        
        CastMessage message = CreateMessage(getAvailabitlityMessage);
        _client.SendCastMessage(message, requestId, 
            (json) =>
            {
                if (json?.GetOptObject("availability") is JDictionary availability)
                {
                    // Each app id maps to true only when its value is exactly "APP_AVAILABLE":
                    // {"A":"APP_AVAILABLE","B":"APP_UNAVAILABLE"} becomes {A: true, B: false}.
                    Dictionary<string, bool>? ret = availability.ToDictionary(pair => pair.Key as string,
                                                                              pair => pair.Value as string == "APP_AVAILABLE");
                    resultListener?.Invoke(ret);
                }
                else
                {
                    // A null reply or one without an availability object reports null rather than
                    // an empty dictionary.
                    resultListener?.Invoke(null);
                }
                
            });
    }

    public void RequestApplicationLaunch(string appId, Action<ApplicationStatus?> resultListener)
    {
        JDictionary launchMessage = CreateTypedRequestPayload("LAUNCH", out int requestId);
        launchMessage["appId"] = appId;
        
        CastMessage message = CreateMessage(launchMessage);
        _client.SendCastMessage(message, requestId,
            (json) =>
            {
                ApplicationStatus? app = null;
                // A launch counts as successful only if the reply is a RECEIVER_STATUS whose
                // applications list holds an entry with the requested appId; any other reply logs
                // an error and passes null to the listener.
                if (json?.GetOptString("type") == "RECEIVER_STATUS")
                {
                    if (json.GetOptObject("status") is JDictionary status)
                    {
                        CastReceiverStatus receiverStatus = new(status);
                        app = receiverStatus.Applications?.Find(status => status.AppId == appId);
                    }
                }
                if (app == null)
                {
                    _logger.WriteError($"Failure to start application {appId} on device: {json?.ToString() ?? "no response"}");
                }
                resultListener?.Invoke(app);
            });
    }
    
    public void RequestSessionStop(string sessionId)
    {
        JDictionary stopMessage = CreateTypedRequestPayload("STOP", out int _);
        stopMessage["sessionId"] = sessionId;
        
        CastMessage message = CreateMessage(stopMessage);
        _client.SendCastMessage(message);
    }
    
    public void RequestSetVolume(double level)
    {
        JDictionary setVolumeMessage = CreateTypedRequestPayload("SET_VOLUME", out int _);
        // Only level is sent inside volume, so this request leaves mute untouched; RequestSetMute
        // below sends muted alone, likewise.
        setVolumeMessage["volume"] =
            new JDictionary
            {
                ["level"] = level,
            };

        CastMessage message = CreateMessage(setVolumeMessage);
        _client.SendCastMessage(message);
    }
    
    public void RequestSetMute(bool mute)
    {
        JDictionary setVolumeMessage = CreateTypedRequestPayload("SET_VOLUME", out int _);
        setVolumeMessage["volume"] =
            new JDictionary
            {
                ["muted"] = mute,
            };
        
        CastMessage message = CreateMessage(setVolumeMessage);
        _client.SendCastMessage(message);
    }
    
    /// <summary>
    /// Every RECEIVER_STATUS with a status object raises the event; other types, or payloads that
    /// are not JSON objects, are ignored.
    /// </summary>
    public override void HandleCastMessage(CastMessage msg)
    {
        if (JSON.JsonDecode(msg.PayloadUtf8) is JDictionary json &&
            json.GetOptString("type") == "RECEIVER_STATUS")
        {
            if (json.GetOptObject("status") is JDictionary status)
            {
                CastReceiverStatus receiverStatus = new(status);
                ReceiverStatusChangedEvent?.Invoke(receiverStatus);
            }
        }
    }
    
    public class CastReceiverStatus
    {
        public bool?                    IsActiveInput      { get; }
        public bool?                    IsStandby          { get; }
        public List<ApplicationStatus>? Applications       { get; }
        public CastVolumeStatus?        CastVolumeStatus   { get; }
        public EQStatus?                UserEQ             { get; }

        public CastReceiverStatus(JDictionary json)
        {
            IsActiveInput = json.GetOptBool("isActiveInput");
            IsStandby     = json.GetOptBool("isStandBy");
            // Always a list, empty when the key is missing; null entries in the JSON array are
            // skipped.
            Applications  = new();
            if (json.GetOptList("applications") is { } apps)
            {
                foreach (JDictionary? dict in apps)
                {
                    if (dict != null)
                    {
                        Applications.Add(new(dict));
                    }
                }
            }
            if (json.GetOptObject("volume") is JDictionary volume)
            {
                CastVolumeStatus = new(volume);
            }
            if (json.GetOptObject("userEq") is JDictionary userEq)
            {
                UserEQ = new(userEq);
            }
        }
    }

    public class ApplicationStatus
    {
        public string        AppId        { get; }
        public string?       DisplayName  { get; }
        public List<string>  Namespaces   { get; }
        public string        SessionId    { get; }
        public string?       StatusText   { get; }
        public string        TransportId  { get; }
        
        /// <summary>
        /// Fields are read with GetOptString, so missing keys leave them null. Namespaces keeps
        /// only the name of each entry, skipping entries without one.
        /// </summary>
        public ApplicationStatus(JDictionary json)
        {
            Namespaces = new();
            AppId       = json.GetOptString("appId");
            DisplayName = json.GetOptString("displayName"); 
            SessionId   = json.GetOptString("sessionId");    
            StatusText  = json.GetOptString("statusText");    
            TransportId = json.GetOptString("transportId");
            if (json.GetOptList("namespaces") is { } namespaces)
            {
                foreach (JDictionary? dict in namespaces)
                {
                    if (dict?.GetOptString("name") is { } name)
                    {
                        Namespaces.Add(name);
                    }
                }
            }
        }
    }

    public class CastVolumeStatus
    {
        public ControlType  VolumeControlType    { get; }
        public double?      Level                { get; }
        public bool?        IsMuted              { get; }
        public double?      StepInterval         { get; }

        public enum ControlType { Attenuation, Fixed, Master, Unknown, Fader }

        public CastVolumeStatus(JDictionary json)
        {
            Level               = json.GetOptDouble("level");
            IsMuted             = json.GetOptBool("muted");
            StepInterval        = json.GetOptDouble("stepInterval");
            VolumeControlType   = ControlType.Unknown;
            // Parsing ignores case, so "attenuation" gives Attenuation; numeric strings also parse
            // as enum values, and a missing or unrecognised value stays Unknown.
            if (Enum.TryParse(json.GetOptString("controlType"), true, out ControlType controlType))
            {
                VolumeControlType = controlType;
            }
        }
    }

    public class EQStatus
    {
        public EQSetting? HighShelf          { get; }
        public EQSetting? LowShelf           { get; }
        public int?       MaxPeakingEQs      { get; }
        /// <summary>
        /// Kept as the raw JSON list rather than parsed into EQSetting objects.
        /// </summary>
        public JList?     PeakingEQs         { get; }

        /// <summary>
        /// Keys here are snake_case, unlike the camelCase keys of the other status objects.
        /// </summary>
        public EQStatus(JDictionary json)
        {
            if (json.GetOptObject("high_shelf") is JDictionary highShelf)
            {
                HighShelf = new(highShelf);
            }
            if (json.GetOptObject("low_shelf") is JDictionary lowShelf)
            {
                LowShelf = new(lowShelf);
            }
            MaxPeakingEQs   = json.GetOptInt("max_peaking_eqs");
            PeakingEQs      = json.GetOptList("peaking_eqs");
        }
    }

    public class EQSetting
    {
        public int?    Frequency       { get; }
        public double? GainDb          { get; }
        public double? Quality         { get; }

        public EQSetting(JDictionary json)
        {
            Frequency = json.GetOptInt("frequency");
            GainDb    = json.GetOptDouble("gain_db");
            Quality   = json.GetOptDouble("quality");
        }
    }
}

public class CastApplicationChannel: CastChannel
{
    /// <summary>
    /// Random.Shared.Next(1, 99999) yields 1 to 99998, so ids run from "sender-1" to
    /// "sender-99998"; two channels can draw the same id.
    /// </summary>
    private static string GenerateSenderId() =>
        "sender-" + Random.Shared.Next(1, 99999);

    public string AppId     { get; }
    public string SessionId { get; }

    /// <summary>
    /// Messages go to the running application's TransportId instead of receiver-0, under a fresh
    /// random sender id.
    /// </summary>
    public CastApplicationChannel(CastClient client, string[] namespaces, CastReceiverChannel.ApplicationStatus appStatus)
        : base(client, namespaces, GenerateSenderId(), appStatus.TransportId)
    {
        AppId     = appStatus.AppId;
        SessionId = appStatus.SessionId;
    }

    /// <summary>
    /// Incoming application messages are ignored.
    /// </summary>
    public override void HandleCastMessage(CastMessage msg)
    {
        
    }
}

public class UrlCastApplicationChannel : CastApplicationChannel
{
    private static readonly string[] _namespaces = { "urn:x-cast:com.url.cast" };

    public UrlCastApplicationChannel(CastClient client, CastReceiverChannel.ApplicationStatus appStatus)
        : base(client, _namespaces, appStatus)
    {
        
    }

    public enum LoadType { Iframe, Loc }

    public void RequestUrlLoad(LoadType loadType, string url)
    {
        // The message type is the lowercased enum name: Iframe sends "iframe" and Loc sends "loc".
        // It goes to the "urn:x-cast:com.url.cast" namespace because CreateMessage falls back to
        // the first namespace.
        JDictionary urlMessage = CreateTypedRequestPayload(loadType.ToString().ToLower(), out int _);
        urlMessage["url"] = url;

        CastMessage message = CreateMessage(urlMessage);
        _client.SendCastMessage(message);
    }
}
