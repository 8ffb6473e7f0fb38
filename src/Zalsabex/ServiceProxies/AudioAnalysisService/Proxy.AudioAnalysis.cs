/*
 * Wraps a remote audio-analysis HTTP service. Proxy builds relative request paths, adds query
 * parameters through QB and sends JSON with the inherited PostJSON or GetJSON. It then turns the
 * returned JDictionary into a typed response. Each data type copies JSON keys one-to-one into
 * fields and has both an empty constructor and a JDictionary constructor, and
 * MessagePackObject(true) makes MessagePack key them by member name. A failed call passes its
 * result through, while a parse exception is logged as a warning and reported as
 * Status.UnexpectedError.
 */
using Zalsabex;
using System;
using Zalsabex.ServiceProxies;
using Zalsabex.JSONExtensions;
using JDictionary = global::Base.JDictionary;
using Status = global::Base.Status;
using Logger = global::Base.Log;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MessagePack;

namespace Zalsabex.ServiceProxies.AudioAnalysisService
{
    // SERVICE PROXY
    public class Proxy : BaseProxy
    {
        /// <summary>
        /// Handed to the base constructor wrapped in a lambda rather than as a value, so the base
        /// gets a way to read this static whenever it calls that lambda, and a later assignment is
        /// visible to every instance.
        /// </summary>
        public static string OverrideBaseUrl;
        public static string Environment;

        /// <summary>
        /// The caller's baseurl, null by default, is forwarded unchanged next to the fixed default
        /// address and the two static-reading lambdas.
        /// </summary>
        public Proxy(string baseurl = null) :
            base("https://audioanalysis.service.example/", 1, "audioanalysis", () => OverrideBaseUrl, () => Environment, baseurl, null, null)
        {
        }

        // INTERFACE
        public string QB(string name, object value, string tail = "&") { if (value == null) { return ""; } return $"{name}={value}{tail}"; }
        
