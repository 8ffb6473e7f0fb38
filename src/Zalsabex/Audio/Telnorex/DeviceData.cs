/*
 * Models a networked audio device's reported state and drives it over UDP. DeviceData holds a
 * snapshot of status fields. Device.Update compares each new snapshot with the current one, raises
 * Changed only on a difference, and ignores snapshots for half a second after any command. Device
 * sends control commands from its own socket to port 45455. While playback is active it sends
 * natively encoded music packets from one feedback socket on port 45456, shared by every Device
 * through a reference count, and incoming feedback datagrams are decoded into Feedback objects,
 * filtered by sender address and raised per device.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace Zalsabex.Audio.Telnorex
{
    /// <summary>
    /// Snapshot of one device's reported status; its setters are internal, so outside this assembly
    /// a snapshot is read-only and a newer state reaches a Device as a new instance passed to
    /// Update.
    /// </summary>
    public class DeviceData
    {
        public string DisplayName { get { return Name; } }
        public string DeviceId    { get { return MacAddress; } }
        /// <summary>
        /// Address and Port read EndPoint, so they throw while EndPoint is unset.
        /// </summary>
        public IPAddress Address  { get { return EndPoint.Address; } }
        public int Port           { get { return EndPoint.Port; } }
        public string ShortDisplayString { get { return string.Format("{0} ({1})", Name, EndPoint); } }
        /// <summary>
        /// Compares the packed version number; for example 0x202 (shown as 2.0.2) recommends an
        /// update and 0x203 does not.
        /// </summary>
        public bool FirmwareUpdateRecommended { get { return FirmwareVersion < 0x203; } }

        /// <summary>
        /// Unpacks FirmwareVersion as the bits above 8, then two nibbles: 0x203 gives
        /// 0x203&gt;&gt;8 = 2, (0x203&gt;&gt;4)&amp;0xF = 0 and 0x203&amp;0xF = 3, so "2.0.3".
        /// </summary>
        public string DisplayVersion { get { return string.Format("{0}.{1}.{2}", this.FirmwareVersion >> 8, (this.FirmwareVersion >> 4) & 0x0F, (this.FirmwareVersion & 0x0F)); } }
        public string Model { get { return "Telnorex Expert"; } }

        /// <summary>
        /// Starts with an empty source list so Equals and ToString can iterate Sources without a
        /// null check.
        /// </summary>
        public DeviceData()
        {
            this.Sources = new List<Source>();
        }

        /// <summary>
        /// Field-by-field equality that Device.Update uses to skip unchanged snapshots; it is an
        /// overload, not an override of object.Equals, so hash-based collections and default
        /// comparers do not use it. other and other.EndPoint must be non-null. Sources are compared
        /// position by position, so the same sources in a different order count as different.
        /// </summary>
        public bool Equals (DeviceData other)
        {
            if (other.FirmwareVersion != this.FirmwareVersion) return false;
            if (other.IsRemoteControlEnabled != this.IsRemoteControlEnabled) return false;
            if (other.IsStreamingEnabled != this.IsStreamingEnabled) return false;
            if (other.IsExtendedSourcesEnabled != this.IsExtendedSourcesEnabled) return false;
            if (other.IsEthernet != this.IsEthernet) return false;
            if (other.IsWifi != this.IsWifi) return false;
            if (other.OwnerId != this.OwnerId) return false;
            if (other.StreamId != this.StreamId) return false;
            if (other.SignalStrengthDbM != this.SignalStrengthDbM) return false;
            if (other.SignalStrengthBars != this.SignalStrengthBars) return false;
            if (other.Name != this.Name) return false;
            if (other.MacAddress != this.MacAddress) return false;
            if (!other.EndPoint.Equals (this.EndPoint)) return false;
            if (other.PowerOn != this.PowerOn) return false;
            if (other.WifiControl != this.WifiControl) return false;
            if (other.FilteredLockStatus != this.FilteredLockStatus) return false;
            if (other.DbSignColor != this.DbSignColor) return false;
            if (other.SourceColor != this.SourceColor) return false;
            if (other.CurrentSource != this.CurrentSource) return false;
            if (other.Mute != this.Mute) return false;
            if (other.InvertPhase != this.InvertPhase) return false;
            if (other.Volume != this.Volume) return false;
            if (other.Treble != this.Treble) return false;
            if (other.Bass != this.Bass) return false;
            if (other.Balance != this.Balance) return false;
            if (other.DspAltMode != this.DspAltMode) return false;
            if (other.IncomingStreamType != this.IncomingStreamType) return false;
            if (other.IncomingStreamFrequency != this.IncomingStreamFrequency) return false;
            if (other.Sources.Count != this.Sources.Count) return false;
            for (int ii = 0; ii < this.Sources.Count; ++ii) {
                if (!this.Sources[ii].Equals (other.Sources[ii])) return false;
            }
            return true;
        }

        public int FirmwareVersion { get; internal set; }
        public bool IsRemoteControlEnabled { get; internal set; }
        public bool IsStreamingEnabled { get; internal set; }
        public bool IsExtendedSourcesEnabled { get; internal set; }
        public bool IsEthernet { get; internal set; }
        public bool IsWifi { get; internal set; }
        public int OwnerId { get; internal set; }
        public int StreamId { get; internal set; }
        public int SignalStrengthDbM { get; internal set; }
        public int SignalStrengthBars { get; internal set; }
        public string Name { get; internal set; }
        public string MacAddress { get; internal set; }
        public IPEndPoint EndPoint { get; internal set; }
        public bool PowerOn { get; internal set; }
        public bool WifiControl { get; internal set; }
        public bool FilteredLockStatus { get; internal set; }
        public Color DbSignColor { get; internal set; }
        public Color SourceColor { get; internal set; }
        public int CurrentSource { get; internal set; }
        public bool Mute { get; internal set; }
        public bool InvertPhase { get; internal set; }
        public double Volume { get; internal set; }
        public double Treble { get; internal set; }
        public double Bass { get; internal set; }
        public double Balance { get; internal set; }
        public int DspAltMode { get; internal set; }
        public int IncomingStreamType { get; internal set; }
        public int IncomingStreamFrequency { get; internal set; }
        public List<Source> Sources { get; internal set; }


        /// <summary>
        /// Multi-line diagnostic dump; the firmware line shows both the dotted form and the raw
        /// hex, e.g. "2.0.3 (0x203)".
        /// </summary>
        public override string ToString()
        {
            var SS = new System.Text.StringBuilder();
            SS.AppendFormat ("TELNOREX.DeviceData[\n");
            SS.AppendFormat ("    FirmwareVersion               {0} (0x{1:x})\n", this.DisplayVersion, this.FirmwareVersion);
            SS.AppendFormat ("    IsRemoteControlEnabled        {0}\n", this.IsRemoteControlEnabled);
            SS.AppendFormat ("    IsStreamingEnabled            {0}\n", this.IsStreamingEnabled);
            SS.AppendFormat ("    IsExtendedSourcesEnabled      {0}\n", this.IsExtendedSourcesEnabled);
            SS.AppendFormat ("    IsEthernet                    {0}\n", this.IsEthernet);
            SS.AppendFormat ("    IsWifi                        {0}\n", this.IsWifi);
            SS.AppendFormat ("    SignalStrengthBars            {0}\n", this.SignalStrengthBars);
            SS.AppendFormat ("    SignalStrengthDbM             {0}\n", this.SignalStrengthDbM);
            SS.AppendFormat ("    OwnerId                       {0}\n", this.OwnerId);
            SS.AppendFormat ("    StreamId                      {0}\n", this.StreamId);
            SS.AppendFormat ("    PowerOn                       {0}\n", this.PowerOn);
            SS.AppendFormat ("    WifiControl                   {0}\n", this.WifiControl);
            SS.AppendFormat ("    FilteredLockStatus            {0}\n", this.FilteredLockStatus);
            SS.AppendFormat ("    DbSignColor                   {0}\n", this.DbSignColor);
            SS.AppendFormat ("    SourceColor                   {0}\n", this.SourceColor);
            SS.AppendFormat ("    CurrentSource                 {0}\n", this.CurrentSource);
            SS.AppendFormat ("    Mute                          {0}\n", this.Mute);
            SS.AppendFormat ("    InvertPhase                   {0}\n", this.InvertPhase);
            SS.AppendFormat ("    Volume                        {0}\n", this.Volume);
            SS.AppendFormat ("    Treble                        {0}\n", this.Treble);
            SS.AppendFormat ("    Bass                          {0}\n", this.Bass);
            SS.AppendFormat ("    Balance                       {0}\n", this.Balance);
            SS.AppendFormat ("    DspAltMode                    {0}\n", this.DspAltMode);
            SS.AppendFormat ("    IncomingStreamType            {0}\n", this.IncomingStreamType);
            SS.AppendFormat ("    IncomingStreamFrequency       {0}\n", this.IncomingStreamFrequency);
            SS.AppendFormat ("    Sources:\n");
            foreach (var s in this.Sources) {
                SS.AppendFormat ("        {0:-16} [{1}]\n", s.Name, s.Type);
            }
            SS.AppendFormat ("]");
            return SS.ToString();
        }
    }


    /// <summary>
    /// Wraps the native checksum used for command and music packets; the static constructor runs
    /// telnorex_init_crc once before the first Compute call can reach the native routine.
    /// </summary>
    internal static class CRC
    {
        [System.Runtime.InteropServices.DllImport ("roontelnorex", CallingConvention=System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern void telnorex_init_crc ();

        [System.Runtime.InteropServices.DllImport ("roontelnorex", CallingConvention=System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private unsafe static extern uint telnorex_compute_crc (byte* data, int length);
        static CRC ()
        {
            telnorex_init_crc ();
        }

        /// <summary>
        /// Pins the array and checksums length bytes starting at off; off + length must stay within
        /// data because only a raw pointer is passed. Callers keep just the low 16 bits of the
        /// result.
        /// </summary>
        public static uint Compute (byte[] data, int off, int length)
        {
            unsafe {
                fixed (byte* pData = data)
                {
                    return telnorex_compute_crc (pData + off, length);
                }
            }
        }

    }

    /// <summary>
    /// Decoded contents of one feedback datagram, built by Device.ev_feedback and delivered through
    /// the Device.Feedback event.
    /// </summary>
    public class Feedback
    {
        public uint StreamId { get; set; }
        public uint OwnerId { get; set; }
        public long HighestReceivedFrameNumber { get; set; }
        public long HighestPlayableFrameNumber { get; set; }
        public long FrameNumberCurrentlyPlaying { get; set; }
        public int PacketLostCount { get; set; }

        /// <summary>
        /// Absolute packet indices the device reported missing, without duplicates and in
        /// first-reported order; starts empty so ToString can test Count.
        /// </summary>
        public List<long> MissingPacketNumbers { get; set; }

        public Feedback ()
        {
            this.MissingPacketNumbers = new List<long> ();
        }

        /// <summary>
        /// The lost-count and missing-packet lines appear only when non-zero or non-empty.
        /// </summary>
        public override string ToString()
        {
            var SS = new System.Text.StringBuilder();
            SS.AppendFormat ("TELNOREX.Feedback[\n");
            SS.AppendFormat ("    StreamId                     {0}\n", this.StreamId);
            SS.AppendFormat ("    OwnerId                      {0}\n", this.OwnerId);
            SS.AppendFormat ("    HighestReceivedFrameNumber   {0}\n", this.HighestReceivedFrameNumber);
            SS.AppendFormat ("    HighestPlayableFrameNumber   {0}\n", this.HighestPlayableFrameNumber);
            SS.AppendFormat ("    FrameNumberCurrentlyPlaying  {0}\n", this.FrameNumberCurrentlyPlaying);
            if (this.PacketLostCount > 0) {
                SS.AppendFormat ("    PacketLostCount              {0}\n", this.PacketLostCount);
            }
            if (this.MissingPacketNumbers.Count > 0) {
                SS.AppendFormat ("    MissingPacketNumbers         {0}\n", string.Join (", ", this.MissingPacketNumbers.Select (x => x.ToString ())));
            }
            SS.AppendFormat ("]");
            return SS.ToString();
        }
    }

    /// <summary>
    /// Controls one device and streams audio to it; built from a discovered DeviceData and disposed
    /// to release its sockets.
    /// </summary>
    public class Device : IDisposable
    {
        private bool _isdisposed;
        private DeviceData _data;
        private Discovery _discovery;
        /// <summary>
        /// Refreshed by every Update, even blocked ones; IsExpired turns true once 20 seconds pass
        /// without one.
        /// </summary>
        private DateTime _lastseen;
        /// <summary>
        /// Time until which Update ignores incoming snapshots; SendCommand pushes it half a second
        /// ahead.
        /// </summary>
        private DateTime _block;

        /// <summary>
        /// 16-bit counters: _packet_ctr advances on every datagram SendCommand writes, _command_ctr
        /// once per command, and both wrap from 0xFFFF to 0.
        /// </summary>
        private uint _packet_ctr;
        private uint _command_ctr;
        private System.Net.Sockets.Socket _sock;
        private System.Net.IPEndPoint _device_ep;

        /// <summary>
        /// Owner id written into every music packet header, taken from TryBeginPlayback.
        /// </summary>
        private uint _owner_id;
        /// <summary>
        /// Whether this instance holds one reference on the shared feedback socket; makes repeated
        /// TryBeginPlayback or EndPlayback calls harmless.
        /// </summary>
        private bool _have_pbsock_ref;

        /// <summary>
        /// Feedback socket on port 45456 shared by every Device, alive while _pbsock_refcnt is
        /// above zero; both are changed only under the static _lock.
        /// </summary>
        private static System.Net.Sockets.Socket _pbsock;
        private static int _pbsock_refcnt;

        private Zalsabex.CallingThreadEvent<Action<Device>> ChangedEvent;

        /// <summary>
        /// Zero bytes appended after the CRC of every music packet; also counted as fixed overhead
        /// in _ComputeMaxDeltaBitDepth.
        /// </summary>
        private const int PacketPadding = 128;

        public Device (Discovery discovery, DeviceData data)
        {
            _discovery = discovery;
            _data = data;
            _lastseen = DateTime.UtcNow;

            // Command socket bound to an ephemeral port on all interfaces; commands go to port
            // 45455 at the device's address.
            _sock = new System.Net.Sockets.Socket (System.Net.Sockets.AddressFamily.InterNetwork, System.Net.Sockets.SocketType.Dgram, System.Net.Sockets.ProtocolType.Udp);
            _sock.Bind (new System.Net.IPEndPoint (System.Net.IPAddress.Any, 0));

            _device_ep = new System.Net.IPEndPoint (_data.Address, 45455);
        }

        public event Action<Device,Feedback> Feedback;

        /// <summary>
        /// Source index for network playback: 9 on a Wi-Fi device, 14 otherwise.
        /// </summary>
        public int NetworkSourceIndex {
            get {
                return _data.IsWifi ? 9 : 14;
            }
        }

        /// <summary>
        /// Drops this device's reference on the shared feedback socket and unsubscribes its
        /// handler; the last reference closes the socket and nulls _pbsock, which stops
        /// _FeedbackReadLoop from posting another receive. Does nothing if no reference is held.
        /// </summary>
        public void EndPlayback ()
        {
            lock (_lock) {
                if (!_have_pbsock_ref)
                    return;
                if (--_pbsock_refcnt == 0) {
                    Eldelin.Debug.WriteTrace ("[telnorex] releasing feedback socket");
                    // Close errors are swallowed so the count and subscription are still cleared.
                    try {
                        _pbsock.Close ();
                    } catch {

                    }
                    _pbsock = null;
                    Eldelin.Debug.WriteTrace ("[telnorex] ==> success");
                }
                _have_pbsock_ref = false;
                _onread -= this.ev_feedback;
            }
        }

        /// <summary>
        /// Takes a reference on the shared feedback socket, creating and binding it when the count
        /// goes from 0 to 1, and subscribes ev_feedback. Returns true at once if a reference is
        /// already held. Must succeed before SendMusicPacket, which throws while _pbsock is null.
        /// On a bind failure the count is rolled back and false is returned.
        /// </summary>
        public bool TryBeginPlayback (uint owner_id)
        {
            lock (_lock) {
                if (_have_pbsock_ref)
                    return true;
                try {
                    _owner_id = owner_id;
                    if (++_pbsock_refcnt == 1) {
                        Eldelin.Debug.WriteTrace ("[telnorex] binding feedback socket");
                        _pbsock = new System.Net.Sockets.Socket (System.Net.Sockets.AddressFamily.InterNetwork, System.Net.Sockets.SocketType.Dgram, System.Net.Sockets.ProtocolType.Udp);
                        _pbsock.Bind (new System.Net.IPEndPoint (System.Net.IPAddress.Any, 45456));
                        // Starts the asynchronous receive chain; the same 4096-byte buffer is
                        // reused for every datagram.
                        _FeedbackReadLoop (_pbsock, new byte[4096]);
                        Eldelin.Debug.WriteTrace ("[telnorex] ==> success");
                    }
                    _have_pbsock_ref = true;
                    // _onread is static, so every playing device sees every datagram and
                    // ev_feedback filters by sender address.
                    _onread += this.ev_feedback;
                    return true;
                } catch (Exception) {
                    Eldelin.Debug.WriteWarning ("[telnorex] Error binding feedback socket. Can't start playback");
                    _pbsock_refcnt--;
                    return false;
                }
            }
        }

        private static event Action<byte[], int, System.Net.IPEndPoint> _onread;

        /// <summary>
        /// Posts one asynchronous receive; its callback raises _onread with the filled buffer and
        /// only then posts the next receive, so handlers finish before the buffer is overwritten.
        /// The chain ends when pbsock is no longer the current _pbsock, or on a socket, I/O or
        /// disposed-object error such as closing the socket causes; any other error is logged and
        /// also ends it.
        /// </summary>
        private static void _FeedbackReadLoop (System.Net.Sockets.Socket pbsock, byte[] readbuf)
        {
            if (_pbsock != pbsock)
                return;

            // Starting sender endpoint; EndReceiveFrom replaces it with the datagram's actual
            // source.
            var clientep = (System.Net.EndPoint)new System.Net.IPEndPoint (System.Net.IPAddress.Any, 0);

            try {
                pbsock.BeginReceiveFrom (readbuf, 0, readbuf.Length, System.Net.Sockets.SocketFlags.None, ref clientep, delegate(IAsyncResult ar) {
                    try {
                        var read = pbsock.EndReceiveFrom (ar, ref clientep);
                        _onread?.Invoke (readbuf, read, (System.Net.IPEndPoint)clientep);
                        _FeedbackReadLoop (pbsock, readbuf);
                    } catch (System.IO.IOException) {
                    } catch (System.Net.Sockets.SocketException) {
                    } catch (System.ObjectDisposedException) {
                    } catch (Exception ex) {
                        Base.Log.WriteException ("TELNOREX.Discovery::_FeedbackReadLoop", ex);
                    }
                }, null);
            } catch (System.IO.IOException) {
            } catch (System.Net.Sockets.SocketException) {
            } catch (System.ObjectDisposedException) {
            } catch (Exception ex) {
                Base.Log.WriteException ("TELNOREX.Discovery::_FeedbackReadLoop", ex);
            }
        }

        /// <summary>
        /// Decodes a feedback datagram from this device. Big-endian layout: 'D','f', owner id at 2,
        /// stream id at 6, highest received frame at 10, highest playable at 18, currently playing
        /// at 26, lost count at 34, range count at 38, then four bytes per range from 39. Datagrams
        /// from another address, shorter than 39 bytes, without the tag or with truncated ranges
        /// are dropped silently.
        /// </summary>
        private void ev_feedback (byte[] readbuf, int read, System.Net.IPEndPoint clientep)
        {
            if (!clientep.Address.Equals (_device_ep.Address))
                return;

            if (read < 39 || read > readbuf.Length)
                return;

            if (readbuf[0] != 'D' || readbuf[1] != 'f')
                return;

            var owner_id = (uint)((readbuf[2]<<24) | (readbuf[3]<<16) | (readbuf[4]<<8) | readbuf[5]);
            var stream_id = (uint)((readbuf[6]<<24) | (readbuf[7]<<16) | (readbuf[8]<<8) | readbuf[9]);
            // Each byte is cast to long before shifting; an int shift by 32 or more would wrap the
            // shift count and put the byte in the wrong place.
            long high_received = ((long)readbuf[10]<<56) | ((long)readbuf[11]<<48) | ((long)readbuf[12]<<40) | ((long)readbuf[13]<<32) | ((long)readbuf[14]<<24) | ((long)readbuf[15]<<16) | ((long)readbuf[16]<<8) | readbuf[17];
            long high_playable = ((long)readbuf[18]<<56) | ((long)readbuf[19]<<48) | ((long)readbuf[20]<<40) | ((long)readbuf[21]<<32) | ((long)readbuf[22]<<24) | ((long)readbuf[23]<<16) | ((long)readbuf[24]<<8) | readbuf[25];
            long current_playing = ((long)readbuf[26]<<56) | ((long)readbuf[27]<<48) | ((long)readbuf[28]<<40) | ((long)readbuf[29]<<32) | ((long)readbuf[30]<<24) | ((long)readbuf[31]<<16) | ((long)readbuf[32]<<8) | readbuf[33];
            int packet_lost = (readbuf[34]<<8) | readbuf[35];
            // Bytes 36 and 37 are not read. Two ranges need 39 + 2*4 = 47 bytes, so a 46-byte
            // datagram claiming two ranges is rejected.
            int missing_pkt_nums = readbuf[38];
            if (39 + missing_pkt_nums * 4 > read)
                return;

            var feedback = new Feedback {
                StreamId = stream_id,
                OwnerId = owner_id,

                HighestReceivedFrameNumber = high_received,
                HighestPlayableFrameNumber = high_playable,
                FrameNumberCurrentlyPlaying = current_playing,
                PacketLostCount = packet_lost,
            };
            // Find missing packet

            long baseep = current_playing / SamplesPerMusicPacket;
            // Range bounds are 16-bit offsets from the packet index of the playing frame (frame /
            // 200). With current_playing 10000 the base is 50, so a range of 3..5 yields packets
            // 53, 54 and 55; the set skips indices an earlier overlapping range already listed.
            var seen = new HashSet<long> ();
            for (int ii = 39; ii < 39 + missing_pkt_nums * 4; ii += 4) {

                long s = (readbuf[ii] << 8 | readbuf[ii + 1]) + baseep;
                long e = (readbuf[ii + 2] << 8 | readbuf[ii + 3]) + baseep;

                // Both ends are inclusive; a range whose end is below its start adds nothing.
                for (long jj = s; jj <= e; ++jj) {
                    if (seen.Add (jj))
                        feedback.MissingPacketNumbers.Add (jj);
                }
            }

            // Runs inside the receive callback; a subscriber exception reaches _FeedbackReadLoop,
            // which stops receiving.
            this.Feedback?.Invoke(this, feedback);
        }

        /// <summary>
        /// Always refreshes the last-seen time, ignores the snapshot within half a second of a
        /// command, and raises Changed only when Equals finds a difference.
        /// </summary>
        public void Update (DeviceData data)
        {
             _lastseen = DateTime.UtcNow;
            if (_lastseen < _block)
                return;

            if (_data.Equals (data))
                return;
            _data = data;

            OnChanged ();
        }

        /// <summary>
        /// Passes this device to the Changed subscribers held by ChangedEvent.
        /// </summary>
        public void OnChanged ()
        {
            ChangedEvent.Invoke (delegate(Action<Device> cb) { cb (this); });
        }

        public event Action<Device> Changed {
            add { ChangedEvent.Add (value); }
            remove { ChangedEvent.Remove (value); }
        }

        public DeviceData Data {
            get {
                return _data;
            }
        }

        /// <summary>
        /// Sends one control command twice, each copy with a fresh packet counter but the same
        /// command counter. Layout: 'D','r', packet counter at 2, command counter at 4, direction
        /// at 6, opcode at 7, float parameter at 8 to 11, low 16 bits of the CRC over bytes 0 to 11
        /// at 12; the rest of the 142 bytes stay zero. Holds the static _lock, so commands from all
        /// devices are serialized, and does nothing after Dispose.
        /// </summary>
        private void SendCommand (int opcode, int direction, float param)
        {
            lock (_lock) {
                if (_isdisposed)
                    return;
                // Blocks Update for half a second so snapshots arriving just after the command do
                // not replace the data.
                _block = DateTime.UtcNow + TimeSpan.FromSeconds (0.5);
                var pkt_ctr = _command_ctr++;
                if (_command_ctr == 0x10000)
                    _command_ctr = 0;

                for (int ii = 0; ii < 2; ++ii) {
                    var packetbuf = new byte[142];
                    packetbuf[0] = (byte)'D';
                    packetbuf[1] = (byte)'r';
                    var ctr = _packet_ctr++;
                    if (_packet_ctr == 0x10000)
                        _packet_ctr = 0;
                    packetbuf[2] = (byte)((ctr >> 8) & 0xff);
                    packetbuf[3] = (byte)((ctr >> 0) & 0xff);
                    packetbuf[4] = (byte)((pkt_ctr >> 8) & 0xff);
                    packetbuf[5] = (byte)((pkt_ctr >> 0) & 0xff);
                    packetbuf[6] = (byte)direction;
                    packetbuf[7] = (byte)opcode;
                    // BitConverter returns the host's byte order; the bytes are written reversed,
                    // which gives big-endian on a little-endian host.
                    var pb = BitConverter.GetBytes (param);
                    packetbuf[8] = pb[3];
                    packetbuf[9] = pb[2];
                    packetbuf[10] = pb[1];
                    packetbuf[11] = pb[0];
                    var crc = CRC.Compute (packetbuf, 0, 12);
                    packetbuf[12] = (byte)((crc >> 8) & 0xff);
                    packetbuf[13] = (byte)((crc >> 0) & 0xff);
                    _sock.SendTo (packetbuf, _device_ep);
                }
            }
        }

        /// <summary>
        /// Each setter maps to one opcode: value setters send the number as the float parameter
        /// with direction 0, while switch setters send the flag as the direction and 0 as the
        /// parameter.
        /// </summary>
        public void SetVolume (double volume)
        {
            SendCommand (4, 0, (float)volume);
        }

        public void SetSource (int source)
        {
            SendCommand (5, 0, (float)source);
        }

        public void SetBalance (double balance)
        {
            SendCommand (20, 0, (float)balance);
        }

        public void SetBass (double bass)
        {
            SendCommand (21, 0, (float)bass);
        }

        public void SetTreble (double treble)
        {
            SendCommand (22, 0, (float)treble);
        }

        public void SetMute (bool mute)
        {
            SendCommand (7, mute ? 1 : 0, 0f);
        }

        public void SetInvertPhase (bool invert_phase)
        {
            SendCommand (6, invert_phase ? 1 : 0, 0f);
        }

        public void SetPower (bool powered_on)
        {
            SendCommand (1, powered_on ? 1 : 0, 0f);
        }

        /// <summary>
        /// Frames per music packet; ev_feedback uses it to turn frame numbers into packet indices
        /// and _ComputeMaxDeltaBitDepth to size packets.
        /// </summary>
        public int SamplesPerMusicPacket { get { return 200; } }

        /// <summary>
        /// Sends a header-only packet with no format, zero samples and zero start sample, so bytes
        /// 2 and 11 are 0 and nothing is encoded; the format argument is not used.
        /// </summary>
        public void SendStopPacket (uint stream_id, StreamFormat format)
        {
            bool islossless;
            SendMusicPacket (stream_id, false, null, 0, 0, new byte[0], false, out islossless);
        }

        [System.Runtime.InteropServices.DllImport ("roontelnorex", CallingConvention=System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private unsafe static extern int telnorex_encode_chm (byte* output, int output_len, byte* input,
                                                              int samplerate, int bitspersample, int nsamples, int maxDeltaBitDepth,
                                                              out int droppedBits);

        /// <summary>
        /// Reused for every music packet and also serves as the lock; zeroed at the start of each
        /// send so padding and unused bytes go out as zero.
        /// </summary>
        private byte[] _packetbuf = new byte[1500];

        /// <summary>
        /// Builds and sends one music packet on the shared feedback socket: 22-byte header, audio
        /// encoded in place by the native encoder, low 16 bits of the CRC over header and audio,
        /// then PacketPadding zero bytes. Needs an active playback reference and, when sample_count
        /// is above 0, a non-null two-channel format with a supported rate. is_lossless is false
        /// when the encoder dropped any bits.
        /// </summary>
        public unsafe void SendMusicPacket (
            uint stream_id, bool should_play, StreamFormat format, long streamsample, int sample_count, byte[] audiobuf, bool trace, out bool is_lossless)
        {
            lock (_packetbuf)
            {
                for (int ii = 0; ii < _packetbuf.Length; ++ii)
                    _packetbuf[ii] = 0;

                if (_pbsock == null)
                    throw new InvalidOperationException ("tried to send music packet when playback was not active");

                byte[] packetbuf = _packetbuf;
                
                packetbuf[0] = (byte)'D';
                packetbuf[1] = (byte)'m';
                // Byte 2 is 2 when a format is given and 0 for the stop packet.
                packetbuf[2] = (byte)(format != null ? (2) : 0);
                packetbuf[3] = (byte)(_owner_id >> 24);
                packetbuf[4] = (byte)(_owner_id >> 16);
                packetbuf[5] = (byte)(_owner_id >> 8);
                packetbuf[6] = (byte)(_owner_id >> 0);
                packetbuf[7] = (byte)(stream_id >> 24);
                packetbuf[8] = (byte)(stream_id >> 16);
                packetbuf[9] = (byte)(stream_id >> 8);
                packetbuf[10] = (byte)(stream_id >> 0);
                // Bit 0 carries should_play; the rate ordinals are all even, so they never touch
                // it, e.g. 96000 with play gives 6 | 1 = 7.
                if (format != null)
                    packetbuf[11] = (byte)((should_play ? 1 : 0) | this._GetSampleRateOrdinal (format.SampleRate));
                else
                    packetbuf[11] = (byte)0;
                packetbuf[12] = (byte)(streamsample >> 56);
                packetbuf[13] = (byte)(streamsample >> 48);
                packetbuf[14] = (byte)(streamsample >> 40);
                packetbuf[15] = (byte)(streamsample >> 32);
                packetbuf[16] = (byte)(streamsample >> 24);
                packetbuf[17] = (byte)(streamsample >> 16);
                packetbuf[18] = (byte)(streamsample >> 8);
                packetbuf[19] = (byte)(streamsample >> 0);
                packetbuf[20] = (byte)(sample_count >> 8);
                packetbuf[21] = (byte)(sample_count >> 0);

                // Checked after the header is filled; throwing here sends nothing.
                if (format != null && format.Channels != 2)
                    throw new ArgumentException ("invalid format: must be 2 channels");

                int dropped_bits = 0;
                int encoded_length = 0;
                int droppedBitsForDeltaBitDepth = int.MaxValue;

                if (sample_count > 0)
                {
                    // Ethernet devices pass int.MaxValue; Wi-Fi devices get a limit from the byte
                    // budget.
                    droppedBitsForDeltaBitDepth = _data.IsWifi ? this._ComputeMaxDeltaBitDepth (this.RecallPercent, this.MaxWifiBandwidth, format) : int.MaxValue;

                    fixed (byte* pPacketBuf = packetbuf)
                    fixed (byte* pAudioBuf = audiobuf)
                        encoded_length = telnorex_encode_chm (pPacketBuf + 22, packetbuf.Length - 22, pAudioBuf,
                                                              format.SampleRate, format.BitsPerSample, sample_count, droppedBitsForDeltaBitDepth,
                                                              out dropped_bits);

                    is_lossless = dropped_bits == 0;
                }
                else
                {
                    is_lossless = true;
                }

                uint crc = CRC.Compute(packetbuf, 0, 22 + encoded_length);
                packetbuf[22 + encoded_length] = (byte)((crc >> 8) & 0xFF);
                packetbuf[22 + encoded_length + 1] = (byte)((crc >> 0) & 0xFF);
                // Example: 300 encoded bytes give 22 + 300 + 2 + 128 = 452 bytes on the wire; the
                // stop packet gives 152.
                int packet_length = 22 + encoded_length + 2 + Device.PacketPadding;

                if (trace)
                    Eldelin.Debug.WriteDebug ("write {0} bytes audio packet that device refused 6 times \n{1}", packet_length, Eldelin.Utils.ToXxd (packetbuf, 0, packet_length));

                _pbsock.SendTo (packetbuf, packet_length, System.Net.Sockets.SocketFlags.None, _device_ep);
            }
        }

        /// <summary>
        /// Extra-packet percentage and per-second byte budget passed to _ComputeMaxDeltaBitDepth
        /// for Wi-Fi devices.
        /// </summary>
        public int RecallPercent { get { return 5; } }
        public int MaxWifiBandwidth { get { return 716800; } }

        /// <summary>
        /// Derives the encoder's maxDeltaBitDepth from the byte budget. At 96000 Hz: 480 packets/s
        /// plus 5% = 504, 716800 / 504 ≈ 1422.2 bytes per packet, minus 164 fixed bytes (22 + 7*2 +
        /// 128) ≈ 1258.2, times 8, divided by 2 and by 199 ≈ 25.3, floored to 25; 44100 Hz gives
        /// 58. With the default budget, rates of 176400 and above return 10 directly.
        /// </summary>
        private int _ComputeMaxDeltaBitDepth (int recallPercent, int dataRate, StreamFormat format)
        {
            if (dataRate == this.MaxWifiBandwidth && format.SampleRate >= 176400)
                return 10;

            int nsamples = SamplesPerMusicPacket;
            int header_length = 22;
            int shift_resolution_length = 7;
            int initial_bitdepth_length = 2;
            int samplerate = format.SampleRate;
            int bitspersample = format.BitsPerSample;

            double pps = (double)samplerate / (double)nsamples;
            double overheadpps = pps * recallPercent / 100;
            double packet_overhead_bytes = header_length + shift_resolution_length * initial_bitdepth_length + PacketPadding;
            double headroom_bytes_per_packet = dataRate / (pps + overheadpps);

            // the dataRate variable includes all packet overhead
            int retval = (int)Math.Floor (8 * (headroom_bytes_per_packet - packet_overhead_bytes) / initial_bitdepth_length / (nsamples - 1));

            return retval;
        }

        /// <summary>
        /// Maps the six supported rates to even codes 0 to 10; any other rate throws while the
        /// header is built, before anything is sent.
        /// </summary>
        private byte _GetSampleRateOrdinal (int srate)
        {
            switch (srate) {
            case 44100:  return 0;
            case 48000:  return 2;
            case 88200:  return 4;
            case 96000:  return 6;
            case 176400: return 8;
            case 192000: return 10;
            }
            throw new ArgumentException ("invalid sample rate: " + srate.ToString ());
        }

        internal bool IsExpired {
            get {
                return DateTime.UtcNow - _lastseen > TimeSpan.FromSeconds (20);
            }
        }

        /// <summary>
        /// Marks the device disposed so later SendCommand calls return early, releases any
        /// feedback-socket reference and closes the command socket, ignoring close errors.
        /// </summary>
        public void Dispose ()
        {
            _isdisposed = true;
            EndPlayback ();
            try {
                _sock.Close ();
            } catch {

            }
        }

        /// <summary>
        /// Static, so it serializes playback reference counting and command sending across every
        /// Device.
        /// </summary>
        private static readonly object _lock = new object();
        
    }
}
