/*
 * Exposes an HLS audio playlist as a forward-reading Stream that can seek to segment boundaries.
 * Construction follows master playlists down to the highest-bandwidth media playlist. It then
 * parses every segment with its byte range, AES-128 key, IV and timing, and loads the first
 * segment. Each load fetches one segment over HTTP with retries, decrypts it and skips a leading
 * ID3 tag; for MPEG-TS it also demuxes the PES audio. The result goes into a shared 1 MiB buffer,
 * which Read drains before loading the next segment. Seek only records a target segment for the
 * next Read to apply, and both Seek and Length need the StreamFormat given by SetStreamFormat.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Threading;
using Base;
using Zalsabex.Media;

namespace Zalsabex.Audio;

/**
 * @brief Implementation of HLS Stream using AES 128 encryption
 *
 *
 *
 */
public class AESHLSStream : Stream {
    /// <summary>
    /// Index of the next segment _LoadNextSegment will fetch; once a segment's bytes are in
    /// _buffer, it already points past that segment.
    /// </summary>
    int _current_seg = 0;
    /// <summary>
    /// _readlock serializes whole Read calls, while _lock guards the short updates of segment
    /// index, buffer counters, position and pending seek that Seek, Position and Close also touch.
    /// </summary>
    private readonly Object _readlock = new Object();
    private readonly Object _lock = new Object();
    /// <summary>
    /// Sum of all segment durations in seconds, set once by _ParseMediaPlaylist.
    /// </summary>
    double _total_duration = 0;
    List<Segment> _segments = new List<Segment>();
    private StreamFormat _streamFormat;

    /// <summary>
    /// One playlist entry. Start and Length are set only for #EXT-X-BYTERANGE entries; StartTime
    /// and EndTime are cumulative seconds that Seek uses to map a time to a segment.
    /// </summary>
    private class Segment {
        public int Seq;
        public string TsUrl;
        public long? Start;
        public long? Length;
        public double Duration;
        public byte[] EncryptionKey;
        public byte[] IV;
        public double StartTime;
        public double EndTime;
    }

    Uri _playlist_uri = null;
    string _auth_token = null;
    CookieContainer _cookie_jar = null;
    CancellationTokenSource _cancellation_source = null;

    /// <summary>
    /// Holds the current segment's decoded bytes: _buffer_len bytes are valid and _buffer_pos is
    /// the read cursor, so the segment is used up when _buffer_pos reaches _buffer_len.
    /// </summary>
    byte[] _buffer;
    int _buffer_pos = 0;
    int _buffer_len = 0;

    /// <summary>
    /// Order matters here. The query is kept as the auth token, and the cookie jar and cancellation
    /// source are created before the first fetch, because _FetchWithRetry and _BuildAbsoluteUrl use
    /// them. The buffer must exist before parsing, because parsing loads the first segment. Network
    /// and parse errors propagate out of the constructor.
    /// </summary>
    public AESHLSStream(Uri uri) {
        _playlist_filename = Path.GetFileName(uri.LocalPath);
        if (string.IsNullOrEmpty(_playlist_filename))
            _playlist_filename = "unknown.m3u8";
        // The raw query, without '?', is added to every derived URL that has no query of its own.
        _auth_token = uri.Query.TrimStart('?');
        _cookie_jar = new CookieContainer();
        _cancellation_source = new CancellationTokenSource();

        uri = _ResolveMasterPlaylist(uri);
        _playlist_uri = uri;

        _buffer = new byte[1048576];

        _ParseMediaPlaylist();
    }

    public void SetStreamFormat(StreamFormat format) {
        _streamFormat = format;
    }

    string _BuildAbsoluteUrl(string baseUrl, string relativeUrl) {
        Uri ub = new Uri(baseUrl);
        Uri combined = string.IsNullOrWhiteSpace(relativeUrl) ? ub : new Uri(ub, relativeUrl.Trim());
        if (!string.IsNullOrEmpty(_auth_token) && string.IsNullOrEmpty(combined.Query)) {
            UriBuilder builder = new UriBuilder(combined);
            builder.Query = _auth_token;
            combined = builder.Uri;
        }
        return combined.ToString();
    }

