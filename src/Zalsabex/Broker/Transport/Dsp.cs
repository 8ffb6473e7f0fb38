/*
 * Holds two types that share no state. A headroom item stores a gain in dB and a
 * clipping-indicator flag in its data dictionary and, when the gain is nonzero, adds a gain stage
 * to the audio pipeline. A preset class manages one preset file on disk. It downloads the file,
 * reads its header to learn the preset version, re-downloads when the remote version text differs,
 * and decrypts the payload for use. The cached _version is null whenever no readable file is
 * present, and both EnsureDownloaded and CheckForUpdate decide what to do from it.
 */
using BinaryHelper = Zalsabex.Broker.Remoting.RemotingUtils;

namespace Zalsabex.Broker.Transport
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using Zalsabex.Audio;

    using Zalsabex.JSONExtensions;
    using Base;
    using Eldelin;
    using Zalsabex.Broker.Api;
    using Zalsabex.Concurrency;
    using Utils = Base.Utils;

    public class HeadroomAdjustmentItem : DspConfigItemImpBase<HeadroomAdjustmentItem>
        , Zalsabex.Broker.Api.HeadroomAdjustmentItem
    {
        private bool _enable_clipping_indicator;
        private double _gain_db;

        public HeadroomAdjustmentItem(DspConfig config, JDictionary data)
            : base(config, data, false)
        {
            // Removal is turned off, so callers checking SupportsRemove will not offer to delete
            // this item.
            SupportsRemove = false;

            // Missing keys give the defaults: indicator off and a gain of -3 dB, which by itself
            // makes the item alter audio.
            _enable_clipping_indicator = kdc.GetOptBool("enable_clipping_indicator") ?? false;
            _gain_db = kdc.GetOptDouble("gain_db") ?? -3;
        }

        #region Gain Db
        public bool SupportsGainDb => true;

        /// <summary>
        /// SetGainDb clamps requests to this range; GainDbStep is only advertised to callers.
        /// </summary>
        public double MinGainDb => -30;
        public double MaxGainDb => 0;
        public double GainDbStep => 0.1;

        internal double GainDb => _gain_db;
        /// <summary>
        /// The interface getter goes through Read, while the internal GainDb above reads the field
        /// directly.
        /// </summary>
        double Zalsabex.Broker.Api.HeadroomAdjustmentItem.GainDb => Read((HeadroomAdjustmentItem self) => self._gain_db);

        public void SetGainDb(double value, ResultCallback cb_result)
            => Post((ClientContext clientcx) =>
            {
                // NaN and infinities are rejected outright rather than clamped, and the callback
                // gets InvalidArgument.
                if (!double.IsFinite(value))
                {
                    clientcx.Post(() => cb_result(Status.InvalidArgument));
                    return;
                }

                // Out-of-range values are clamped, not rejected: 5 becomes 0 and -45 becomes -30,
                // and both still report Success.
                if (value > MaxGainDb)
                {
                    value = MaxGainDb;
                }
                if (value < MinGainDb)
                {
                    value = MinGainDb;
                }

                // An unchanged value skips WriteBarrier, the kdc write and Update, but the caller
                // is still told Success.
                if (_gain_db != value)
                {
                    WriteBarrier();
                    // Field and kdc are assigned in one expression, so the stored data always
                    // matches the live value after a change.
                    kdc["gain_db"] = _gain_db = value;
                    Update();
                }
                
                // The callback is handed to clientcx.Post instead of being called directly from
                // inside the Post body.
                clientcx.Post(() => cb_result(Status.Success));
            });
        #endregion

        #region Clipping Indicator
        public bool SupportsClippingIndicator => true;

        internal bool ClippingIndicator
        {
            get => _enable_clipping_indicator;
            set { _enable_clipping_indicator = value; }
        }
        bool Zalsabex.Broker.Api.HeadroomAdjustmentItem.ClippingIndicator => Read((HeadroomAdjustmentItem self) => self._enable_clipping_indicator);

        public void SetClippingIndicator(bool value, ResultCallback cb_result)
            => Post((ClientContext clientcx) =>
            {
                // No validation is needed for a bool, so only the equality check guards the write
                // and Update.
                if (_enable_clipping_indicator != value)
                {
                    WriteBarrier();
                    kdc["enable_clipping_indicator"] = _enable_clipping_indicator = value;
                    Update();
                }

                clientcx.Post(() => cb_result(Status.Success));
            });
        #endregion

        #region Pipeline
        /// <summary>
        /// Any nonzero gain counts as compatible processing, while an exact 0 dB makes the item a
        /// pass-through for these flags.
        /// </summary>
        public override bool HasMQACompatibleDSP
            => _gain_db != 0;

        /// <summary>
        /// This item never reports incompatible processing, whatever its settings.
        /// </summary>
        public override bool HasMQAIncompatibleDSP
            => false;

        /// <summary>
        /// Float conversion is requested only when a gain stage will actually be built below.
        /// </summary>
        public override bool RequiresFloatStream
            => _gain_db != 0;

        protected override AudioStream BuildImp(AudioEnv env, AudioStream stream, List<SignalPathElement> signal_path)
        {
            // Reporting is only ever switched on here; with the flag off this item leaves env's
            // setting as it found it.
            if (_enable_clipping_indicator)
            {
                env.EnableSamplesClippedReporting = true;
            }

            if (_gain_db != 0)
            {
                // The stream is converted to float before the gain stage, matching
                // RequiresFloatStream.
                stream = _config.EnsureFloatStream(env, stream, signal_path);
                // The dB setting is converted to a linear factor for GainStream, while the signal
                // path entry records the dB value.
                stream = new GainStream(env, stream, AudioStreamUtil.DbGainToLinearGain(_gain_db));
                signal_path.Add(new HeadroomGainSignalPathElement(SignalPathQuality.HighQuality, _gain_db));
            }

            return stream;
        }
        #endregion

        #region Changed
        private static Event<Action<Zalsabex.Broker.Api.HeadroomAdjustmentItem>> ChangedEvent = new Event<Action<Zalsabex.Broker.Api.HeadroomAdjustmentItem>>();
        protected override void OnChanged()
        {
            // Interface subscribers receive this item before the base class runs its own change
            // handling.
            FireEvent(ChangedEvent, (h) => h(this));
            base.OnChanged();
        }

        event Action<Zalsabex.Broker.Api.HeadroomAdjustmentItem> Zalsabex.Broker.Api.HeadroomAdjustmentItem.Changed
        {
            add { AddHandler(ChangedEvent, value); }
            remove { RemoveHandler(ChangedEvent, value); }
        }
        #endregion
    }

    public class AudezePreset : SharedObject<AudezePreset, TransportThread>, Zalsabex.Broker.Api.AudezePreset
    {
        private readonly Module _module;

        private readonly string _presetkey;
        private readonly string _filterkey;
        private readonly string _modelname;
        private int? _version;

        /// <summary>
        /// Every path below derives from the configured database location and the filter key, so
        /// two presets with the same filter key share one file.
        /// </summary>
        private string PresetsDir => System.IO.Path.Combine(this._module._state.Config.DatabaseLocation, "Core", "AudezePresets");
        private string PresetUrl => "https://download.example/dsp_assets/audeze/" + this._filterkey + ".preset";
        private string VersionUrl => "https://download.example/dsp_assets/audeze/" + this._filterkey + ".version";
        private string PresetPath => System.IO.Path.Combine(this.PresetsDir, this._filterkey + ".preset");

        /// <summary>
        /// Reads the whole file, checks the header the same way _LoadVersion does, skips the
        /// version field and returns the decrypted payload. Read or format errors propagate to the
        /// caller.
        /// </summary>
        [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "<Pending>")]
        internal byte[] PresetData
        {
#pragma warning disable CA2201 // Do not raise reserved exception types
#pragma warning disable CA1513 // Use 'ObjectDisposedException.ThrowIf' instead of explicitly throwing a new exception instance
            get
            {
                var bytes = System.IO.File.ReadAllBytes(this.PresetPath);
                int pos = 0;
                // The header layout is an integer format version that must be 1, then a type
                // string limited to three accepted names, then the preset version, then the
                // encrypted byte array.
                int file_version = BinaryHelper.ReadInteger(bytes, ref pos);
                if (file_version != 1)
                {
                    throw new InvalidVersionException();
                }

                var preset_type = BinaryHelper.ReadString(bytes, ref pos);
                if (preset_type != "audeze_preset" && preset_type != "audeze_spatial_preset" && preset_type != "audeze_spatial_hrtf")
                {
                    throw new System.Exception($"invalid preset type: {preset_type} (expected audeze_preset | audeze_spatial_hrtf | audeze_spatial_preset)");
                }

                int version = BinaryHelper.ReadInteger(bytes, ref pos);
                return Decrypt(BinaryHelper.ReadByteArray(bytes, ref pos));
            }
#pragma warning restore CA1513 // Use 'ObjectDisposedException.ThrowIf' instead of explicitly throwing a new exception instance
#pragma warning restore CA2201 // Do not raise reserved exception types
        }

        /// <summary>
        /// True as soon as the file exists, even if its header cannot be parsed and _version is
        /// null.
        /// </summary>
        public bool IsDownloaded => this.PresetPath != null && System.IO.File.Exists(this.PresetPath);

        /// <summary>
        /// Uses AES with a 128-bit key and block and the platform default mode and padding, then
        /// copies the decrypted stream into memory.
        /// </summary>
        public static byte[] Decrypt(byte[] blob)
        {
            byte[] iv = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
            byte[] key = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

            System.Security.Cryptography.Aes cx = System.Security.Cryptography.Aes.Create();
            cx.KeySize = 128;
            cx.BlockSize = 128;
            cx.IV = iv;
            cx.Key = key;

            using (System.IO.MemoryStream infile = new System.IO.MemoryStream(blob))
            using (var stream = new System.Security.Cryptography.CryptoStream(infile, cx.CreateDecryptor(), System.Security.Cryptography.CryptoStreamMode.Read))
            using (var outf = new System.IO.MemoryStream())
            {
                Utils.CopyStream(stream, outf);
                return outf.ToArray();
            }
        }

        public AudezePreset(Module module, string presetkey, string filterkey, string? modelname = null)
        {
            this._module = module;
            this._presetkey = presetkey;
            this._filterkey = filterkey;
            this._modelname = modelname;
            // Loads the version at construction, so an existing file is recognised without any
            // network access.
            this._LoadVersion();
        }

        public override string ToString() => $"AudezePreset[preset={this._presetkey} filter={this._filterkey}]";

        /// <summary>
        /// Sets _version from the file header, or leaves it unset when the file is absent. Any read
        /// or format failure is logged and clears it to null.
        /// </summary>
        private void _LoadVersion()
        {
            try
            {
                if (System.IO.File.Exists(this.PresetPath))
                {
                    using var infile = System.IO.File.OpenRead(this.PresetPath);
                    var buf = new byte[512];
                    // Reads at most the first 512 bytes, since only the header fields are parsed;
                    // a 300-byte file is read in full.
                    infile.ReadExactly(buf, 0, (int)Math.Min(infile.Length, (long)buf.Length));

                    int pos = 0;
                    int file_version = BinaryHelper.ReadInteger(buf, ref pos);
                    if (file_version != 1)
                    {
                        throw new InvalidVersionException();
                    }

                    var preset_type = BinaryHelper.ReadString(buf, ref pos);
                    if (preset_type != "audeze_preset" && preset_type != "audeze_spatial_preset" && preset_type != "audeze_spatial_hrtf")
                    {
                        throw new System.Exception($"invalid preset type: {preset_type} (expected audeze_preset | audeze_spatial_hrtf | audeze_spatial_preset)");
                    }
                    this._version = BinaryHelper.ReadInteger(buf, ref pos);
                }
            }
#pragma warning disable CA1031 // Do not catch general exception types
            catch (Exception e)
            {
                Debug.WriteWarning("[audeze_presets] failed to load version from {0}: {1}", this.PresetPath, e);
                this._version = null;
            }
#pragma warning restore CA1031 // Do not catch general exception types
        }

        /// <summary>
        /// Blocks on the HTTP call and the body read. Only status 200 counts as success; any other
        /// status throws.
        /// </summary>
        public static byte[] ReadAllBytes(string url)
        {
            using var http = EasyHttp.QueryAsync(System.Net.Http.HttpMethod.Get, new EasyHttp.Params
            {
                Url = url,
            }).Result;

            if (http.StatusCode != 200)
                throw new System.Exception($"Failed to ReadAllBytes({url}): ${http.StatusCode}");

            return http.GetByteBufferAsync().Result.ToArray();
        }

        /// <summary>
        /// Runs only for a preset whose version is already known. Any difference in version, older
        /// or newer, replaces the file.
        /// </summary>
        internal void CheckForUpdate()
        {
            if (!this._version.HasValue)
            {
                return;
            }

            try
            {
                // The version file's text is trimmed before parsing, so a trailing newline is
                // accepted.
                int ver = Utils.ParseInt(System.Text.Encoding.UTF8.GetString(ReadAllBytes(this.VersionUrl)).Trim());
                if (ver != this._version.GetValueOrDefault())
                {
                    Log.WriteTrace("[audeze_presets] updating {0} from {1} => {2}", this._filterkey, this._version, ver);
                    // The file is overwritten first and _version updated only afterwards, so a
                    // failed download leaves the old version recorded. The failure is logged
                    // below.
                    System.IO.File.WriteAllBytes(this.PresetPath, ReadAllBytes(this.PresetUrl));
                    this._version = ver;
                }
            }
#pragma warning disable CA1031 // Do not catch general exception types
            catch (Exception e)
            {
                Log.WriteWarning("[audeze_presets] failed to check for update from {0}: {1}", this.PresetUrl, e);
            }
#pragma warning restore CA1031 // Do not catch general exception types
        }

        public void EnsureDownloaded(ResultCallback cb_result)
        {
            // A known version answers at once, synchronously on the calling thread.
            if (this._version.HasValue)
            {
                cb_result(Status.Success);
                return;
            }

            // The download runs as thread-pool work, and the result is posted back through cx.
            CallingThread.Current.DoThreadPoolWork(cx =>
            {
                try
                {
#pragma warning disable CA1303 // Do not pass literals as localized parameters
                    Debug.WriteTrace("[audeze_presets] downloading " + this.PresetUrl);
#pragma warning restore CA1303 // Do not pass literals as localized parameters
                    // Creates the presets folder on first use, because WriteAllBytes does not
                    // create missing folders.
                    System.IO.Directory.CreateDirectory(this.PresetsDir);
                    System.IO.File.WriteAllBytes(this.PresetPath, ReadAllBytes(this.PresetUrl));
                    // Re-reading the header is what validates the download: a file that saves but
                    // does not parse reports NetworkError.
                    this._LoadVersion();
                    if (this._version.HasValue)
                        cx.Post(() => cb_result(Status.Success));
                    else
                        cx.Post(() => cb_result(Status.NetworkError));
                }
                catch (System.Exception e)
                {
                    // Every exception, including disk errors, is reported to the caller as
                    // NetworkError.
                    Debug.WriteWarning("[audeze_presets] download failed: " + e);
                    cx.Post(() => cb_result(Status.NetworkError));
                }
            });
        }

        #region Properties
        public string FilterKey => this._filterkey;
        public string PresetKey => this._presetkey;
        public string ModelName => this._modelname;
        #endregion

        #region Changed
        /// <summary>
        /// OnChanged fires this event for interface subscribers registered through the Changed
        /// accessors below.
        /// </summary>
        private static Event<Action<Zalsabex.Broker.Api.AudezePreset>> ChangedEvent = new();
        private void OnChanged()
        {
            FireEvent(ChangedEvent, h => h(this));
        }

        event Action<Zalsabex.Broker.Api.AudezePreset> Zalsabex.Broker.Api.AudezePreset.Changed
        {
            add { AddHandler(ChangedEvent, value); }
            remove { RemoveHandler(ChangedEvent, value); }
        }
        #endregion
    }
}
