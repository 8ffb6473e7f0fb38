/*
 * Turns one mDNS discovery result for an AirPlay receiver into a typed description of what the
 * receiver supports. The constructor takes the identity and addressing fields from the discovery
 * data and builds a stable device id. ParseProperties then decodes the TXT-record key/value pairs
 * into codecs, encryption, metadata, transports, versions, feature and status bit flags, and group
 * membership. Several results are derived from others in a fixed order, so that order has to be
 * kept. ParseProperties and the string-building getters share one lock, and IsEquivalentTo
 * compares two snapshots field by field.
 */
using Base;
using Zalsabex.Audio.Mdns;
using Eldelin;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Utils = Base.Utils;

namespace Zalsabex.Audio.AirPlay.Legacy
{
    /// <summary>
    /// Holds addressing data from discovery plus capabilities decoded from TXT properties. Until
    /// ParseProperties succeeds, the capability members keep their defaults: empty lists, null
    /// Transport, and zero or false values.
    /// </summary>
    public class AirPlayDeviceData
    {
        /// <summary>
        /// Taken by ParseProperties, DisplayName, ShortDisplayString and ToString. Monitor locks
        /// are reentrant, so ShortDisplayString can call DisplayName while it already holds the
        /// lock. The plain auto-property getters are read without the lock.
        /// </summary>
        private readonly object _lock = new object();

        /// <summary>
        /// Sets the three capability lists to empty so they are never null before ParseProperties
        /// runs. Transport is not set here and stays null.
        /// </summary>
        public AirPlayDeviceData(MdnsDiscoveryData mdata)
        {
            this.SupportedCodecs = new List<AirPlayCodec>();
            this.SupportedEncryption = new List<AirPlayEncryption>();
            this.SupportedMetadata = new List<AirPlayMetadata>();
            Name = mdata.Name;
            // Computed from the same discovery data, so DeviceId may gain a "deviceid@" prefix
            // that mdata.DeviceId lacks.
            DeviceId = GetAirPlayDeviceId(mdata);

            this.Address = mdata.Address;
            this.MdnsResponderAddress = mdata.ResponderAddress;
            this.Port = mdata.Port;
            ExpirationUtc = mdata.ExpirationUtc;
            TTL = mdata.TTL;
            // Checked against the raw discovery id, not the rewritten DeviceId, so a service found
            // under "_airplay" stays false even after GetAirPlayDeviceId renames it to "_raop".
            SeenAsAirPlay1 = mdata.DeviceId.Contains("_raop");
        }
        public string DisplayName
        {
            get
            {
                lock (_lock)
                {
                    var at = DeviceId.IndexOf('@');
                    string sn = DeviceId;
                    if (at != -1)
                    {
                        sn = DeviceId.Substring(at + 1);
                    }
                    if (sn.EndsWith("._raop._tcp.local", StringComparison.Ordinal))
                    {
                        // The literal differs from the one tested above, but both are 17
                        // characters, so exactly the tested suffix is removed, including its
                        // leading dot.
                        sn = sn.Substring(0, sn.Length - "_raop._tcp._local".Length);
                    }
                    else if (sn.EndsWith("._airplay._tcp.local", StringComparison.Ordinal))
                    {
                        sn = sn.Substring(0, sn.Length - "_airplay._tcp._local".Length);
                    }
                    return sn;
                }
            }
        }
        public string Name { get; set; }
        public string DeviceId { get; internal set; }
        public IPAddress Address { get; set; }
        public IPAddress MdnsResponderAddress { get; set; }
        public int Port { get; set; }
        /// <summary>
        /// Builds a new endpoint on every call. It prefers the mDNS responder's address and falls
        /// back to Address when the responder address is null.
        /// </summary>
        public System.Net.IPEndPoint EndPoint
        {
            get
            {
                return new IPEndPoint(MdnsResponderAddress ?? this.Address, this.Port);
            }
        }
        public DateTime LastSeen { get; set; }

        public int Channels { get; private set; }

        public IList<AirPlayCodec> SupportedCodecs { get; private set; }
        public IList<AirPlayEncryption> SupportedEncryption { get; private set; }
        public IList<AirPlayMetadata> SupportedMetadata { get; private set; }

        public bool RequiresPassword { get; private set; }
        public bool RequiresOneTimePairing { get; private set; }

        public bool RequiresVerification { get; private set; }

        public bool RequiresAuthSetup { get; private set; }