    /// <summary>
    /// Keeps fetching until it reaches a playlist with no #EXT-X-STREAM-INF entries, which is taken
    /// as the media playlist. At each level the variant with the largest BANDWIDTH wins, and its
    /// URL, with the auth token, becomes the next playlist to fetch.
    /// </summary>
    Uri _ResolveMasterPlaylist(Uri uri) {
        while (true) {
            using (var ms = new MemoryStream(_FetchWithRetry(uri.ToString(), "Fetching master playlist"))) {
                using (var sr = new StreamReader(ms)) {
                    var variants = new List<Tuple<int, Uri>>();
                    string line;
                    while ((line = sr.ReadLine()) != null) {
                        line = line.Trim();
                        if (line.StartsWith("#EXT-X-STREAM-INF:", StringComparison.Ordinal)) {
                            // The variant URI is the line right after the tag; a tag at the end of
                            // the file is skipped.
                            string url_line = sr.ReadLine();
                            if (url_line != null) {
                                int bw = 0;
                                // Attributes are split on ',' and '=', and pieces that don't give
                                // exactly one key and one value are ignored; a missing BANDWIDTH
                                // leaves bw at 0.
                                foreach (string p in line.Substring("#EXT-X-STREAM-INF:".Length).Split(',')) {
                                    var kv = p.Split('=');
                                    if (kv.Length == 2 && kv[0] == "BANDWIDTH")
                                        Utils.TryParseInt(kv[1], out bw);
                                }
                                string urlStr = _BuildAbsoluteUrl(uri.ToString(), url_line);
                                variants.Add(Tuple.Create(bw, new Uri(urlStr)));
                            }
                        }
                    }
                    if (variants.Count > 0) {
                        // On a bandwidth tie the earliest variant wins, since OrderByDescending is
                        // a stable sort.
                        uri = variants.OrderByDescending(x => x.Item1).First().Item2;
                        continue;
                    }
                    return uri;
                }
            }
        }
    }

    private string _playlist_filename;

