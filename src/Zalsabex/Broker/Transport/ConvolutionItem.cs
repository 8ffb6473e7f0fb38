/*
 * Keeps a convolution DSP item whose filter file lives under the database's Core/Convolution
 * directory, named by a generated id, with the uploaded file name, id and SHA-1 hash mirrored in
 * the item's data dictionary. Uploads arrive whole or as chunks buffered per uuid. Parsing and the
 * file write run on a thread-pool worker; item state is then changed back on the worker's posting
 * context, and the caller's callback is posted to the client context. BuildImp parses the stored
 * file lazily when no specs are cached and inserts a ConvolutionStream after a float conversion.
 */
namespace Zalsabex.Broker.Transport;

using Base;
using Base.IO;
using ICSharpCode.SharpZipLib.Zip;
using Zalsabex;
using Zalsabex.Audio;
using Zalsabex.Broker;
using Zalsabex.Broker.Api;
using Zalsabex.JSONExtensions;
using Eldelin;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;

public class ConvolutionItem : DspConfigItemImpBase<ConvolutionItem>, Zalsabex.Broker.Api.ConvolutionItem
{
    /// <summary>
    /// Shared by all instances; handlers arrive through the explicit Changed event below and are
    /// fired from OnChanged.
    /// </summary>
    static Concurrency.Event<Action<Zalsabex.Broker.Api.ConvolutionItem>> ChangedEvent = new Concurrency.Event<Action<Zalsabex.Broker.Api.ConvolutionItem>>();

    /// <summary>
    /// Maps an upload uuid to its original file name and a growing buffer. An entry stays until
    /// BeginUploadFilter's five-minute timer removes it, since EndUploadFilter only reads it.
    /// </summary>
    private readonly Dictionary<string, (string, MemoryStream)> _upload_filters = new Dictionary<string, (string, MemoryStream)>();

    private string _filename;
    private string _filterid;
    /// <summary>
    /// Cached parse result for the current filter; null means BuildImp must read and parse the file
    /// again.
    /// </summary>
    private IList<ConvolutionFilterSpec> _lazyspecs;
    /// <summary>
    /// Tap count from the last built ConvolutionStream; 0 means none, which LastTapCount reports as
    /// null.
    /// </summary>
    private int _last_tap_count = 0;


    public ConvolutionItem(DspConfig config, JDictionary data) : base(config, data, true)
    {
        _filename = data.GetOptString("filter_filename");
        _filterid = data.GetOptString("filter_id");
        // Data that names a filter whose file is gone is cleared here, so BuildImp never tries to
        // read a missing file.
        if (_filterid != null && !File.Exists(GetFilterPath(_config._module, _filterid))) {
            _Clear();
        }
        // Created up front so that UploadFilter's File.WriteAllBytes into this directory has a
        // target.
        var dir = Path.Combine(_config._module._state.Config.DatabaseLocation, "Core", "Convolution");
        if (!Directory.Exists(dir)) {
            Directory.CreateDirectory(dir);
        }
        // Loaded data without a filter_hash gets one computed from the stored file, and Update is
        // called so the added key is stored.
        if (MigrateConvolutionItem(_config._module, data)) {
            Update(null, false);
        }
    }

    internal static void MigrateDspConfigIfNeeded(Module module, JDictionary data)
    {
        // check if we might have to upgrade data
        foreach (JDictionary item in data.GetList("items")) {
            if (item.GetString("type") == "convolution") {
                MigrateConvolutionItem(module, item);
            }
        }
    }

    /// <summary>
    /// Returns true only when a hash was added. A read failure is swallowed and returns false,
    /// leaving the data unchanged, so the same migration is attempted again on the next load.
    /// </summary>
    internal static bool MigrateConvolutionItem(Module module, JDictionary data)
    {
        var filterid = data.GetOptString("filter_id");
        if (filterid != null && !data.ContainsKey("filter_hash")) {
            try {
                var bytes = File.ReadAllBytes(GetFilterPath(module, filterid));
                data["filter_hash"] = Convert.ToHexStringLower(SHA1.HashData(bytes));
                return true;
            } catch {
            }
        }
        return false;
    }

    internal static void DeleteFilterFile(Module module, JDictionary item)
    {
        var filterid = item.GetOptString("filter_id");
        if (filterid != null) {
            var path = GetFilterPath(module, filterid);
            try {
                File.Delete(path);
            } catch {
            }
            // The data fields are cleared even when the delete threw, so the item no longer refers
            // to the file.
            item["filter_id"] = null;
            item["filter_filename"] = null;
            item["filter_hash"] = null;
        }
    }

