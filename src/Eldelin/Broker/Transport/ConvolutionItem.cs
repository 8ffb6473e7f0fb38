/*
 * Keeps one convolution filter file per DSP item and turns it into a convolution stage in the
 * audio chain. The item's JSON data records which stored file is in use, its original file name
 * and a SHA1 hash of its bytes. Filter bytes arrive either whole or in chunks keyed by an upload
 * uuid. Either way they are parsed on a thread-pool worker and written under a new GUID-based id.
 * The item's state is then changed back through the posting context, and the result callback is
 * posted to the caller's client context. BuildImp parses the stored file only when the specs from
 * an upload are not already cached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using Base;
using Base.IO;
using Zalsabex;
using ICSharpCode.SharpZipLib.Zip;
using Zalsabex.JSONExtensions;
using Metadata;
using Zalsabex.Audio;
using Zalsabex.Storage;
using CalriRio;
using CalriRio.Notifications;
using Eldelin.Sources;
using MusicDb;
using Zalsabex;
using Cache = Zalsabex.Queue.Cache;
using Eldelin.Broker.Api;
using Eldelin.Concurrency;
using System.IO;
using ConvolutionFilterParseResult = Eldelin.Broker.Api.ConvolutionFilterParseResult;
using ConvolutionFilterParseError = Eldelin.Broker.Api.ConvolutionFilterParseError;

namespace Eldelin.Broker.Transport;

#nullable enable

public class ConvolutionItem : DspConfigItemImpBase<ConvolutionItem>, Eldelin.Broker.Api.ConvolutionItem {

    private static readonly Event<Action<Eldelin.Broker.Api.ConvolutionItem>> ChangedEvent = new();

    private string? _filename;
    private string? _filterid;
    /// <summary>
    /// Upload buffers keyed by client-supplied uuid. Each entry holds the original file name and
    /// the bytes collected so far, and a timer drops it five minutes after BeginUploadFilter.
    /// </summary>
    private readonly Dictionary<string, (String Filename, MemoryStream Data)> _upload_filters = new();
    /// <summary>
    /// Parsed filter specs, cached so BuildImp can skip re-reading and re-parsing the file; reset
    /// to null whenever the filter is cleared.
    /// </summary>
    IList<ConvolutionFilterSpec>? _lazyspecs;

    public ConvolutionItem(DspConfig config, JDictionary data) : base(config, data, true) {
        _filename = data.GetOptString("filter_filename");
        _filterid = data.GetOptString("filter_id");
        // check if the data file has been deleted
        if (_filterid is not null && !File.Exists(GetFilterPath(_config._module, _filterid))) {
            _Clear();
        }
        // ensure convolution directory exists
        var convolution_dir = PathUtils.Combine(_config._module._state.Config.DatabaseLocation, "Core", "Convolution");
        if (!Directory.Exists(convolution_dir)) {
            Directory.CreateDirectory(convolution_dir);
        }
        // migrate ConvolutionItem to the newest format if needed
        if (MigrateConvolutionItem(_config._module, data)) {
            Update(null, false);
        }
    }

    /// <summary>
    /// Runs the per-item migration over every entry in "items" whose type is "convolution", leaving
    /// other item types untouched.
    /// </summary>
    internal static void MigrateDspConfigIfNeeded(Module module, JDictionary data) {
        // migrate all convolution items to the newest format if needed.
        foreach (JDictionary item in data.GetList("items")) {
            if (item.GetString("type") == "convolution") {
                MigrateConvolutionItem(module, item);
            }
        }
    }

    internal static bool MigrateConvolutionItem(Module module, JDictionary data) {
        // if the item contains a filter_hash,  its already been migrated
        if (data.GetOptString("filter_id") is string filterid && !data.ContainsKey("filter_hash")) {
            try {
                data["filter_hash"] = File.ReadAllBytes(GetFilterPath(module, filterid)).SHA1().ConvertToBase16();
                return true;
            } catch {
            }
        }
        return false;
    }

    // delete the filter file associated with this item
    internal static void DeleteFilterFile(Module module, JDictionary item) {
        if (item.GetOptString("filter_id") is string filterid) {
            var path = GetFilterPath(module, filterid);
            try {
                File.Delete(path);
            } catch {
                // assume the a pre-existing file to delete is intentional and don't report errors here
            }
            // All three filter keys are nulled even when the delete failed, so the item no longer
            // refers to the file.
            item["filter_id"] = null;
            item["filter_filename"] = null;
            item["filter_hash"] = null;
        }
    }

    // duplicate the filter file associated with this item
    internal static void DuplicateFilterFile(Module module, JDictionary item) {
        if (item.GetOptString("filter_id") is string old_filterid) {
            // The new id keeps the old id's extension, e.g. "<32 hex digits>.zip" for an old id
            // ending in ".zip", because the extension is all that is reused.
            var new_filterid = Guid.NewGuid().ToString("n") + LongPath.GetExtension(old_filterid);
            string old_path = GetFilterPath(module, old_filterid);
            string new_path = GetFilterPath(module, new_filterid);
            try {
                File.Copy(old_path, new_path);
                // Only filter_id changes on success; filter_filename and filter_hash still
                // describe the copied bytes, which are identical.
                item["filter_id"] = new_filterid;
            } catch (Exception ex) {
                Debug.WriteWarning("[dspengine] failed to copy convolution file {0} => {1}: {2}", old_path, new_path, ex.Message);
                // On a failed copy the duplicate loses its filter entirely rather than sharing the
                // original's file.
                item["filter_id"] = null;
                item["filter_filename"] = null;
                item["filter_hash"] = null;
            }
        }
    }

    /// <summary>
    /// Resolves to DatabaseLocation/Core/Convolution/&lt;filterid&gt;, the same directory the
    /// constructor creates.
    /// </summary>
    private static string GetFilterPath(Module module, string? filterid) => PathUtils.Combine(module._state.Config.DatabaseLocation, "Core", "Convolution", filterid);

    /// <summary>
    /// Reports the uploaded name without its extension, e.g. "room.wav" gives "room".
    /// </summary>
    public string? FilterName => Read(self => {
        if (self._filename is not null) {
            return LongPath.GetFileNameWithoutExtension(self._filename);
        }
        return null;
    });

    internal string? FilterId => _filterid;

    internal string? FilterPath => _filterid is not null ? GetFilterPath(_config._module, _filterid) : null;

    public void BeginUploadFilter(string uuid, string filename) {
        Post((ClientContext clientcx) => {
            Log.WriteTrace($"[convolution] begin upload filter {uuid}");
            _upload_filters[uuid] = (filename, new MemoryStream());
            // The timer removes the entry whether or not the upload finished, so chunks or an end
            // call arriving after five minutes find no entry.
            CallingThread.Current.AddOneShotTimer(TimeSpan.FromMinutes(5), // expire stale uploads after 5 minutes
                () => _upload_filters.Remove(uuid));
        });
    }

    public bool SupportsChunkedFilterUpload => true;

    public void UploadFilterChunk(string uuid, byte[] filterdata) {
        Post((ClientContext clientcx) => {
            Log.WriteTrace($"[convolution] upload filter chunk {uuid} {filterdata.Length} bytes");
            // Chunks for an unknown or expired uuid are ignored silently; the failure only shows
            // up as NotFound in EndUploadFilter.
            if (_upload_filters.TryGetValue(uuid, out var filter)) {
                filter.Data.Write(filterdata, 0, filterdata.Length);
            }
        });
    }

    public void EndUploadFilter(string uuid, ResultCallback<ConvolutionFilterParseResult> cb_result) {
        Post((ClientContext clientcx) => {
            Log.WriteTrace($"[convolution] end upload filter {uuid}");
            if (_upload_filters.TryGetValue(uuid, out var filter)) {
                // The accumulated buffer is handed to UploadFilter, so chunked and whole uploads
                // share the same parse, store and state-change path.
                UploadFilter(filter.Filename, filter.Data.ToArray(), result => {
                    clientcx.Post(() => cb_result(result));
                });
            } else {
                clientcx.Post(() => cb_result(Status.NotFound));
            }
        });
    }

    public void UploadFilter(string filename, byte[] data, ResultCallback<ConvolutionFilterParseResult> cb_result) {
        Post((ClientContext clientcx) => {
            // Parsing and the file write run on a thread-pool worker. The item's fields are only
            // touched inside cx.Post, back on the posting context.
            CallingThread.Current.DoThreadPoolWork(cx => {
                // we don't get the progress callbacks of the parse
                // so we can't cancel it
                try {
                    var result = ConvolutionFilterParser.Parse(filename, data);
                    string? filterid = null;
                    if (result.IsSuccess) {
                        // The file is written under a fresh GUID id before the old filter is
                        // cleared, so a failed write leaves the previous filter in place and is
                        // reported through the catch below.
                        filterid = Guid.NewGuid().ToString("n") + LongPath.GetExtension(filename);
                        File.WriteAllBytes(GetFilterPath(_config._module, filterid), data);
                    }

                    cx.Post(() => {
                        if (result.IsSuccess) {
                            var ret = new ConvolutionFilterParseResult() {
                                IsSuccess = true
                            };
                            // Order matters: _Clear deletes the previous file and resets fields,
                            // and only then are the new specs and keys stored. The parsed specs
                            // are kept so the next BuildImp need not reparse.
                            WriteBarrier(false);
                            _Clear();
                            _lazyspecs = result.Specs;
                            _data["filter_filename"] = _filename = filename;
                            _data["filter_id"] = _filterid = filterid;
                            _data["filter_hash"] = data.SHA1().ConvertToBase16();
                            Update(null, false);
                            clientcx.Post(() => cb_result(ret));
                        } else {
                            var ret = new ConvolutionFilterParseResult() {
                                IsSuccess = false
                            };
                            Debug.WriteWarning("[dspengine] failed to upload convolution filter {0}", filename);
                            foreach (var err in result.Errors) {
                                Debug.WriteWarning("[dspengine]     {0}", err.ToString());
                            }
                            // Parser errors are copied field by field into the API error type
                            // returned to the client.
                            foreach (var err in result.Errors) {
                                ret.Errors.Add(new ConvolutionFilterParseError() {
                                    FileName = err.FileName,
                                    LineNumber = err.LineNumber,
                                    ErrorKey = err.ErrorKey,
                                    Value = err.Value,
                                });
                            }
                            clientcx.Post(() => cb_result(ret));
                        }
                    });
                } catch (Exception e) {
                    Log.WriteException("loading convolution filter: ", e);
                    cx.Post(() => {
                        var ret = new ConvolutionFilterParseResult() {
                            IsSuccess = false
                        };
                        ret.Errors.Add(new ConvolutionFilterParseError() {
                            FileName = filename,
                            ErrorKey = e is ZipException ? "unreadable_zip_file" : "unexpected_error",
                        });
                        clientcx.Post(() => cb_result(ret));
                    });
                }
            });
        });
    }

    public void Clear(ResultCallback cb_result) {
        Post((ClientContext clientcx) => {
            WriteBarrier(false);
            _Clear();
            Update(null, false);
            // As with the other operations, the callback is posted to the client context.
            clientcx.Post(() => cb_result(Status.Success));
        });
    }

    /// <summary>
    /// Deletes the stored file, ignoring failures, and forgets the filter both in the JSON data and
    /// in the cached fields. Callers that persist the change follow it with Update.
    /// </summary>
    void _Clear() {
        if (_filterid is not null) {
            try {
                File.Delete(GetFilterPath(_config._module, _filterid));
            } catch {}
        }
        _data.Remove("filter_filename");
        _data.Remove("filter_id");
        _filename = null;
        _filterid = null;
        _lazyspecs = null;
    }

    /// <summary>
    /// Convolution counts as DSP only while a filter is set.
    /// </summary>
    public override bool HasMQACompatibleDSP {
        get {
            return _filterid is not null;
        }
    }

    public override bool HasMQAIncompatibleDSP {
        get {
            return false;
        }
    }

    public override bool RequiresFloatStream {
        get {
            return _filterid is not null;
        }
    }

    /// <summary>
    /// With no filter set, the stream passes through untouched and nothing is added to the signal
    /// path.
    /// </summary>
    protected override AudioStream BuildImp(AudioEnv env, AudioStream stream, List<SignalPathElement> signal_path) {
        if (_filterid is null) {
            return stream;
        }

        // Specs are cached, so a failed parse is only retried after the cache is reset.
        if (_lazyspecs is null) {
            var data = File.ReadAllBytes(GetFilterPath(_config._module, _filterid));
            var result = ConvolutionFilterParser.Parse(_filename, data);
            if (!result.IsSuccess) {
                Debug.WriteWarning("[dspengine] failed to load convolution filter {0} from {1}", _filename, GetFilterPath(_config._module, _filterid));
                foreach (var err in result.Errors) {
                    Debug.WriteWarning("[dspengine]     {0}", err.ToString());
                }
            }
            _lazyspecs = result.Specs;
        }
        // If parsing yielded no specs, the stream passes through unchanged instead of building an
        // empty convolution.
        if (_lazyspecs is null) {
            return stream;
        }
        // The conversion to float happens only once a filter will actually be applied, which
        // matches RequiresFloatStream.
        stream = _config.EnsureFloatStream(env, stream, signal_path);
        var convstream = new ConvolutionStream(env, stream, _lazyspecs);
        signal_path.Add(new ConvolutionSignalPathElement(convstream.PathCount, convstream.TapCount));
        return convstream;
    }

    protected override void OnChanged() {
        FireEvent(ChangedEvent, h => h(this));
        base.OnChanged();
    }

    event Action<Eldelin.Broker.Api.ConvolutionItem> Eldelin.Broker.Api.ConvolutionItem.Changed {
        add { AddHandler(ChangedEvent, value); }
        remove { RemoveHandler(ChangedEvent, value); }
    }

}
