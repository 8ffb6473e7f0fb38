/*
 * Turns 16-bit stereo 44.1 kHz PCM into AirPlay RTP audio packets. Packet runs the native ALAC
 * encoder into a shared buffer, BuildAudioRtpPacket writes the RTP header, and Encrypt fills the
 * payload according to the encryption type. Each finished packet is stored by sequence number in
 * the retransmit buffer. AnnounceBody produces the matching SDP and adds the wrapped AES key and
 * IV when AES is used. The encoder handle, the AES instance and the cached ChaCha cipher live as
 * long as the sender and are released in Dispose.
 */
using System;
using System.Net;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using NaCl.Core;
using Zalsabex.Audio.AirPlay.Legacy;

namespace Zalsabex.Audio.AirPlay;

// AirPlay audio path: ALAC-encoded RTP audio packets, optionally encrypted with
// AES-128-CBC or ChaCha20-Poly1305, using the native applealac encoder via P/Invoke.
internal sealed class AirPlayAudioSender : IDisposable {
  public RetransmitBuffer Retransmit => _retransmit;

  public AirPlayAudioSender(RandomNumberGenerator rng, int retransmitCapacity = 4000) {
    _rng = rng;
    _retransmit = new RetransmitBuffer(retransmitCapacity);
    // One native encoder is created at 352 frames per packet, 44100 Hz, 16 bits and 2 channels;
    // the same values appear in the fmtp line of AnnounceBody.
    _alac_encoder = Native.applealac_encoder_new(frames_per_packet: 352, samplerate: 44100, bitspersample: 16, channels: 2);
  }

  public int EncodeAlac(byte[] pcm_data, int pcm_size) {
    return Native.applealac_encoder_encode(_alac_encoder, pcm_data, pcm_size, _alacbuf);
  }

  public byte[] Packet(bool marker, ushort seq, uint rtpTime, int ssrc, AudioPacketEncryptionType encryptionType, byte[] sessionKey, byte[] pcm) {
    // Encoding writes into the shared _alacbuf, and its returned length becomes the payload
    // length, so each call overwrites the previous frame; the returned packet is a new array
    // holding its own copy.
    return BuildAudioRtpPacket(marker, seq, rtpTime, ssrc, encryptionType, sessionKey, _alacbuf, EncodeAlac(pcm, pcm.Length));
  }

  internal static string AnnounceBody(string username, string sessionId, string sessionVersion, IPAddress local, IPAddress receiver, bool aes) {
    var sb = new StringBuilder();

    sb.Append("v=0\r\n");
    sb.Append($"o={username} {sessionId} {sessionVersion} IN IP4 {local}\r\n");
    sb.Append($"s={username}\r\n");
    sb.Append($"c=IN IP4 {receiver}\r\n");
    sb.Append("t=0 0\r\n");
    sb.Append("m=audio 0 RTP/AVP 96\r\n");
    sb.Append("a=rtpmap:96 AppleLossless\r\n");
    // The values 352, 16, 2 and 44100 on this line are also the encoder's settings.
    sb.Append("a=fmtp:96 352 0 16 40 10 14 2 255 0 0 44100\r\n");
    sb.Append("a=min-latency:11025\r\n");

    if (aes) {
      sb.Append("a=rsaaeskey:" + RsaWrappedAesKey + "\r\n");
      sb.Append("a=aesiv:" + AesIv + "\r\n");
    }

    // The empty line ends the SDP body.
    sb.Append("\r\n");

    return sb.ToString();
  }

  // Builds one audio RTP packet (header + payload) and records it in the retransmit buffer.
  public byte[] BuildAudioRtpPacket(bool marker, ushort seq, uint rtpTime, int ssrc, AudioPacketEncryptionType encryptionType, byte[] sessionKey, byte[] payload, int payloadLen) {
    // A 12-byte RTP header comes first; ChaCha adds a 16-byte tag and 8 nonce bytes, so a 100-byte
    // payload gives a 136-byte packet instead of 112.
    var packet = encryptionType is AudioPacketEncryptionType.ChaChaPoly ? new byte[payloadLen + 36] : new byte[payloadLen + 12];

    // Byte 0 is fixed; byte 1 carries the marker bit in its MSB.
    packet[0] = 0b1000_0000;
    // 0b1100_0000 >> 1 is 96, the payload type in the rtpmap line, and a set marker makes byte 1
    // equal 224.
    packet[1] = (byte)(0b1100_0000 >> 1 | (marker ? 128 : 0));
    AirPlayCrypto.WriteUInt16BE(packet, 2, seq);
    AirPlayCrypto.WriteUInt32BE(packet, 4, rtpTime);
    AirPlayCrypto.WriteUInt32BE(packet, 8, (uint)ssrc);
    // The header must be written first, because its bytes 4 to 11 (timestamp and SSRC) are the
    // ChaCha associated data.
    Encrypt(encryptionType, sessionKey, payload, payloadLen, packet, 12, aad: packet.AsSpan(4, 8));
    _retransmit.Add(seq, packet); // record the finished packet for retransmission
    return packet;
  }