        // METHOD :: PutAudioAnalysis
        public async Task<Base.Result<InsertAnalysisResponse>> PutAudioAnalysis(AudioAnalysisContainer analysis, string format = "json", CancellationToken ctok = default(CancellationToken))
        {
            // QB drops a parameter whose value is null and otherwise appends "name=value&",
            // keeping the trailing ampersand. So format "json" gives "analysis?format=json&" and a
            // null format leaves just "analysis?".
            var rM_0 =  "analysis?"  + QB("format", format,"&");
            // The body mirrors AudioAnalysisContainer but leaves out spectrogramMimeType. Because
            // this is built before the try block, a null analysis.analysis or channelData throws
            // out of the method instead of becoming UnexpectedError.
            var rB_0 =
                new JDictionary()
                {
                    { "contentHash", analysis.contentHash },
                    { "trackId", analysis.trackId },
                    { "spectrogram", analysis.spectrogram },
                    { "trackDescription", analysis.trackDescription },
                    { "clientProduct", analysis.clientProduct },
                    { "clientVersion", analysis.clientVersion },
                    { "analysis", new JDictionary() { 
                        { "version", analysis.analysis.version },
                        { "fileFormat", analysis.analysis.fileFormat },
                        { "sampleRate", analysis.analysis.sampleRate },
                        { "bitsPerSample", analysis.analysis.bitsPerSample },
                        { "channels", analysis.analysis.channels },
                        { "channelLayout", analysis.analysis.channelLayout },
                        { "frameCount", analysis.analysis.frameCount },
                        { "bitRate", analysis.analysis.bitRate },
                        { "mqaOriginalSampleRate", analysis.analysis.mqaOriginalSampleRate },
                        { "isDts", analysis.analysis.isDts },
                        { "waveform", analysis.analysis.waveform },
                        { "lengthMs", analysis.analysis.lengthMs },
                        { "noiseStartMs", analysis.analysis.noiseStartMs },
                        { "noiseEndMs", analysis.analysis.noiseEndMs },
                        { "loudness", analysis.analysis.loudness },
                        { "loudnessRange", analysis.analysis.loudnessRange },
                        { "channelData", analysis.analysis.channelData.Select(x => new JDictionary() {
                            { "channel", x.channel },
                            { "truePeak", x.truePeak },
                            { "samplePeak", x.samplePeak }
                        }).ToArray()                        
                        }
                    }},
                };
            
            // Awaits the POST, and the caller's token is passed on so the request can be
            // cancelled.
            Base.Result<JDictionary> x = await PostJSON(rM_0 , rB_0, ctok);
            // A failed transport or service result is re-wrapped into the typed result type
            // without any attempt to parse a body.
            if (!x.IsSuccess) { return new Base.Result<InsertAnalysisResponse>(x); }
            // Any exception from reading the reply, such as a missing insertedContentHash key, is
            // caught below, logged as a warning and mapped to Status.UnexpectedError.
            try { return new InsertAnalysisResponse(x.Value); }
            catch (Exception e) { Logger.WriteWarning($"{e}"); return new Base.Result<InsertAnalysisResponse>(Status.UnexpectedError); }
        }   
        // METHOD :: DeleteAudioAnalysis
        public async Task<Base.Result<DeleteAnalysisResponse>> DeleteAudioAnalysis(string contentHash, string format = "json", CancellationToken ctok = default(CancellationToken))
        {
            // contentHash is concatenated as is, with no escaping. For example, "abc" gives
            // "analysis/delete/abc?format=json&".
            var rM_0 =  "analysis/delete/" + contentHash + "?"  + QB("format", format,"&");
            // The delete is sent as a POST with an empty JSON object as its body; the hash travels
            // only in the path.
            var rB_0 =
                new JDictionary()
                {
                };
            
            // Follows the same pass-through-on-failure and parse-or-UnexpectedError pattern as
            // PutAudioAnalysis.
            Base.Result<JDictionary> x = await PostJSON(rM_0 , rB_0, ctok);
            if (!x.IsSuccess) { return new Base.Result<DeleteAnalysisResponse>(x); }
            try { return new DeleteAnalysisResponse(x.Value); }
            catch (Exception e) { Logger.WriteWarning($"{e}"); return new Base.Result<DeleteAnalysisResponse>(Status.UnexpectedError); }
        }   
        // METHOD :: GetAudioAnalysis
        public async Task<Base.Result<AnalysisResponse>> GetAudioAnalysis(string contentHash, string format = "json", bool getSpectrogram = false, CancellationToken ctok = default(CancellationToken), bool hexContentHash = false)
        {
            // The two booleans are never null, so QB always appends them using C#'s bool
            // formatting. The defaults produce
            // "analysis/h1?format=json&getSpectrogram=False&hexContentHash=False&" for hash "h1".
            var rM_0 =
                $"analysis/{contentHash}?"
              +QB("format", format,"&")
              +QB("getSpectrogram", getSpectrogram,"&")
              +QB("hexContentHash", hexContentHash,"&");
            Base.Result<JDictionary> x = await GetJSON(rM_0, ctok, true, null);
            if (!x.IsSuccess) { return new Base.Result<AnalysisResponse>(x); }
            // Parsing walks AnalysisResponse, then AudioAnalysisContainer, then AudioAnalysis,
            // then Channel. A missing required key or a wrongly typed nested object at any level
            // ends up in the catch below.
            try { return new AnalysisResponse(x.Value); }
            catch (Exception e) { Logger.WriteWarning($"{e}"); return new Base.Result<AnalysisResponse>(Status.UnexpectedError); }
        }   
    } // end : class Proxy {

    // TYPES
    
    [MessagePackObject(true)]
    public class Channel
    {
        /// <summary>
        /// Per-channel peak readings; one Channel is built for each element of the channelData
        /// list.
        /// </summary>
        public int channel;
        public double truePeak;
        public double samplePeak;
        
        public Channel() { }
        public Channel(JDictionary j)
        {
            channel = j.GetInt("channel");
            truePeak = j.GetDouble("truePeak");
            samplePeak = j.GetDouble("samplePeak");
        }
    }