    /// <summary>
    /// Walks the media playlist once, carrying tag state (#EXTINF duration, key, IV, byte range)
    /// forward until a URI line turns it into a Segment. Afterwards it loads the first segment so
    /// Read has data at once.
    /// </summary>
    void _ParseMediaPlaylist() {
        using (var ms = new MemoryStream(_FetchWithRetry(_playlist_uri.ToString(), "Fetching media playlist"))) {
            using (var sr = new StreamReader(ms)) {
                double? dur = null;
                // foffset is where the next byte range starts when #EXT-X-BYTERANGE has no
                // '@offset'; it moves past each ranged segment.
                long foffset = 0;
                long? flen = null;
                // seq numbers segments from 0 in playlist order and feeds the derived IV.
                int seq = 0;
                double ttime = 0;
                string line;

                while ((line = sr.ReadLine()) != null) {
                    line = line.Trim();
                    if (line.StartsWith("#EXTINF:", StringComparison.Ordinal)) {
                        // Takes the number between ':' and the first ',', so "#EXTINF:9.984,title"
                        // sets dur to 9.984. The invariant culture keeps '.' as the decimal
                        // separator.
                        double d = double.Parse(line.Split(':')[1].Split(',')[0], System.Globalization.CultureInfo.InvariantCulture);
                        dur = d;
                    } else if (line.StartsWith("#EXT-X-KEY:METHOD=AES-128", StringComparison.Ordinal)) {
                        var uriMatch = System.Text.RegularExpressions.Regex.Match(line, @"URI=""([^""]+)""");
                        var ivMatch = System.Text.RegularExpressions.Regex.Match(line, @"IV=0x([0-9a-fA-F]{32})");

                        if (uriMatch.Success) {
                            var keyUri = uriMatch.Groups[1].Value;
                            // Build absolute URL for key, preserving auth token
                            string absoluteKeyUrl = _BuildAbsoluteUrl(_playlist_uri.ToString(), keyUri);
                            // The key bytes stay attached to every following segment until another
                            // AES-128 key tag replaces them.
                            _encryption_key = _FetchWithRetry(absoluteKeyUrl, "Fetching encryption key");
                        }

                        // An IV attribute applies to later segments; a key tag without one clears
                        // it, so IVs are derived from seq again.
                        if (ivMatch.Success) {
                            var ivStr = ivMatch.Groups[1].Value;
                            _explicit_iv = _HexStringToByteArray(ivStr);
                        } else {
                            _explicit_iv = null;
                        }
                    } else if (line.StartsWith("#EXT-X-BYTERANGE:", StringComparison.Ordinal)) {
                        // "#EXT-X-BYTERANGE:500@1000" gives flen 500 and foffset 1000, while
                        // "#EXT-X-BYTERANGE:500" keeps the running foffset.
                        var parts = line.Split(new[] { ':' }, 2)[1].Trim().Split('@');
                        flen = long.Parse(parts[0], System.Globalization.CultureInfo.InvariantCulture);
                        if (parts.Length == 2)
                            foffset = long.Parse(parts[1], System.Globalization.CultureInfo.InvariantCulture);
                    } else if (line.Length > 0 && !line.StartsWith('#')) {
                        // A URI without a preceding #EXTINF gets duration 0, so it spans no time
                        // and Seek's time search cannot land on it.
                        double duration = dur ?? 0;

                        byte[] iv = null;
                        if (_explicit_iv != null) {
                            iv = _explicit_iv;
                        } else if (_encryption_key != null) {
                            // Without an explicit IV, the IV is 16 bytes with seq as a big-endian
                            // 32-bit integer in the last four bytes, so seq 5 gives 00…00 00 00 00
                            // 05.
                            iv = new byte[16];
                            byte[] seq_bytes = BitConverter.GetBytes(seq);
                            if (BitConverter.IsLittleEndian)
                                Array.Reverse(seq_bytes);
                            Array.Copy(seq_bytes, 0, iv, 16 - seq_bytes.Length, seq_bytes.Length);
                        }

                        if (flen.HasValue) {
                            _segments.Add(new Segment {
                                Seq = seq,
                                TsUrl = line,
                                Start = foffset,
                                Length = flen.Value,
                                Duration = duration,
                                EncryptionKey = _encryption_key,
                                IV = iv,
                                StartTime = ttime,
                                EndTime = ttime + duration
                            });
                            // The next range starts right after this one by default. flen is reset
                            // so that a later URI without its own byte-range tag is fetched whole.
                            foffset += flen.Value;
                            flen = null;
                        } else {
                            _segments.Add(new Segment {
                                Seq = seq,
                                TsUrl = line,
                                Start = null,
                                Length = null,
                                Duration = duration,
                                EncryptionKey = _encryption_key,
                                IV = iv,
                                StartTime = ttime,
                                EndTime = ttime + duration
                            });
                        }
                        ttime += duration;
                        // A duration applies to one URI only.
                        dur = null;
                        seq++;
                    }
                }
                _total_duration = ttime;
            }
        }

        // An empty playlist leaves the buffer empty, so Read returns 0.
        if (_segments.Count > 0) {
            _LoadNextSegment();
        }
    }

    byte[] _explicit_iv = null;

    /// <summary>
    /// Turns each pair of hex digits into one byte; the IV regex guarantees 32 digits, which gives
    /// 16 bytes.
    /// </summary>
    static byte[] _HexStringToByteArray(string hex) {
        byte[] ret = new byte[hex.Length / 2];
        for (int i = 0; i < hex.Length; i += 2)
            ret[i / 2] = Convert.ToByte(hex.Substring(i, 2), 16);
        return ret;
    }