  // `blob[..len]` is the payload, written to `output` at `output_offset`.
  // `aad`, if set, is the authenticated associated data covered by chacha.
  internal void Encrypt(AudioPacketEncryptionType encryption_type, byte[] session_key, byte[] blob, int len, byte[] output, int output_offset, ReadOnlySpan<byte> aad = default) {
    if (encryption_type is AudioPacketEncryptionType.AES) {
      // AES-128-CBC over the whole 16-byte blocks with the constant IV; the tail shorter than 16 bytes is copied in the clear.
      var full = len / 16 * 16;

      // For len 100, full is 96, and the last 4 bytes are copied unencrypted; PaddingMode.None
      // keeps the ciphertext the same length as the input.
      if (full > 0)
        _aes.EncryptCbc(blob.AsSpan(0, full), _iv, output.AsSpan(output_offset, full), PaddingMode.None);

      System.Buffer.BlockCopy(blob, full, output, output_offset + full, len - full);
    }
    else if (encryption_type is AudioPacketEncryptionType.ChaChaPoly) {
      // The cipher is cached by array reference, so it is rebuilt only when a different key array
      // is passed, not when the same array's contents change.
      if (!ReferenceEquals(session_key, _chacha_key)) {
        _chacha = new NaCl.Core.ChaCha20Poly1305(session_key);
        _chacha_key = session_key;
      }

      // 12-byte nonce: four zero bytes then eight random bytes; the random part is appended after the tag.
      Span<byte> nonce = stackalloc byte[12];
      nonce[..4].Clear();
      _rng.GetBytes(nonce[4..]);

      // The tag follows the ciphertext. The 8 random nonce bytes go to the last 8 bytes of the
      // whole output array, which BuildAudioRtpPacket sizes so they land right after the tag.
      _chacha!.Encrypt(nonce, blob.AsSpan(0, len), output.AsSpan(output_offset, len), output.AsSpan(output_offset + len, 16), aad); nonce[4..].CopyTo(output.AsSpan()[^8..]);
    }
    else {
      System.Buffer.BlockCopy(blob, 0, output, output_offset, len);
    }
  }

  private static Aes NewAes() {
    var aes = Aes.Create(); aes.Key = _aes_key; return aes;
  }

  // RSA-wrapped AES key and IV announced to the receiver.
  private const string RsaWrappedAesKey = "VjVbxWcmYgbBbhwBNpMk4Y5ZLQtShT874FfqJNIHK84qBU6YTxAjzeOTmblMupFC7CAxGZZMtNHm8TWWYWyVusi6yfC2tGBw5KGUKVrSN6pN7BaNqXDr0jhFC3clmJJiuNq8jApQacYI9NxmOPLQHh71Xj1T1Vd6cUInj6eXR5oLf1JqnoGBpaTKsOSQjpuehVqKPqLv0D0UGOWAs5mEiL5nSFRmK3cjRfsW4boR/H2v7tSSTYeU3dm2dtitgFtmzUdEWg+ep6enBv+stk9afYFkC4hQ+RALWjGpx6sr1IHhepaw2etot0bYQX5a7CkwaZkqyQS5nh3tukcPrlElKo";
  private const string AesIv = "ePRBLI0XN5ArFaaz7ncNZw";

  // AES key
  private static readonly byte[] _aes_key = [
    0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00
  ];

  // constant IV (from announced aesiv)
  private static readonly byte[] _iv = [
    0x78, 0xF4, 0x41, 0x2C, 0x8D, 0x17, 0x37, 0x90, 0x2B, 0x15, 0xA6, 0xB3, 0xEE, 0x77, 0x0D, 0x67,
  ];

  /// <summary>
  /// One AES instance per sender is reused for every packet.
  /// </summary>
  private readonly Aes _aes = NewAes();
  private readonly RetransmitBuffer _retransmit;
  private readonly RandomNumberGenerator _rng;
  private NaCl.Core.ChaCha20Poly1305? _chacha;
  private byte[]? _chacha_key;
  private nint _alac_encoder;
  /// <summary>
  /// Receives encoder output; the length returned by EncodeAlac marks how much of it is payload.
  /// </summary>
  private readonly byte[] _alacbuf = new byte[4096];

  public byte[] AlacBuffer => _alacbuf;

  public void Dispose() {
    _aes.Dispose();

    // The handle is zeroed after deletion so a second Dispose skips the delete; errors from the
    // native delete are ignored.
    if (_alac_encoder != IntPtr.Zero)
      try { Native.applealac_encoder_delete(_alac_encoder); } catch { }

    _alac_encoder = IntPtr.Zero;
  }

  private static class Native {
    [DllImport("applealac", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint applealac_encoder_new(int frames_per_packet, int samplerate,
      int bitspersample, int channels);

    [DllImport("applealac", CallingConvention = CallingConvention.Cdecl)]
    public static extern void applealac_encoder_delete(nint encoder);

    [DllImport("applealac", CallingConvention = CallingConvention.Cdecl)]
    public static extern int applealac_encoder_encode(nint encoder, byte[] pcm_data, int pcm_size, byte[] alac_data);
  }
}