    [MessagePackObject(true)]
    public class AudioAnalysis
    {
        public string version;
        public string fileFormat;
        public int sampleRate;
        public int bitsPerSample;
        public int channels;
        public string channelLayout;
        public long frameCount;
        public int? bitRate;
        public int? mqaOriginalSampleRate;
        public bool isDts;
        public string waveform;
        public int lengthMs;
        public int noiseStartMs;
        public int noiseEndMs;
        public double loudness;
        public double loudnessRange;
        public Channel[] channelData;
        
        public AudioAnalysis() { }
        public AudioAnalysis(JDictionary j)
        {
            version = j.GetString("version");
            fileFormat = j.GetString("fileFormat");
            sampleRate = j.GetInt("sampleRate");
            bitsPerSample = j.GetInt("bitsPerSample");
            channels = j.GetInt("channels");
            channelLayout = j.GetString("channelLayout");
            frameCount = j.GetInt("frameCount");

            // GetOptInt lets bitRate stay null when the reply has no such key.
            bitRate = j.GetOptInt("bitRate");
            // This field and bitRate are read as optional, so a reply without them leaves them
            // null, while the other keys use the required getters.
            mqaOriginalSampleRate = j.GetOptInt("mqaOriginalSampleRate");

            isDts = j.GetBool("isDts");
            waveform = j.GetString("waveform");
            lengthMs = j.GetInt("lengthMs");
            noiseStartMs = j.GetInt("noiseStartMs");
            noiseEndMs = j.GetInt("noiseEndMs");
            
            loudness = j.GetDouble("loudness");
            loudnessRange = j.GetDouble("loudnessRange");

            // Every list element is cast to JDictionary, so a non-object element throws
            // InvalidCastException. A missing channelData key fails through GetList.
            channelData = j.GetList("channelData").Select(x => new Channel((JDictionary)x)).ToArray();
        }
    }

    [MessagePackObject(true)]
    public class AudioAnalysisContainer
    {
        public string contentHash;
        public string trackId;
        public string spectrogram;
        public string spectrogramMimeType;
        public string trackDescription;
        public string clientProduct;
        public string clientVersion;
        public AudioAnalysis analysis;
        
        public AudioAnalysisContainer() { }
        public AudioAnalysisContainer(JDictionary j)
        {
            contentHash = j.GetString("contentHash");
            trackId = j.GetString("trackId");
            // Both spectrogram fields are read as optional and may stay null. Every other string
            // here uses the required GetString.
            spectrogram = j.GetOptString("spectrogram");
            spectrogramMimeType = j.GetOptString("spectrogramMimeType");
            trackDescription = j.GetString("trackDescription");
            clientProduct = j.GetString("clientProduct");
            clientVersion = j.GetString("clientVersion");
            
            // The nested "analysis" object is required and cast to JDictionary before
            // AudioAnalysis parses it.
            analysis = new AudioAnalysis((JDictionary)j.GetObject("analysis"));
        }
    }

    [MessagePackObject(true)]
    public class AnalysisResponse
    {
        public AudioAnalysisContainer analysis;
        
        public AnalysisResponse() { }
        public AnalysisResponse(JDictionary j)
        {
            // The response carries only the container under the "analysis" key. Parsing it also
            // parses the inner AudioAnalysis, which sits under another "analysis" key one level
            // down.
            analysis = new AudioAnalysisContainer((JDictionary)j.GetObject("analysis"));
        }
    }

    [MessagePackObject(true)]
    public class InsertAnalysisResponse
    {
        public string insertedContentHash;
        
        public InsertAnalysisResponse() { }
        public InsertAnalysisResponse(JDictionary j)
        {
            // Read with the required getter, so a reply lacking this key throws, and
            // PutAudioAnalysis turns that into UnexpectedError.
            insertedContentHash = j.GetString("insertedContentHash");
        }
    }

    [MessagePackObject(true)]
    public class DeleteAnalysisResponse
    {
        public string deletedContentHash;
        
        public DeleteAnalysisResponse() { }
        public DeleteAnalysisResponse(JDictionary j)
        {
            // Same as for inserts: a missing deletedContentHash throws and DeleteAudioAnalysis
            // reports UnexpectedError.
            deletedContentHash = j.GetString("deletedContentHash");
        }
    }
} // end : namespace Zalsabex.ServiceProxies.AudioAnalysisService { 