    internal static void DuplicateFilterFile(Module module, JDictionary item)
    {
        var filterid = item.GetOptString("filter_id");
        if (filterid != null) {
            // The new id keeps the old id's extension, e.g. "x.zip" becomes 32 hex digits followed
            // by ".zip".
            var newfilterid = Guid.NewGuid().ToString("n") + LongPath.GetExtension(filterid);
            var path = GetFilterPath(module, filterid);
            var newpath = GetFilterPath(module, newfilterid);
            try {
                File.Copy(path, newpath);
                // Filename and hash are kept because the copy has the same bytes.
                item["filter_id"] = newfilterid;
            } catch (Exception e) {
                Debug.WriteWarning("[dspengine] failed to copy convolution file {0} => {1}: {2}", path, newpath, e.Message);
                item["filter_id"] = null;
                item["filter_filename"] = null;
                item["filter_hash"] = null;
            }
        }
    }

    private static string GetFilterPath(Module module, string filterid)
    {
        return Path.Combine(module._state.Config.DatabaseLocation, "Core", "Convolution", filterid);
    }

    public string FilterName {
        // Extension is stripped from the uploaded name, e.g. "room.wav" gives "room".
        get { return Read(delegate (ConvolutionItem self) { return self._filename == null ? null : LongPath.GetFileNameWithoutExtension(self._filename); }); }
    }

    internal string FilterId {
        get { return _filterid; }
    }

    internal string FilterPath {
        get { return _filterid != null ? GetFilterPath(_config._module, _filterid) : null; }
    }

    public void BeginUploadFilter(string uuid, string filename)
    {
        Post(delegate (Concurrency.ClientContext clientcx) {
            Log.WriteTrace("[convolution] begin upload filter " + uuid);
            _upload_filters[uuid] = (filename, new MemoryStream());
            // The timer fires whether or not the upload ended; an EndUploadFilter after five
            // minutes reports NotFound.
            CallingThread.Current.AddOneShotTimer(TimeSpan.FromMinutes(5), () => _upload_filters.Remove(uuid));
        });
    }

    public bool SupportsChunkedFilterUpload {
        get { return true; }
    }

    public void UploadFilterChunk(string uuid, byte[] filterdata)
    {
        Post(delegate (Concurrency.ClientContext clientcx) {
            Log.WriteTrace($"[convolution] upload filter chunk {uuid} {filterdata.Length} bytes");
            if (_upload_filters.TryGetValue(uuid, out var upload)) {
                // Chunks are appended in the order they were posted; a chunk for an unknown or
                // expired uuid is dropped.
                upload.Item2.Write(filterdata, 0, filterdata.Length);
            }
        });
    }

    public void EndUploadFilter(string uuid, ResultCallback<Zalsabex.Broker.Api.ConvolutionFilterParseResult> cb_result)
    {
        Post(delegate (Concurrency.ClientContext clientcx) {
            Log.WriteTrace("[convolution] end upload filter " + uuid);
            if (_upload_filters.TryGetValue(uuid, out var upload)) {
                // The whole buffer is parsed as one upload, and the result is reposted to the
                // client context captured at end time.
                UploadFilter(upload.Item1, upload.Item2.ToArray(), result => clientcx.Post(() => cb_result(result)));
            } else {
                clientcx.Post(() => cb_result(Base.Status.NotFound));
            }
        });
    }

