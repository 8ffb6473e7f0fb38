/*
 * Builds a snapshot of one AirPlay receiver from an mDNS discovery record. The constructor copies
 * name, addresses, port and expiry. ParseProperties then turns the TXT key/value dictionary into
 * codec, encryption, metadata, transport, version, security and group fields. WithStatusFlags
 * returns a shallow copy with new status flags and recomputed password and pairing requirements,
 * and ApplyInfoPlist adds the device's initial volume. IsEquivalentTo compares the derived fields
 * to tell whether a fresh record changed anything. A per-instance lock covers parsing, cloning and
 * the display strings, and a static dictionary shared by every instance tracks unreadable OS
 * version strings so each is logged once.
 */
using System;
using System.Net;
using System.Collections.Generic;
using System.Linq;
using Zalsabex.Audio.Mdns;
using System.Collections.Concurrent;
using System.Globalization;
using System.Text.RegularExpressions;
using Base;
using Zalsabex.Audio.AirPlay.Legacy;

namespace Zalsabex.Audio.AirPlay
{
    public class AirPlayDeviceData
    {
        /// <summary>
        /// Remembers whether the last ParseProperties saw pw=true, so WithStatusFlags can keep a
        /// TXT-declared password requirement while it replaces the status flags.
        /// </summary>
        private bool _password_in_txt;
        /// <summary>
        /// MemberwiseClone copies this reference, so a clone from WithStatusFlags locks on the same
        /// object as its source.
        /// </summary>
        private readonly object _lock = new object();

        /// <summary>
        /// The three lists start empty so they are never null before ParseProperties runs.
        /// Transport stays null until then.
        /// </summary>
        public AirPlayDeviceData(MdnsDiscoveryData mdata)
        {
            SupportedCodecs = new List<AirPlayCodec>();
            SupportedEncryption = new List<AirPlayEncryption>();
            SupportedMetadata = new List<AirPlayMetadata>();

            Name = mdata.Name;
            DeviceId = GetAirPlayDeviceId(mdata);
            Address = mdata.Address;
            MdnsResponderAddress = mdata.ResponderAddress;
            Port = mdata.Port;
            ExpirationUtc = mdata.ExpirationUtc;
            TTL = mdata.TTL;
            // Tested on the raw mDNS id, not on the DeviceId computed above, which always gets a
            // _raop suffix when it is rebuilt.
            SeenAsAirPlay1 = mdata.DeviceId.Contains("_raop");
        }

        public string DisplayName
        {
            get
            {
                lock( _lock )
                {
                    int ati = DeviceId.IndexOf('@');
                    string dn = DeviceId;
                    if( ati != -1 )
                    {
                        dn = DeviceId.Substring( ati + 1 );
                    }
                    if( dn.EndsWith( "._raop._tcp.local", StringComparison.Ordinal ) )
                    {
                        dn = dn.Substring( 0, dn.Length - "._raop._tcp.local".Length );
                    }
                    else if( dn.EndsWith( "._airplay._tcp.local", StringComparison.Ordinal ) )
                    {
                        dn = dn.Substring( 0, dn.Length - "._airplay._tcp.local".Length );
                    }

                    // A group leader that advertises a public group name shows that name instead
                    // of its own.
                    return IsGroupLeader && GroupPublicName != null ? GroupPublicName : dn;
                }
            }
        }

        public string Name { get; set; }
        public string DeviceId { get; internal set; }

        public IPAddress Address { get; set; }
        public IPAddress MdnsResponderAddress { get; set; }

        public int Port { get; set; }
        /// <summary>
        /// Prefers the address that answered the mDNS query over the advertised Address, and builds
        /// a new endpoint on every read.
        /// </summary>
        public IPEndPoint EndPoint => new IPEndPoint((MdnsResponderAddress ?? Address), Port);