        // Audio capabilities
        public int SampleRate { get; private set; }
        public int BitsPerSample { get; private set; }

        public IList<AirPlayTransport> Transport { get; private set; }

        public string Version { get; private set; }

        public System.Version OSVersion { get; private set; }

        public string Model { get; private set; }
        public string Manufacturer { get; private set; }
        public bool SupportsVolumeControl { get; private set; }

        public bool SupportsInitialVolume { get; private set; }

        public bool SupportsMuteCommand { get; private set; }

        public string PublicKey { get; private set; }

        public AirPlayFeatureFlags Features { get; private set; }

        public AirPlayStatusFlags StatusFlags { get; private set; }

        public int AirPlayVersion { get; private set; }
        public decimal ProtocolVersion { get; private set; }

        public string TightSyncUuid { get; private set; }

        public string PublicGroupId { get; private set; }

        public bool IsPublicGroupLeader { get; private set; }

        public bool SeenAsAirPlay1 { get; set; }

        public DateTime ExpirationUtc { get; set; }
        public int TTL { get; set; }

        /// <summary>
        /// Reads the tight-sync leader bit from the StatusFlags decoded by ParseProperties.
        /// </summary>
        public bool IsTSGroupLeader
        {
            get
            {
                return (StatusFlags & AirPlayStatusFlags.TightSyncIsGroupLeader) != 0;
            }
        }

        /// <summary>
        /// A public group id takes precedence over the tight-sync id. The result is null when the
        /// device reported neither.
        /// </summary>
        public string GroupId
        {
            get
            {
                return PublicGroupId ?? TightSyncUuid;
            }
        }

        /// <summary>
        /// Uses the same precedence as GroupId. With a public group only the "igl" answer counts;
        /// with only a tight-sync id the status-flag bit counts; with neither the device is not a
        /// leader.
        /// </summary>
        public bool IsGroupLeader
        {
            get
            {
                if (PublicGroupId != null)
                {
                    return IsPublicGroupLeader;
                }
                else if (TightSyncUuid != null)
                {
                    return IsTSGroupLeader;
                }

                return false;
            }
        }

        /// <summary>
        /// Compares every identity and capability field, with list members compared in order. The
        /// checks are joined with &amp;&amp;, so evaluation stops at the first mismatch. LastSeen,
        /// ExpirationUtc, TTL, ProtocolVersion, PublicKey, Manufacturer and the volume and mute
        /// support flags are not compared.
        /// </summary>
        public bool IsEquivalentTo(AirPlayDeviceData other)
        {
            return
                Name == other.Name &&
                DeviceId == other.DeviceId &&
                Address.Equals(other.Address) &&
                MdnsResponderAddress.Equals(other.MdnsResponderAddress) &&
                Port == other.Port &&
                EndPoint.Equals(other.EndPoint) &&
                Channels == other.Channels &&
                SupportedCodecs.SequenceEqual(other.SupportedCodecs) &&
                SupportedEncryption.SequenceEqual(other.SupportedEncryption) &&
                SupportedMetadata.SequenceEqual(other.SupportedMetadata) &&
                RequiresPassword == other.RequiresPassword &&
                RequiresOneTimePairing == other.RequiresOneTimePairing &&
                RequiresVerification == other.RequiresVerification &&
                RequiresAuthSetup == other.RequiresAuthSetup &&
                SampleRate == other.SampleRate &&
                BitsPerSample == other.BitsPerSample &&
                Transport.SequenceEqual(other.Transport) &&
                Version == other.Version &&
                Object.Equals(OSVersion, other.OSVersion) &&
                GroupId == other.GroupId &&
                IsGroupLeader == other.IsGroupLeader &&
                Features == other.Features &&
                StatusFlags == other.StatusFlags &&
                Model == other.Model;
        }

        private static readonly char[] _comma = new char[] { ',' };

        // last unparseable OS version seen per device, so each is logged only once
        private static readonly ConcurrentDictionary<string, string> _unreadable_os_versions = new ConcurrentDictionary<string, string>();

        /// <summary>
        /// Keeps only a leading major and optional minor number. "17.4.1" gives 17.4, " 9" gives
        /// 9.0, and "abc" or null gives null. A minor part too large for int becomes 0, while a
        /// major part too large for int makes the result null.
        /// </summary>
        private static System.Version ParseOSVersion(string value)
        {
            var m = Regex.Match(value ?? "", @"^\s*(\d+)(?:\.(\d+))?");
            if (m.Success &&
                int.TryParse(m.Groups[1].Value, out var maj))
            {
                return new System.Version(maj, m.Groups[2].Success && int.TryParse(m.Groups[2].Value, out var min) ? min : 0);
            }

            return null;
        }