    /// <summary>
    /// Downloads url fully into memory. HTTP 403 gets one retry after 200 ms without using the
    /// general retry count, and a second 403 throws CorruptMediaException. Status 429, 5xx, 999 and
    /// unexpected exceptions are retried up to 3 times with waits of 100, 200 and 400 ms, and the
    /// fourth failure throws. Other 4xx codes and 998 throw IOException at once.
    /// </summary>
    byte[] _FetchWithRetry(string url, string operationDescription) {
        if (_isdisposed)
            throw new ObjectDisposedException("AESHLSStream", "Cannot fetch data from a disposed stream");

        int f_retries = 0;
        int f403_retries = 0;
        Exception lastException = null;
        while (f_retries <= 3) {
            try {
                using (var hr = EasyHttp.GetAsync(new EasyHttp.Params {
                    Url = url,
                    TimeOut = TimeSpan.FromSeconds(5),
                    CookieJar = _cookie_jar
                }, _cancellation_source.Token).Result) {
                    if (hr.StatusCode == 403) {
                        if (f403_retries < 1) {
                            f403_retries++;
                            Log.WriteWarning($"[{_playlist_filename}] {operationDescription}: HTTP 403, single retry after {200}ms");
                            Thread.Sleep(200);
                            continue;
                        }
                        Log.WriteWarning($"[{_playlist_filename}] {operationDescription}: HTTP 403 after retry — treating as corrupt media");
                        throw new CorruptMediaException("HTTP 403 after retry - " + operationDescription);
                    }

                    if (hr.StatusCode == 999 || hr.StatusCode == 429 || (hr.StatusCode >= 500 && hr.StatusCode < 600)) {
                        f_retries++;
                        if (f_retries > 3) {
                            throw new IOException($"HTTP request failed with status {hr.StatusCode} after {f_retries} attempts");
                        }
                        // The backoff doubles per attempt: f_retries 1, 2 and 3 wait 100, 200 and
                        // 400 ms.
                        Thread.Sleep(100 * (1 << (f_retries - 1)));
                        continue;
                    }

                    if (hr.StatusCode == 998) {
                        throw new IOException("HTTP request timed out after 10 seconds");
                    }

                    if (hr.StatusCode >= 400 && hr.StatusCode < 500 && hr.StatusCode != 429) {
                        throw new IOException($"HTTP request failed with status {hr.StatusCode} - {operationDescription}");
                    }

                    using (var stream = hr.GetStream())
                    using (var ms = new MemoryStream()) {
                        stream.CopyTo(ms);
                        return ms.ToArray();
                    }
                }
            } catch (IOException) {
                throw;
            } catch (CorruptMediaException) {
                throw;
            } catch (OperationCanceledException) {
                throw;
            } catch (AggregateException ae) when (ae.InnerException is OperationCanceledException) {
                throw ae.InnerException;
            } catch (Exception ex) {
                lastException = ex;
                f_retries++;
                if (f_retries > 3) {
                    Log.WriteWarning($"[{_playlist_filename}] {operationDescription} failed after {f_retries} attempts: {ex.Message}");
                    throw;
                }
                Thread.Sleep(100 * (1 << (f_retries - 1)));
            }
        }

        throw lastException ?? new IOException("HTTP retry logic failed");
    }

    /// <summary>
    /// Loads _segments[_current_seg] into _buffer and advances _current_seg. The segment is picked
    /// under _lock, but fetching and decoding run outside it, so Seek, Position and Close don't
    /// wait on the network. Past the last segment or after Close it only empties the buffer, which
    /// Read treats as end of stream. On failure it empties the buffer, leaves _current_seg
    /// unchanged and rethrows.
    /// </summary>
    void _LoadNextSegment() {
        Segment s;
        int segIndex;
        lock (_lock) {
            if (_isdisposed) {
                _buffer_len = 0;
                _buffer_pos = 0;
                return;
            }
            if (_current_seg >= _segments.Count) {
                _buffer_len = 0;
                _buffer_pos = 0;
                return;
            }
            s = _segments[_current_seg];
            segIndex = _current_seg;
        }

        try {
            // Segment URIs resolve against the media playlist's directory, which is the part up to
            // and including the last '/'.
            string baseUrl = _playlist_uri.ToString().Substring(0, _playlist_uri.ToString().LastIndexOf('/') + 1);
            string url = _BuildAbsoluteUrl(baseUrl, s.TsUrl);

            byte[] data;
            if (s.Start.HasValue && s.Length.HasValue) {
                data = _FetchRange(url, s.Start.Value, s.Length.Value);
            } else {
                data = _Fetch(url);
            }

            byte[] dec;
            // Decrypts only when both a key and an IV exist; segments before any key tag are used
            // as fetched.
            if (s.EncryptionKey != null && s.IV != null) {
                dec = _DecryptAesCbcPkcs7(data, s.EncryptionKey, s.IV);
            } else {
                dec = data;
            }

            int offset = 0;
            // Skips a leading ID3v2 tag ("ID3"). Bytes 6–9 hold its size as a syncsafe integer
            // with 7 bits per byte: 00 00 02 01 gives 2<<7 | 1 = 257, so the data starts at 10 +
            // 257 = 267. A size larger than the data leaves offset at 0.
            if (dec.Length >= 10 && dec[0] == 0x49 && dec[1] == 0x44 && dec[2] == 0x33) {
                int size = (dec[9] | (dec[8] << 7) | (dec[7] << 14) | (dec[6] << 21));
                if (size <= dec.Length - 10)
                    offset = 10 + size;
            }

            // The format is decided once, from the first loaded segment's URL, and reused for all
            // later segments; since _GuessContentType falls back to MPEG-TS, this yields Aac
            // unless the URL says otherwise.
            if (!Format.HasValue) {
                string content_type = _GuessContentType(url);
                Format = _GetMediaType(content_type, url);
            }

            if (Format == FileFormat.Aac) {
                // The audio PID found in one segment is passed to the next, so later segments
                // reuse it. Decoded PES payload longer than the 1 MiB buffer is cut to fit.
                var tsStream = new HLSAudioSignal.MPEG2TSStream(new MemoryStream(dec, offset, dec.Length - offset), _discovered_audio_pid);
                var pesStream = new PESStream(tsStream);
                using (var ms = new MemoryStream()) {
                    byte[] tmp = new byte[8192];
                    int rr;
                    while ((rr = pesStream.Read(tmp, 0, tmp.Length)) > 0) {
                        ms.Write(tmp, 0, rr);
                    }
                    var cd = ms.ToArray();
                    int copyLen = Math.Min(cd.Length, _buffer.Length);
                    Array.Copy(cd, 0, _buffer, 0, copyLen);
                    lock (_lock) {
                        _buffer_len = copyLen;
                    }
                }

                // A PID of 0 means none was found, so the earlier PID is kept.
                if (tsStream.AudioPid != 0) {
                    lock (_lock) {
                        _discovered_audio_pid = tsStream.AudioPid;
                    }
                }
            } else {
                int lenToCopy = Math.Min((int)(dec.Length - offset), _buffer.Length);
                Array.Copy(dec, offset, _buffer, 0, lenToCopy);
                lock (_lock) {
                    _buffer_len = lenToCopy;
                }
            }

            // Advances only after a successful load and resets the cursor for Read.
            lock (_lock) {
                _current_seg++;
                _buffer_pos = 0;
            }
        } catch (Exception ex) {
            lock (_lock) {
                _buffer_len = 0;
                _buffer_pos = 0;
            }
            Log.WriteWarning($"[{_playlist_filename}] Failed to load segment {segIndex}: {ex.Message}");
            throw;
        }
    }