        public bool HasAddress( IPAddress address )
        {
            return address.Equals(Address) || address.Equals(MdnsResponderAddress);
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

        public int SampleRate { get; private set; }
        public int BitsPerSample { get; private set; }
        public IList<AirPlayTransport> Transport { get; private set; }
        public string Version { get; private set; }
        // OS version parsed from the mDNS 'ov' (or 'osvers') property: major and minor.
        public Version OSVersion { get; private set; }
        // True when the TXT record restricts access ('acl' or 'act');
        // null when the TXT record doesn't say.
        public bool? RestrictsSenders { get; private set; }
        public string Model { get; private set; }
        public string Manufacturer { get; private set; }

        public bool SupportsVolumeControl { get; private set; }

        public bool SupportsInitialVolume { get; private set; }

        public bool SupportsMuteCommand { get; private set; }

        // Set from the device's info plist.
        public double? DeviceInitialVolumeDb { get; internal set; }

        public string PublicKey { get; private set; }

        public AirPlayFeatureFlags Features { get; private set; }
        public AirPlayStatusFlags StatusFlags { get; private set; }

        public int AirPlayVersion { get; private set; }

        public decimal ProtocolVersion { get; private set; }

        public string TightSyncUuid { get; private set; }
        public string PublicGroupId { get; private set; }
        public string GroupPublicName { get; private set; }
        public bool IsPublicGroupLeader { get; private set; }
        public string AirPlay2GroupId { get; private set; }

        public bool SeenAsAirPlay1 { get; set; }

        public DateTime ExpirationUtc { get; set; }
        public int TTL { get; set; }

        public bool IsTSGroupLeader => (StatusFlags & AirPlayStatusFlags.TightSyncIsGroupLeader) != 0;
        public bool HasActiveSession => (StatusFlags & AirPlayStatusFlags.ReceiverSessionIsActive) != 0;

        public string GroupId => PublicGroupId ?? TightSyncUuid;
        /// <summary>
        /// A public group id takes precedence. With psgid set, only the igl flag decides; otherwise
        /// the device needs a tight-sync uuid and the tight-sync leader status bit.
        /// </summary>
        public bool IsGroupLeader => PublicGroupId != null
            ? IsPublicGroupLeader
            : TightSyncUuid != null && IsTSGroupLeader;
        public bool ShouldBeVisible
        {
            get
            {
                // Ungrouped devices and group leaders are shown, while other group members are
                // hidden.
                return GroupId == null || IsGroupLeader;
            }
        }

        public void ApplyInfoPlist( byte[] infoPlist )
        {
            lock( _lock )
            {
                // Replaces any earlier value with whatever the plist parser returns, including
                // null.
                DeviceInitialVolumeDb = AirPlayInfoPlist.ParseInitialVolume(infoPlist);
            }
        }

        public AirPlayDeviceData WithStatusFlags( AirPlayStatusFlags flags )
        {
            lock( _lock )
            {
                // This is a shallow copy, so the clone shares the list instances and the lock with
                // this object.
                AirPlayDeviceData clone = (AirPlayDeviceData)MemberwiseClone();
                clone.StatusFlags = flags;
                // Unlike ParseProperties, this takes verification only from the new flags and
                // replaces the old value rather than OR-ing with it.
                clone.RequiresVerification = (flags & AirPlayStatusFlags.OneTimePairingRequired) != 0;
                clone.RequiresOneTimePairing = clone.RequiresVerification;
                // The password stays required if the TXT record said pw=true, whatever the new
                // flags say.
                clone.RequiresPassword = _password_in_txt
                    || clone.RequiresVerification
                    || (flags & (AirPlayStatusFlags.PinRequired | AirPlayStatusFlags.PasswordRequired)) != 0;
                return clone;
            }
        }

        public bool IsEquivalentTo( AirPlayDeviceData other )
        {
            // LastSeen, ExpirationUtc, TTL, SeenAsAirPlay1, RestrictsSenders and
            // DeviceInitialVolumeDb are not compared. The lists are compared in order, so the same
            // entries in a different order count as a change.
            return Name == other.Name
                && DeviceId == other.DeviceId
                && Object.Equals( Address, other.Address )
                && Object.Equals( MdnsResponderAddress, other.MdnsResponderAddress )
                && Port == other.Port
                && EndPoint.Equals(other.EndPoint)
                && Channels == other.Channels
                && SupportedCodecs.SequenceEqual(other.SupportedCodecs)
                && SupportedEncryption.SequenceEqual(other.SupportedEncryption)
                && SupportedMetadata.SequenceEqual(other.SupportedMetadata)
                && RequiresPassword == other.RequiresPassword
                && RequiresOneTimePairing == other.RequiresOneTimePairing
                && RequiresVerification == other.RequiresVerification
                && RequiresAuthSetup == other.RequiresAuthSetup
                && SampleRate == other.SampleRate
                && BitsPerSample == other.BitsPerSample
                && Transport.SequenceEqual(other.Transport)
                && Version == other.Version
                && Object.Equals( OSVersion, other.OSVersion )
                && TightSyncUuid == other.TightSyncUuid
                && PublicGroupId == other.PublicGroupId
                && AirPlay2GroupId == other.AirPlay2GroupId
                && GroupPublicName == other.GroupPublicName
                && IsGroupLeader == other.IsGroupLeader
                && IsPublicGroupLeader == other.IsPublicGroupLeader
                && ProtocolVersion == other.ProtocolVersion
                && AirPlayVersion == other.AirPlayVersion
                && PublicKey == other.PublicKey
                && Manufacturer == other.Manufacturer
                && SupportsVolumeControl == other.SupportsVolumeControl
                && SupportsInitialVolume == other.SupportsInitialVolume
                && SupportsMuteCommand == other.SupportsMuteCommand
                && Features == other.Features
                && StatusFlags == other.StatusFlags
                && Model == other.Model;
        }

        internal static Version ParseOSVersion( string value )
        {
            // Reads a leading major number and an optional minor number, and ignores the rest.
            // Examples: "17.4.1" gives 17.4, " 16" gives 16.0, and "beta" gives null. A major too
            // large for Int32 gives null, and a minor too large gives 0.
            Match match = Regex.Match( value ?? "", @"^\s*(\d+)(?:\.(\d+))?" );
            if( !match.Success || !Int32.TryParse( match.Groups[1].Value, out int major ) )
            {
                return null;
            }
            return new Version( major, match.Groups[2].Success && Int32.TryParse( match.Groups[2].Value, out int minor ) ? minor : 0 );
        }

        public bool ParseProperties( ConcurrentDictionary<string, string> props )
        {
            // Returns true when every step ran. After an exception it logs and returns false, and
            // the fields set before the failure keep their new values.
            lock( _lock )
            {
                try
                {
                    // The defaults are 2 channels, 44100 Hz and 16 bits when a key is missing or
                    // unparseable.
                    Channels = GetIntValueOrDefault( props, "ch", 2 );
                    // Any bad entry in a list yields an empty list, not a partial one.
                    SupportedCodecs = GetEnumList( props, "cn", x => (AirPlayCodec)x );
                    SupportedEncryption = GetEnumList( props, "et", x => (AirPlayEncryption)x );
                    SupportedMetadata = GetEnumList( props, "md", x => (AirPlayMetadata)x );
                    // The comparison ignores case, so "True" and "TRUE" also count.
                    RequiresPassword = props.ContainsKey( "pw" ) && (props["pw"] ?? "").ToLowerInvariant() == "true";
                    _password_in_txt = RequiresPassword;
                    SampleRate = GetIntValueOrDefault( props, "sr", 44100 );
                    BitsPerSample = GetIntValueOrDefault( props, "ss", 16 );
                    if( props.TryGetValue("sf", out string sf) )
                    {
                        // Only the first comma-separated word is read, as hex. The full status
                        // flags are parsed again further down.
                        if( TryParseFlags(sf, out ulong n ) )
                        {
                            RequiresVerification = (n & (ulong)AirPlayStatusFlags.OneTimePairingRequired) != 0;
                            if( (n & (ulong)(AirPlayStatusFlags.PinRequired | AirPlayStatusFlags.PasswordRequired)) != 0 || RequiresVerification )
                            {
                                RequiresPassword = true;
                            }
                        }
                        else
                        {
                            Log.WriteWarning("[airplay/discovery] unable to parse SF value into an integer: {0}", sf);
                        }
                    }
                    // Rebuilt on every parse. Unknown tokens are logged and skipped, and the
                    // comparison is case-sensitive, so "tcp" counts as unknown.
                    Transport = new List<AirPlayTransport>();
                    if( props.TryGetValue( "tp", out string tp ) )
                    {
                        foreach( string v in tp.Split( _comma, StringSplitOptions.RemoveEmptyEntries ).Select(x => x.Trim()) )
                        {
                            if( v == "TCP" )
                            {
                                Transport.Add( AirPlayTransport.TCP );
                            }
                            else if( v == "UDP" )
                            {
                                Transport.Add( AirPlayTransport.UDP );
                            }
                            else
                            {
                                Eldelin.Debug.WriteWarning($"unexpected value for tp: '{props["tp"]}'");
                            }
                        }
                    }
                    // When both keys are present, vs wins over srcvers.
                    if( props.TryGetValue( "vs", out string vs ) ) // Prefer vs
                    {
                        Version = vs;
                    }
                    else if( props.TryGetValue( "srcvers", out string srcvers ) )
                    {
                        Version = srcvers;
                    }
                    else
                    {
                        Version = null;
                    }
                    bool haveAcl = props.TryGetValue( "acl", out string acl );
                    bool haveAct = props.TryGetValue( "act", out string act );
                    // Null when neither key is present. Otherwise it is true for acl "1" or act
                    // "2". Example: acl "0" with no act gives false.
                    RestrictsSenders = !haveAcl && !haveAct ? (bool?)null : acl == "1" || act == "2";

                    // When both keys are present, ov wins over osvers.
                    if ( props.TryGetValue( "ov", out string osver ) || props.TryGetValue("osvers", out osver) )
                    {
                        OSVersion = ParseOSVersion( osver );
                        if( OSVersion == null )
                        {
                            // Warns only when this device's unreadable string is new or has
                            // changed. A null DeviceId is stored under the empty key.
                            if( !_unreadable_os_versions.TryGetValue( DeviceId ?? "", out string seen ) || seen != osver )
                            {
                                Log.WriteWarning( "[airplay/discovery] unable to parse the OS version of {0}: {1}", DeviceId, osver );
                                _unreadable_os_versions[DeviceId ?? ""] = osver;
                            }
                        }
                        else
                        {
                            // Clears the entry after a good parse, so a later bad value is
                            // reported again.
                            _unreadable_os_versions.TryRemove( DeviceId ?? "", out _ );
                        }
                    }
                    else
                    {
                        OSVersion = null;
                    }
                    // When both keys are present, am wins over model.
                    if( props.TryGetValue( "am", out string am ) )
                    {
                        Model = am;
                    }
                    else if( props.TryGetValue( "model", out string model ) )
                    {
                        Model = model;
                    }
                    else
                    {
                        Model = null;
                    }

                    Manufacturer = GetStringValueOrDefault( props, "manufacturer", null );
                    PublicKey = GetStringValueOrDefault( props, "pk", null );

                    if (SupportedEncryption.Contains(AirPlayEncryption.MFiSAP))
                    {
                        RequiresAuthSetup = true;
                    }

                    // Bits from ft and features are OR-ed together, so a device may send either
                    // key or both.
                    Features = AirPlayFeatureFlags.None;
                    if( props.TryGetValue( "ft", out string ft ) )
                    {
                        Features |= ParseFeatures(ft);
                    }
                    if( props.TryGetValue("features", out string features2))
                    {
                        Features |= ParseFeatures(features2);
                    }

                    // Bits from sf and flags are OR-ed together. An unparseable value adds nothing
                    // here and is not logged again.
                    StatusFlags = AirPlayStatusFlags.None;
                    if( props.TryGetValue( "sf", out string sf2 ) )
                    {
                        if( TryParseFlags(sf2, out ulong sfn))
                        {
                            StatusFlags |= (AirPlayStatusFlags)sfn;
                        }
                    }
                    if( props.TryGetValue( "flags", out string flags ) )
                    {
                        if( TryParseFlags(flags, out ulong flagsn))
                        {
                            StatusFlags |= (AirPlayStatusFlags)flagsn;
                        }
                    }
                    RequiresVerification = RequiresVerification || (StatusFlags & AirPlayStatusFlags.OneTimePairingRequired) != 0;

                    // Parsed with the invariant culture, so "1.1" reads as 1.1 on every locale. A
                    // missing or bad value gives 0.
                    if( props.TryGetValue( "protovers", out string protovers ) && Decimal.TryParse( protovers, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal protova ) )
                    {
                        ProtocolVersion = protova;
                    }
                    else
                    {
                        ProtocolVersion = 0.0m;
                    }

                    // tsid, psgid and gid are set only when present and non-empty. Otherwise the
                    // value from an earlier parse stays.
                    if( props.TryGetValue( "tsid", out string tsid ) && !String.IsNullOrEmpty( tsid ) )
                    {
                        TightSyncUuid = tsid;
                    }

                    GroupPublicName = props.TryGetValue( "gpn", out string gpn ) && !String.IsNullOrWhiteSpace( gpn )
                        ? gpn
                        : null;

                    if( props.TryGetValue( "psgid", out string psgid ) && !String.IsNullOrEmpty( psgid ) )
                    {
                        PublicGroupId = psgid;
                    }

                    // Must run after psgid is read, because a leader flag without a public group
                    // id is treated as false.
                    if( props.TryGetValue( "igl", out string igl ) && !String.IsNullOrEmpty( igl ) )
                    {
                        IsPublicGroupLeader = PublicGroupId != null && igl == "1";
                    }

                    if( props.TryGetValue( "gid", out string gid ) && !String.IsNullOrEmpty( gid ) )
                    {
                        AirPlay2GroupId = gid;
                    }

                    // CarPlay devices get no volume control. For the others the version key gates
                    // features: Version "120.2" gives 120002, which allows initial volume, and
                    // "366.0" gives 366000, which is below the mute threshold.
                    SupportsVolumeControl = (Features & AirPlayFeatureFlags.IsCarPlay) == 0;
                    // If the version can't be turned into a key, both flags keep their earlier
                    // values, which start as false.
                    if( TryGetVersionKey( Version, out long versionKey ) )
                    {
                        SupportsInitialVolume = SupportsVolumeControl && versionKey >= 120002L;
                        SupportsMuteCommand = versionKey >= 370005L;
                    }

                    // A device that reports feature bits but no tp key is assumed to use UDP.
                    if( Features != 0 && Transport.Count == 0 )
                    {
                        Transport.Add( AirPlayTransport.UDP );
                    }
                    // These append to the list parsed from md.
                    if( (Features & AirPlayFeatureFlags.SupportsArtwork) != 0 )
                    {
                        SupportedMetadata.Add( AirPlayMetadata.Artwork );
                    }
                    if( (Features & AirPlayFeatureFlags.SupportsProgress) != 0 )
                    {
                        SupportedMetadata.Add( AirPlayMetadata.Progress );
                    }
                    if( (Features & AirPlayFeatureFlags.SupportsDaapNowPlaying) != 0 )
                    {
                        SupportedMetadata.Add( AirPlayMetadata.Text );
                    }
                    if( (Features & AirPlayFeatureFlags.SupportsBPlistNowPlaying) != 0 )
                    {
                        SupportedMetadata.Add( AirPlayMetadata.BPList );
                    }

                    if( (StatusFlags & AirPlayStatusFlags.PinRequired) != 0 )
                    {
                        RequiresPassword = true;
                    }
                    if( (StatusFlags & AirPlayStatusFlags.PasswordRequired) != 0 )
                    {
                        RequiresPassword = true;
                    }
                    // Reset first so that a device which stops reporting the flag drops the
                    // requirement.
                    RequiresOneTimePairing = false;
                    if( (StatusFlags & AirPlayStatusFlags.OneTimePairingRequired) != 0 )
                    {
                        RequiresPassword = true;
                        RequiresOneTimePairing = true;
                    }

                    // Only the transient-pairing feature bit decides the version: 2 when set, 1
                    // otherwise.
                    if( (Features & AirPlayFeatureFlags.SupportsTransientPairing) != 0 )
                    {
                        AirPlayVersion = 2;
                    }
                    else
                    {
                        AirPlayVersion = 1;
                    }
                    return true;
                }
                catch( KeyNotFoundException ex )
                {
                    Log.WriteWarning( "[airplay/discovery] unexpected KeyNotFoundException error in device data: " + ex );
                    // Dumps every property to help trace which key was missing.
                    foreach( KeyValuePair<string, string> p in props )
                    {
                        Log.WriteWarning( "[airplay/discovery] prop '{0}' => '{1}'", p.Key, p.Value );
                    }
                }
                catch( FormatException ex )
                {
                    Log.WriteWarning( "[airplay/discovery] unexpected FormatException error in device data: " + ex );
                }
                catch( Exception ex )
                {
                    Log.WriteWarning( "[airplay/discovery] unexpected parse error in device data: " + ex );
                }
            }
            return false;
        }

        private int GetIntValueOrDefault( ConcurrentDictionary<string, string> dict, string key, int d )
        {
            // A missing key or an unparseable value both give the default d.
            return !dict.TryGetValue( key, out string s ) || !Utils.TryParseInt( s, out int n ) ? d : n;
        }

        private string GetStringValueOrDefault( ConcurrentDictionary<string, string> dict, string key, string d )
        {
            return !dict.TryGetValue( key, out string s ) ? d : s;
        }

        /// <summary>
        /// Splits on commas, parses each entry as an int and maps it with transform. Any exception
        /// from parsing or transforming discards the whole list, and a missing key also gives an
        /// empty list.
        /// </summary>
        private List<T> GetEnumList<T>( ConcurrentDictionary<string, string> dict, string key, Func<int, T> transform )
        {
            try
            {
                if( dict.TryGetValue( key, out string s ) )
                {
                    return s.Split( ',' ).Select( x => Utils.ParseInt( x ) ).Select( x => transform( x ) ).ToList();
                }
            }
            catch
            {
            }
            return new List<T>();
        }

        private static bool TryGetVersionKey( string version, out long key )
        {
            // Builds major × 1000 + minor, with the minor clamped to 999. Example: "366.12.3"
            // gives 366012, and "120.1234" gives 120999.
            key = 0;
            if( String.IsNullOrEmpty( version ) )
            {
                return false;
            }
            string[] parts = version.Split( '.' );
            // Only plain ASCII digits count as a major. Signs, spaces and other digit scripts make
            // the version unusable.
            if( !IsAllAsciiDigits( parts[0] ) || !Int64.TryParse( parts[0], NumberStyles.None, CultureInfo.InvariantCulture, out long major ) )
            {
                return false;
            }
            // Guard against overflow before scaling.
            if( major > long.MaxValue / VersionMinorScale )
            {
                return false;
            }
            long minor = 0;
            // A minor that is all digits but too long for Int64 saturates to 999. A non-numeric
            // minor such as "2b" leaves minor at 0.
            if( parts.Length > 1 && IsAllAsciiDigits( parts[1] ) && !Int64.TryParse( parts[1], NumberStyles.None, CultureInfo.InvariantCulture, out minor ) )
            {
                minor = VersionMinorScale - 1; // ambiguous minor component: saturate
            }
            if( minor >= VersionMinorScale )
            {
                minor = VersionMinorScale - 1;
            }
            key = (major * VersionMinorScale) + minor;
            return true;
        }

        private const long VersionMinorScale = 1000;

        // the first word is taken as is, the second word shifted into bits 32-63;
        // absent comma or a second word that isn't hex leaves the high bits unset
        internal static AirPlayFeatureFlags ParseFeatures( string value )
        {
            // Example: "0x10,0x2" gives 0x2_0000_0010. Any high word that doesn't fit in 32 bits
            // loses the bits that shift past bit 63.
            string[] parts = value.Split(',');
            AirPlayFeatureFlags features = AirPlayFeatureFlags.None;
            if( TryParseHexWord(parts[0], out ulong a4) )
            {
                features |= (AirPlayFeatureFlags)(a4);
            }
            if( parts.Length > 1 && TryParseHexWord(parts[1], out ulong b4) )
            {
                features |= (AirPlayFeatureFlags)(b4 << 32);
            }
            return features;
        }

        internal static bool TryParseFlags( string value, out ulong flags )
        {
            flags = 0;
            // A null value becomes empty and returns false. Only the first comma-separated word is
            // read, trimmed, with an optional 0x prefix. Example: "0x44,0x0" gives 68.
            string part = value?.Split(',')[0].Trim() ?? "";
            if( part.StartsWith( "0x", StringComparison.OrdinalIgnoreCase ) )
            {
                part = part.Substring(2);
            }
            return part.Length > 0 && UInt64.TryParse( part, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out flags );
        }

        static bool IsAllAsciiDigits( string s )
        {
            // Null or empty returns false, so the caller treats a missing component as not
            // numeric.
            if( string.IsNullOrEmpty(s) )
            {
                return false;
            }
            foreach( char c in s )
                if( c < '0' || c > '9' )
                {
                    return false;
                }
            return true;
        }

        public string ShortDisplayString
        {
            get
            {
                lock( _lock )
                {
                    // DisplayName takes the same lock again. That works because C# locks are
                    // re-entrant on the same thread.
                    return $"{DisplayName} ({EndPoint})";
                }
            }
        }

        public override string ToString()
        {
            lock( _lock )
            {
                // The format indices are not in argument order; Port is index 14. A new field
                // needs the next free index, which is 21.
                return string.Format( "Device[Name={0}, DeviceId={1}, Address={2}, Port={14}, LastSeen={3}, Channels={4} SupportedCodecs={5}, SupportedEncryption={6}, SupportedMetadata={7}, RequiresPassword={8}, SampleRate={9}, BitsPerSample={10}, Transport={11}, Version={12}, Model={13}, TightSyncUuid={15}, IsTSGroupLeader={16}, PublicGroupId={17}, IsGroupLeader={18}, ProtocolVersion={19}, OSVersion={20}]",
                    Name,
                    DeviceId,
                    Address,
                    LastSeen,
                    Channels,
                    string.Join( ", ", SupportedCodecs.Select( x => x.ToString() ) ),
                    string.Join( ", ", SupportedEncryption.Select( x => x.ToString() ) ),
                    string.Join( ", ", SupportedMetadata.Select( x => x.ToString() ) ),
                    RequiresPassword,
                    SampleRate,
                    BitsPerSample,
                    string.Join( ", ", Transport ?? Enumerable.Empty<AirPlayTransport>() ),
                    Version,
                    Model,
                    Port,
                    TightSyncUuid,
                    (StatusFlags & AirPlayStatusFlags.TightSyncIsGroupLeader) != 0,
                    PublicGroupId,
                    IsPublicGroupLeader,
                    ProtocolVersion,
                    OSVersion );
            }
        }

        public static string GetAirPlayDeviceId( MdnsDiscoveryData mdata )
        {
            if( !mdata.DeviceId.Contains( '@' ) && mdata.Properties.TryGetValue( "deviceid", out string deviceId ) )
            {
                // raop is in the mdata.DeviceId for legacy sorting in the airplay discovery manager.
                return deviceId.Replace( ":", "" ).ToUpperInvariant() + "@" + mdata.DeviceId.Replace( "._airplay._tcp.local", "._raop._tcp.local" );
            }
            return mdata.DeviceId;
        }

        private static readonly char[] _comma = new char[] { ',' };
        /// <summary>
        /// Static and shared by every instance and parsing thread, hence the concurrent dictionary.
        /// It is keyed by DeviceId and holds the last unreadable OS version string.
        /// </summary>
        private static readonly ConcurrentDictionary<string, string> _unreadable_os_versions = new ConcurrentDictionary<string, string>();

        internal static bool TryParseHexWord( string word, out ulong value )
        {
            // Trimmed, with an optional 0x prefix. Empty input, non-hex characters or more than 16
            // hex digits make TryParse return false.
            string s = word.Trim();
            if( s.StartsWith( "0x", StringComparison.OrdinalIgnoreCase ) )
            {
                s = s.Substring(2);
            }
            return UInt64.TryParse( s, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out value );
        }
    }
}