        /// <summary>
        /// Decodes the TXT properties into this object and returns true, or returns false after
        /// logging if anything throws. Fields assigned before an exception keep their new values.
        /// Derived results such as transport defaults, extra metadata, password requirements and
        /// AirPlay version depend on earlier steps, so they come last.
        /// </summary>
        public bool ParseProperties(ConcurrentDictionary<string, string> props)
        {
            // expects properties sourced from TXT record
            lock (_lock)
            {
                try
                {
                    this.Channels = GetIntValueOrDefault(props, "ch", 2);
                    // Each list is replaced wholesale from a comma-separated integer list.
                    // GetEnumList returns an empty list when the key is missing or any element
                    // fails to parse.
                    this.SupportedCodecs = GetEnumList(props, "cn", x => (AirPlayCodec)x);
                    this.SupportedEncryption = GetEnumList(props, "et", x => (AirPlayEncryption)x);
                    this.SupportedMetadata = GetEnumList(props, "md", x => (AirPlayMetadata)x);
                    // Only the case-insensitive text "true" sets the flag; anything else,
                    // including a null value, leaves it false. Later status-flag checks can still
                    // force it to true.
                    this.RequiresPassword = props.ContainsKey("pw") && (props["pw"] ?? "").ToLowerInvariant() == "true";
                    this.SampleRate = GetIntValueOrDefault(props, "sr", 44100);
                    this.BitsPerSample = GetIntValueOrDefault(props, "ss", 16);

                    if (props.TryGetValue("sf", out var sf))
                    {
                        // The first two characters of "sf" are skipped before hex parsing, so
                        // "0x44" is read as 0x44 = 68. A value shorter than two characters throws,
                        // and the general catch below turns that into a false return.
                        if (int.TryParse(sf.Substring(2), NumberStyles.HexNumber, null, out var sfval))
                        {
                            // Bit 0x200 sets verification. That bit, or bit 0x80 or bit 8, also
                            // forces a password requirement: for 0x288 all three apply, while 0x4
                            // leaves both flags as they were.
                            this.RequiresVerification = (sfval & 0x200) != 0;
                            if ((sfval & 0x80) != 0 || (sfval & 8) != 0 || this.RequiresVerification)
                                this.RequiresPassword = true;
                        }
                        else
                        {
                            Log.WriteWarning("[airplay/discovery] unable to parse SF value into an integer: {0}", sf);
                        }
                    }

                    // Always a fresh list, so Transport is non-null after this point even when
                    // "tp" is absent.
                    this.Transport = new List<AirPlayTransport>();
                    if (props.TryGetValue("tp", out var tp))
                    {
                        var parts = tp.Split(_comma, StringSplitOptions.RemoveEmptyEntries);
                        // Entries are trimmed and matched case-sensitively, so "TCP, UDP" gives
                        // TCP then UDP. Any other entry is skipped after a debug warning that
                        // shows the whole "tp" value.
                        foreach (var s3 in parts.Select(x => x.Trim()))
                        {
                            if (s3 == "TCP")
                            {
                                this.Transport.Add(AirPlayTransport.TCP);
                                continue;
                            }
                            if (s3 == "UDP")
                            {
                                this.Transport.Add(AirPlayTransport.UDP);
                                continue;
                            }
                            Debug.WriteWarning("unexpected value for tp: '" + props["tp"] + "'");
                        }
                    }

                    // "vs" wins over "srcvers". When neither key is present, Version is cleared
                    // and the later volume and mute checks are skipped.
                    if (props.TryGetValue("vs", out var vs))
                    {
                        this.Version = vs;
                    }
                    else if (props.TryGetValue("srcvers", out vs))
                    {
                        this.Version = vs;
                    }
                    else
                    {
                        this.Version = null;
                    }

                    if (props.TryGetValue("ov", out var ov) || props.TryGetValue("osvers", out ov))
                    {
                        OSVersion = ParseOSVersion(ov);

                        if (OSVersion == null)
                        {
                            // Warns once per device for each distinct unreadable value: the same
                            // bad string is logged again only after a different value was seen. A
                            // null DeviceId shares the "" slot.
                            if (!_unreadable_os_versions.TryGetValue(DeviceId ?? "", out var last) || last != ov)
                            {
                                Log.WriteWarning("[airplay/discovery] unable to parse the OS version of {0}: {1}", DeviceId, ov);
                                _unreadable_os_versions[DeviceId ?? ""] = ov;
                            }
                        }
                        else
                        {
                            // A successful parse clears the remembered bad value, so a later
                            // return of the same bad string is logged again.
                            _unreadable_os_versions.TryRemove(DeviceId ?? "", out var _unused);
                        }
                    }
                    else
                    {
                        OSVersion = null;
                    }


                    // "am" wins over "model"; neither present clears Model.
                    if (props.TryGetValue("am", out string s2))
                    {
                        this.Model = s2;
                    }
                    else if (props.TryGetValue("model", out s2))
                    {
                        this.Model = s2;
                    }
                    else
                    {
                        this.Model = null;
                    }

                    // optional
                    Manufacturer = GetStringValueOrDefault(props, "manufacturer", null);
                    PublicKey = GetStringValueOrDefault(props, "pk", null);

                    // Only sets the flag. Nothing in this method clears it, so once an object has
                    // seen MFiSAP the flag stays true on later calls.
                    if (SupportedEncryption.Contains(AirPlayEncryption.MFiSAP))
                    {
                        RequiresAuthSetup = true;
                    }

                    Features = AirPlayFeatureFlags.None;
                    if (props.TryGetValue("ft", out var ft))
                    {
                        var ftParts = ft.Split(',');
                        try
                        {
                            // Convert.ToUInt64 with base 16 accepts an optional "0x" prefix.
                            // "0x5A7FFFF7,0x1E" gives low word 0x5A7FFFF7 and high word 0x1E
                            // shifted into bits 32–63. A missing or malformed part is skipped on
                            // its own, so a single value sets only the low 32 bits.
                            ulong ft1 = Convert.ToUInt64(ftParts[0], 16);
                            Features |= (AirPlayFeatureFlags)ft1;
                        }
                        catch { }
                        try
                        {
                            ulong ft2 = Convert.ToUInt64(ftParts[1], 16);
                            Features |= (AirPlayFeatureFlags)(ft2 << 32);
                        }
                        catch { }
                    }

                    // When both "ft" and "features" are present, their bits are OR-ed together
                    // rather than one replacing the other.
                    if (props.TryGetValue("features", out ft))
                    {
                        var ftParts = ft.Split(',');
                        try
                        {
                            ulong ft1 = Convert.ToUInt64(ftParts[0], 16);
                            Features |= (AirPlayFeatureFlags)ft1;
                        }
                        catch { }
                        try
                        {
                            ulong ft2 = Convert.ToUInt64(ftParts[1], 16);
                            Features |= (AirPlayFeatureFlags)(ft2 << 32);
                        }
                        catch { }
                    }

                    StatusFlags = AirPlayStatusFlags.None;

                    // "sf" was already parsed above for the password bits. Here its first comma
                    // part fills StatusFlags, and "flags" is OR-ed in the same way. Unparseable
                    // parts are skipped.
                    if (props.TryGetValue("sf", out ft))
                    {
                        var sfsParts = ft.Split(',');
                        try
                        {
                            ulong f1 = Convert.ToUInt64(sfsParts[0], 16);
                            StatusFlags |= (AirPlayStatusFlags)f1;
                        }
                        catch { }
                    }
                    if (props.TryGetValue("flags", out ft))
                    {
                        var sfsParts = ft.Split(',');
                        try
                        {
                            ulong f1 = Convert.ToUInt64(sfsParts[0], 16);
                            StatusFlags |= (AirPlayStatusFlags)f1;
                        }
                        catch { }
                    }

                    // Parsed with invariant culture so "1.1" means 1.1 on any system locale. A
                    // missing or unparseable value gives 0.
                    if (props.TryGetValue("protovers", out var pv) && decimal.TryParse(pv, NumberStyles.Number, CultureInfo.InvariantCulture, out var pvval))
                    {
                        ProtocolVersion = pvval;
                    }
                    else
                    {
                        ProtocolVersion = 0m;
                    }

                    // Cleared first so that values left over from an earlier call cannot survive
                    // when the keys are now missing or empty.
                    this.TightSyncUuid = null;
                    this.PublicGroupId = null;
                    this.IsPublicGroupLeader = false;
                    if (props.TryGetValue("tsid", out var tsid))
                    {
                        if (!string.IsNullOrEmpty(tsid))
                        {
                            this.TightSyncUuid = tsid;
                        }
                    }

                    if (props.TryGetValue("psgid", out var psgid))
                    {
                        if (!string.IsNullOrEmpty(psgid))
                        {
                            this.PublicGroupId = psgid;
                        }
                    }

                    if (props.TryGetValue("igl", out var igl))
                    {
                        if (!string.IsNullOrEmpty(igl))
                        {
                            // Depends on "psgid" being handled first. "igl" equal to "1" counts
                            // only when a non-empty public group id was given, and any other value
                            // leaves the flag false.
                            this.IsPublicGroupLeader = PublicGroupId != null && igl == "1";
                        }
                    }

                    // Must run after Features is fully built. Volume control is assumed unless the
                    // CarPlay feature bit is set.
                    this.SupportsVolumeControl = (Features & AirPlayFeatureFlags.IsCarPlay) == 0;

                    // When Version does not parse as a number, both flags keep whatever an earlier
                    // call set. "366.0" gives initial volume (if volume control is on) but no mute
                    // command, while "370.5" or higher gives both.
                    if (double.TryParse(this.Version, NumberStyles.Float, CultureInfo.InvariantCulture, out var ver))
                    {
                        this.SupportsInitialVolume = SupportsVolumeControl && ver >= 120.2;
                        this.SupportsMuteCommand = ver >= 370.5;
                    }


                    // A device that reports any feature bits but no "tp" key is treated as
                    // UDP-only.
                    if (Features != AirPlayFeatureFlags.None && Transport.Count == 0)
                    {
                        Transport.Add(AirPlayTransport.UDP);
                    }

                    // Metadata types implied by feature bits are appended to the "md" list. A type
                    // present in both sources appears twice.
                    if ((Features & AirPlayFeatureFlags.SupportsArtwork) != 0)
                    {
                        this.SupportedMetadata.Add(AirPlayMetadata.Artwork);
                    }
                    if ((Features & AirPlayFeatureFlags.SupportsProgress) != 0)
                    {
                        this.SupportedMetadata.Add(AirPlayMetadata.Progress);
                    }
                    if ((Features & AirPlayFeatureFlags.SupportsDaapNowPlaying) != 0)
                    {
                        this.SupportedMetadata.Add(AirPlayMetadata.Text);
                    }
                    if ((Features & AirPlayFeatureFlags.SupportsBPlistNowPlaying) != 0)
                    {
                        this.SupportedMetadata.Add(AirPlayMetadata.BPList);
                    }
                    // PIN and password status bits only ever raise RequiresPassword; nothing here
                    // lowers it once earlier steps set it.
                    if ((StatusFlags & AirPlayStatusFlags.PinRequired) != 0)
                    {
                        this.RequiresPassword = true;
                    }
                    if ((StatusFlags & AirPlayStatusFlags.PasswordRequired) != 0)
                    {
                        this.RequiresPassword = true;
                    }
                    // Reset on each call so it reflects only the current status flags.
                    this.RequiresOneTimePairing = false;
                    if ((StatusFlags & AirPlayStatusFlags.OneTimePairingRequired) != 0)
                    {
                        this.RequiresPassword = true;
                        this.RequiresOneTimePairing = true;
                    }
                    // Must follow Features: the transient-pairing bit alone decides between
                    // version 2 and version 1.
                    if ((Features & AirPlayFeatureFlags.SupportsTransientPairing) != 0)
                    {
                        this.AirPlayVersion = 2;
                    }
                    else
                    {
                        this.AirPlayVersion = 1;
                    }

                    return true;
                }
                catch (KeyNotFoundException ex)
                {
                    // Logs every property so the record that caused the failure can be inspected.
                    // The method still falls through to return false.
                    Log.WriteWarning("[airplay/discovery] unexpected KeyNotFoundException error in device data: " + ex);
                    foreach (var kv in props)
                    {
                        Log.WriteWarning("[airplay/discovery] prop '{0}' => '{1}'", kv.Key, kv.Value);
                    }
                }
                catch (FormatException fex)
                {
                    Log.WriteWarning("[airplay/discovery] unexpected FormatException error in device data: " + fex);
                }
                catch (Exception ex)
                {
                    Log.WriteWarning("[airplay/discovery] unexpected parse error in device data: " + ex);
                }
                return false;
            }
        }