    byte[] _Fetch(string url) {
        return _FetchWithRetry(url, "Fetching segment from " + url);
    }

    /// <summary>
    /// Downloads the whole resource and slices [start, start+length) locally. With 1200 bytes,
    /// start 1000 and length 500, it returns 200 bytes; a start at or past the end returns an empty
    /// array.
    /// </summary>
    byte[] _FetchRange(string url, long start, long length) {
        byte[] data = _FetchWithRetry(url, $"Fetching range [{start}-{start + length}] from {url}");
        if (start >= data.Length)
            return Array.Empty<byte>();
        long avail = Math.Min(length, data.Length - start);
        var outb = new byte[avail];
        Array.Copy(data, start, outb, 0, avail);
        return outb;
    }

    /// <summary>
    /// Decrypts the whole segment in one call; a wrong key or bad padding throws a
    /// CryptographicException, which _LoadNextSegment logs and rethrows.
    /// </summary>
    byte[] _DecryptAesCbcPkcs7(byte[] ciphertext, byte[] key, byte[] iv) {
        using (var aes = Aes.Create()) {
            aes.Key = key;
            aes.IV = iv;
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            using (var dec = aes.CreateDecryptor()) {
                return dec.TransformFinalBlock(ciphertext, 0, ciphertext.Length);
            }
        }
    }

    /// <summary>
    /// Matches substrings anywhere in the URL, checked in the order .ts, .aac, .mp3, so a URL
    /// containing both ".ts" and ".mp3" counts as MPEG-TS; anything unmatched is also MPEG-TS.
    /// </summary>
    string _GuessContentType(string uri) {
        if (uri.Contains(".ts"))
            return "video/mp2t";
        if (uri.Contains(".aac"))
            return "audio/aac";
        if (uri.Contains(".mp3"))
            return "audio/mpeg";
        return "video/mp2t";
    }