    public void UploadFilter(string filename, byte[] data, ResultCallback<Zalsabex.Broker.Api.ConvolutionFilterParseResult> cb_result)
    {
        Post(delegate (Concurrency.ClientContext clientcx) {
            // Parsing and writing happen off the item's context; cx is used to get back onto it
            // before any field is touched.
            CallingThread.Current.DoThreadPoolWork(cx => {
                try {
                    var result = ConvolutionFilterParser.Parse(filename, data);
                    string filterid = null;
                    if (result.IsSuccess) {
                        // The file is written only for a successful parse and before state
                        // changes, under a fresh id so no existing filter file is overwritten.
                        filterid = Guid.NewGuid().ToString("n") + LongPath.GetExtension(filename);
                        File.WriteAllBytes(GetFilterPath(_config._module, filterid), data);
                    }
                    cx.Post(() => {
                        if (result.IsSuccess) {
                            var ret = new Zalsabex.Broker.Api.ConvolutionFilterParseResult {
                                IsSuccess = true,
                            };

                            WriteBarrier();
                            // _Clear runs before the new id is assigned: it deletes the previous
                            // filter's file by the old _filterid, and doing it later would delete
                            // the new file.
                            _Clear();
                            // The specs from this parse are cached so the next BuildImp does not
                            // parse the file again.
                            _lazyspecs = result.Specs;
                            kdc["filter_filename"] = _filename = filename;
                            kdc["filter_id"] = _filterid = filterid;
                            // Same hash form as MigrateConvolutionItem computes from the file.
                            kdc["filter_hash"] = Convert.ToHexStringLower(SHA1.HashData(data));
                            Update(null, false);

                            clientcx.Post(() => cb_result(ret));

                        } else {
                            var ret = new Zalsabex.Broker.Api.ConvolutionFilterParseResult {
                                IsSuccess = false,
                            };

                            Debug.WriteWarning("[dspengine] failed to upload convolution filter {0}", filename);
                            foreach (var error in result.Errors) {
                                Debug.WriteWarning("[dspengine]     {0}", error);
                            }

                            // Parser errors are copied into the API error type for the caller; the
                            // loop above only logs them.
                            foreach (var error in result.Errors) {
                                ret.Errors.Add(new Zalsabex.Broker.Api.ConvolutionFilterParseError {
                                    FileName = error.FileName,
                                    LineNumber = error.LineNumber,
                                    ErrorKey = error.ErrorKey,
                                    Value = error.Value,
                                });
                            }

                            clientcx.Post(() => cb_result(ret));
                        }
                    });

                } catch (Exception e) {
                    Log.WriteException("loading convolution filter: ", e);
                    cx.Post(() => {
                        var ret = new Zalsabex.Broker.Api.ConvolutionFilterParseResult {
                            IsSuccess = false,
                        };
                        ret.Errors.Add(new Zalsabex.Broker.Api.ConvolutionFilterParseError {
                            FileName = filename,
                            ErrorKey = (e is ZipException) ? "unreadable_zip_file" : "unexpected_error",
                        });

                        clientcx.Post(() => cb_result(ret));
                    });
                }
            });
        });
    }

    public void Clear(ResultCallback cb_result)
    {
        Post(delegate (Concurrency.ClientContext clientcx) {
            WriteBarrier();
            _Clear();
            Update(null, false);
            clientcx.Post(() => cb_result(Base.Status.Success));
        });
    }

    private void _Clear()
    {
        if (_filterid != null) {
            try {
                File.Delete(GetFilterPath(_config._module, _filterid));
            } catch {
            }
        }
        // Only the name and id keys are removed; UploadFilter writes filter_hash itself right
        // after calling this.
        kdc.Remove("filter_filename");
        kdc.Remove("filter_id");
        _filename = null;
        _filterid = null;
        _lazyspecs = null;
        _last_tap_count = 0;
    }

    event Action<Zalsabex.Broker.Api.ConvolutionItem> Zalsabex.Broker.Api.ConvolutionItem.Changed {
        add { AddHandler(ChangedEvent, value); }
        remove { RemoveHandler(ChangedEvent, value); }
    }

    internal int? LastTapCount {
        get { return (_last_tap_count > 0) ? _last_tap_count : null; }
    }

    public override bool HasMQACompatibleDSP { get { return _filterid != null; } }

    public override bool HasMQAIncompatibleDSP { get { return false; } }

    /// <summary>
    /// Float samples are needed only when a filter is set, matching BuildImp's early return.
    /// </summary>
    public override bool RequiresFloatStream { get { return _filterid != null; } }

    protected override AudioStream BuildImp(AudioEnv env, AudioStream stream, List<SignalPathElement> signal_path)
    {
        // Without a filter the stream passes through and no signal path element is added.
        if (_filterid == null) {
            return stream;
        }

        // Specs are cached as null at construction, so the first build after load parses the
        // stored file here; a failed parse is logged and its Specs stored as they are.
        if (_lazyspecs == null) {
            var bytes = File.ReadAllBytes(GetFilterPath(_config._module, _filterid));
            var result = ConvolutionFilterParser.Parse(_filename, bytes);
            if (!result.IsSuccess) {
                Eldelin.Debug.WriteWarning("[dspengine] failed to load convolution filter {0} from {1}", _filename, GetFilterPath(_config._module, _filterid));

                foreach (var error in result.Errors) {
                    Eldelin.Debug.WriteWarning("[dspengine]     {0}", error);
                }
            }

            _lazyspecs = result.Specs;
        }

        // When the parse produced no specs the stream passes through unconverted.
        if (_lazyspecs == null) {
            return stream;
        }

        // Conversion happens only once a convolution will run, and may itself add an element to
        // signal_path.
        stream = _config.EnsureFloatStream(env, stream, signal_path);
        var conv = new ConvolutionStream(env, stream, _lazyspecs);
        signal_path.Add(new ConvolutionSignalPathElement(conv.PathCount, conv.TapCount));
        // Recorded so LastTapCount reflects the stream most recently built.
        _last_tap_count = conv.TapCount;
        stream = conv;
        return stream;
    }

    protected override void OnChanged()
    {
        // The item-specific Changed handlers run before the base class notification.
        FireEvent(ChangedEvent, h => h(this));
        base.OnChanged();
    }
}