        /// <summary>
        /// Returns d when the key is missing or Utils.TryParseInt rejects the value. For example,
        /// "ch" absent gives 2.
        /// </summary>
        int GetIntValueOrDefault(ConcurrentDictionary<string, string> dict, string key, int d)
        {
            string v;
            return (!dict.TryGetValue(key, out v) || !Utils.TryParseInt(v, out int o)) ? d : o;
        }

        /// <summary>
        /// Returns d only for a missing key; a present key with a null value yields null.
        /// </summary>
        string GetStringValueOrDefault(ConcurrentDictionary<string, string> dict, string key, string d)
        {
            string v;
            return (!dict.TryGetValue(key, out v)) ? d : v;
        }

        /// <summary>
        /// If parsing or transforming any element throws, the whole list is discarded and an empty
        /// list is returned. The transform is a plain cast here, so integers with no named enum
        /// member are kept as they are.
        /// </summary>
        List<T> GetEnumList<T>(ConcurrentDictionary<string, string> dict, string key, Func<int, T> transform)
        {
            try
            {
                if (dict.TryGetValue(key, out string v))
                {
                    return v.Split(',').Select(x => Utils.ParseInt(x)).Select(x => transform(x)).ToList();
                }
            }
            catch
            {
            }
            return new List<T>();
        }