    /// <summary>
    /// Maps a MIME type, case-insensitively, to a FileFormat and falls back to the URI's extension
    /// when the type is unknown. It returns null when neither is recognized, and MPEG-TS maps to
    /// AAC.
    /// </summary>
    static FileFormat? _GetMediaType(string content_type_string, string uri) {
        if (string.IsNullOrEmpty(content_type_string))
            return null;

        switch (content_type_string.ToLowerInvariant()) {
        case "audio/mpeg":
        case "audio/mpeg3":
        case "audio/x-mpeg":
        case "audio/mp3":
        case "audio/x-mp3":
        case "audio/x-mpeg3":
        case "audio/mpg":
        case "audio/x-mpegaudio":
        case "audio/mpegaudio":
            return FileFormat.Mp3;
        case "audio/aac":
        case "audio/x-aac":
        case "audio/aacp":
        case "video/mp2t":
            return FileFormat.Aac;
        case "audio/flac":
            return FileFormat.Flac;
        case "application/ogg":
        case "audio/ogg":
            return FileFormat.Ogg;
        }

        switch (Path.GetExtension(uri).ToLowerInvariant()) {
        case ".mp3":
            return FileFormat.Mp3;
        case ".aac":
            return FileFormat.Aac;
        case ".flac":
            return FileFormat.Flac;
        case ".ts":
            return FileFormat.Aac;
        default:
            return null;
        }
    }

    static Logging.Logger Log = new Logging.Logger(prefixes: new[] { "audiosignal", "aeshls" });

    public FileFormat? Format { get; private set; }

    public override bool CanRead { get { return true; } }
    /// <summary>
    /// Applies any pending seek first, then copies from _buffer and loads the next segment whenever
    /// the current one runs out, until count bytes are copied. It returns fewer bytes only at the
    /// end of the playlist, after Close, or when a load yields no bytes; a failed load propagates
    /// as an exception. Each copied byte advances _absolute_position.
    /// </summary>
    public override int Read(byte[] buffer, int offset, int count) {
        lock (_readlock) {
            int? seek_target = null;
            lock (_lock) {
                if (_isdisposed)
                    return 0;
                // The pending target is taken and cleared under _lock, so a Seek made during the
                // reload is kept for the next Read.
                if (_seek_target_segment.HasValue) {
                    seek_target = _seek_target_segment;
                    _seek_target_segment = null;
                }
            }

            if (seek_target.HasValue) {
                _PerformSeek(seek_target.Value);
            }

            int totalRead = 0;
            while (count > 0) {
                bool needLoad;
                lock (_lock) {
                    if (_isdisposed || (_current_seg > _segments.Count)) {
                        break;
                    }
                    needLoad = (_buffer_pos >= _buffer_len);
                }

                if (needLoad) {
                    _LoadNextSegment();
                    lock (_lock) {
                        // An empty buffer after a load means the playlist is past its end, the
                        // stream is closed, or the segment decoded to nothing.
                        if (_buffer_len == 0)
                            break;
                    }
                }

                int copied = 0;
                lock (_lock) {
                    int available = _buffer_len - _buffer_pos;
                    int toCopy = Math.Min(count, available);
                    if (toCopy > 0) {
                        Array.Copy(_buffer, _buffer_pos, buffer, offset, toCopy);
                        _buffer_pos += toCopy;
                        _absolute_position += toCopy;
                        copied = toCopy;
                    }
                }

                if (copied == 0)
                    break;
                offset += copied;
                count -= copied;
                totalRead += copied;
            }
            return totalRead;
        }
    }

    public override void Write(byte[] buffer, int offset, int count) { throw new System.NotSupportedException(); }
    public override void SetLength(long value) { throw new System.NotSupportedException(); }
    public override bool CanSeek { get { return true; } }
    public override bool CanWrite { get { return false; } }
    public override void Flush() { }

    /// <summary>
    /// Estimates the PCM length from total playlist seconds, converted to ms and then to samples
    /// and bytes through the StreamFormat. For example, a 10.5 s playlist gives durationMs 10500,
    /// then MsToSamples(10500) × BytesPerFrame. It returns 0 until SetStreamFormat is called, or
    /// when the playlist is empty.
    /// </summary>
    public override long Length {
        get {
            if (_segments.Count == 0 || _streamFormat == null) {
                return 0;
            }
            long durationMs = (long)(_total_duration * 1000.0);
            long samples = _streamFormat.MsToSamples(durationMs);
            return samples * _streamFormat.BytesPerFrame;
        }
    }

    public override long Position {
        get {
            lock (_lock) {
                return _absolute_position;
            }
        }
        set { Seek(value, SeekOrigin.Begin); }
    }

    long _absolute_position = 0;
    int? _seek_target_segment = null;