        public string ShortDisplayString
        {
            get
            {
                lock (_lock)
                {
                    return $"{DisplayName} ({EndPoint})";
                }
            }
        }
        public override string ToString()
        {
            lock (_lock)
            {
                // Gathers every value under the lock first, so the formatted string is built from
                // one consistent snapshot. Transport falls back to an empty sequence because it
                // stays null until ParseProperties runs.
                var sb = new
                {
                    Name = Name,
                    DeviceId = DeviceId,
                    Address = Address,
                    LastSeen = LastSeen,
                    Port = Port,
                    Channels = Channels,
                    SupportedCodecs = string.Join(", ", SupportedCodecs.Select(x => x.ToString())),
                    SupportedEncryption = string.Join(", ", SupportedEncryption.Select(x => x.ToString())),
                    SupportedMetadata = string.Join(", ", SupportedMetadata.Select(x => x.ToString())),
                    RequiresPassword = RequiresPassword,
                    SampleRate = SampleRate,
                    BitsPerSample = BitsPerSample,
                    Transport = string.Join(", ", Transport ?? Enumerable.Empty<AirPlayTransport>()),
                    Version = Version,
                    Model = Model,
                    TightSyncUuid = TightSyncUuid,
                    IsTSGroupLeader = (StatusFlags & AirPlayStatusFlags.TightSyncIsGroupLeader) != 0,
                    PublicGroupId = PublicGroupId,
                    IsPublicGroupLeader = IsPublicGroupLeader,
                    ProtocolVersion = ProtocolVersion,
                    OSVersion = OSVersion,
                };
                return $"Device[Name={sb.Name}, DeviceId={sb.DeviceId}, Address={sb.Address}, Port={sb.Port}, LastSeen={sb.LastSeen}, Channels={sb.Channels} SupportedCodecs={sb.SupportedCodecs}, SupportedEncryption={sb.SupportedEncryption}, SupportedMetadata={sb.SupportedMetadata}, RequiresPassword={sb.RequiresPassword}, SampleRate={sb.SampleRate}, BitsPerSample={sb.BitsPerSample}, Transport={sb.Transport}, Version={sb.Version}, Model={sb.Model}, TightSyncUuid={sb.TightSyncUuid}, IsTSGroupLeader={sb.IsTSGroupLeader}, PublicGroupId={sb.PublicGroupId}, IsGroupLeader={sb.IsPublicGroupLeader}, ProtocolVersion={sb.ProtocolVersion}, OSVersion={sb.OSVersion}]";
            }
        }

        public static string GetAirPlayDeviceId(MdnsDiscoveryData mdata)
        {
            if (!mdata.DeviceId.Contains('@') && mdata.Properties.TryGetValue("deviceid", out var id))
            {
                // Rewriting "_airplay" to "_raop" makes a receiver found under either service type
                // produce the same id.
                return id.Replace(":", "").ToUpperInvariant() + "@" + mdata.DeviceId.Replace("._airplay._tcp.local", "._raop._tcp.local");
            }
            else
            {
                return mdata.DeviceId;
            }
        }
    }
}