    /// <summary>
    /// Maps the byte offset to a time, picks the segment covering it and returns that segment's
    /// start offset rather than the requested one, so seeks land on segment boundaries. The segment
    /// is reloaded on the next Read, so Position keeps its old value until then. SetStreamFormat
    /// must have been called.
    /// </summary>
    public override long Seek(long offset, SeekOrigin origin) {
        long currentOffset;
        lock (_lock) {
            currentOffset = _absolute_position;
        }

        if (_streamFormat == null)
            throw new InvalidOperationException("Cannot seek: StreamFormat has not been set. Call SetStreamFormat() first.");

        long targetOffset;
        switch (origin) {
        case SeekOrigin.Begin:
            targetOffset = offset;
            break;
        case SeekOrigin.Current:
            targetOffset = currentOffset + offset;
            break;
        case SeekOrigin.End:
            targetOffset = Length + offset;
            break;
        default:
            throw new ArgumentException("Invalid seek origin");
        }

        // The target is clamped to [0, Length].
        if (targetOffset < 0)
            targetOffset = 0;
        if (targetOffset > Length)
            targetOffset = Length;

        // Convert byte offset to sample position
        long targetSample = targetOffset / _streamFormat.BytesPerFrame;
        // Convert sample position to time in seconds
        double targetTimeSeconds = (long)_streamFormat.SamplesToMs(targetSample) / 1000.0;

        // Find segment containing target time based on playlist segment durations
        int targetSegment = 0;
        // With 6 s segments and a target of 14 s, the search picks index 2 (12–18 s) and returns
        // the offset for 12 s. A time at or beyond the total goes to the last segment.
        if (targetTimeSeconds <= 0 || _segments.Count == 0) {
            targetSegment = 0;
        } else if (targetTimeSeconds >= _total_duration) {
            targetSegment = _segments.Count - 1;
        } else {
            for (int i = 0; i < _segments.Count; i++) {
                var seg = _segments[i];
                if (targetTimeSeconds >= seg.StartTime && targetTimeSeconds < seg.EndTime) {
                    targetSegment = i;
                    break;
                }
            }
        }

        // Calculate actual target offset based on segment start time
        long actualTargetOffset = 0;
        if (targetSegment < _segments.Count) {
            long segStartMs = (long)(_segments[targetSegment].StartTime * 1000.0);
            actualTargetOffset = _streamFormat.MsToSamples(segStartMs) * _streamFormat.BytesPerFrame;
        }

        lock (_lock) {
            _seek_target_segment = targetSegment;
        }

        return actualTargetOffset;
    }

    /// <summary>
    /// Applies a seek from within Read. It clamps the index, loads that segment and sets
    /// _absolute_position to the segment's start, which matches what Seek returned. Without a
    /// StreamFormat it does nothing.
    /// </summary>
    void _PerformSeek(int targetSegment) {
        if (_segments.Count == 0) {
            return;
        }

        if (_streamFormat == null) {
            Log.WriteWarning($"[{_playlist_filename}] _PerformSeek: StreamFormat not set, cannot calculate accurate position");
            return;
        }

        if (targetSegment < 0)
            targetSegment = 0;
        if (targetSegment >= _segments.Count)
            targetSegment = _segments.Count - 1;

        lock (_lock) {
            _current_seg = targetSegment;
        }

        _LoadNextSegment();

        long currentSegmentStartMs = (long)(_segments[targetSegment].StartTime * 1000.0);
        long currentOffset = _streamFormat.MsToSamples(currentSegmentStartMs) * _streamFormat.BytesPerFrame;

        lock (_lock) {
            _absolute_position = currentOffset;
        }
    }

    bool _isdisposed = false;
    byte[] _encryption_key = null;
    uint? _discovered_audio_pid = null;

    /// <summary>
    /// Marks the stream disposed, cancels in-flight HTTP requests and releases the token source.
    /// After that, Read returns 0 and fetches throw ObjectDisposedException. Errors from cancelling
    /// or disposing are ignored so that base.Close always runs.
    /// </summary>
    public override void Close() {
        try {
            _isdisposed = true;
            if (_cancellation_source != null) {
                try {
                    _cancellation_source.Cancel();
                } catch {
                }
                try {
                    _cancellation_source.Dispose();
                } catch {
                }
                _cancellation_source = null;
            }
            _cookie_jar = null;
        } finally {
            base.Close();
        }
    }
}
