/*
 * Summarizes the audio format of an album's tracks and renders it as a short display label. A
 * single packed format code is decoded on every read through TinyFileFormat into file format,
 * sample rate, bit depth and channel count. The MQA rate, lossy bitrate and channel layout are
 * held as given. ToFormatString, reached through FormatString, reads those properties in a fixed
 * priority: mixed non-streaming albums first, then MQA, then codec with rate and depth or bitrate,
 * then channels.
 */
using Zalsabex.Audio;

using MusicDb;

namespace Eldelin.Broker.Music
{
    /// <summary>
    /// Stores the formats of all the tracks on an album
    /// </summary>
    public struct LibraryAlbumFormat : Api.AlbumFormat
    {
        bool _is_mixed;
        /// <summary>
        /// Packed format code that the decoding properties pass to TinyFileFormat; null means no
        /// code is known.
        /// </summary>
        int? _tinyformat;
        int? _mqasamplerate;
        int? _bitrate;
        StreamChannelLayout _channellayout;

        public LibraryAlbumFormat(bool is_mixed, int tinyformat, int? mqasamplerate, StreamChannelLayout channellayout, int? bitrate)
        {
            _is_mixed = is_mixed;
            // A zero code is stored as null, so Format, SampleRate, BitsPerSample and Channels
            // return null and IsStreaming returns false for it.
            _tinyformat = tinyformat != 0 ? tinyformat : (int?)null;
            _mqasamplerate = mqasamplerate;
            _channellayout = channellayout;
            _bitrate = bitrate;
        }

        /// <summary>
        /// Returns true when the tracks use a format that is fully lossless.
        /// </summary>
        public bool IsLossless
        {
            get
            {
                // Format is null when no code is stored. Any format not listed below falls through
                // to false, so only the six listed formats count as lossless.
                Api.FileFormat? format = Format;

                if (format.HasValue)
                {
                    switch (format.Value)
                    {
                        case Api.FileFormat.Ogg:
                        case Api.FileFormat.Aac:
                        case Api.FileFormat.Mp3:
                            return false;

                        case Api.FileFormat.Flac:
                        case Api.FileFormat.Aiff:
                        case Api.FileFormat.Alac:
                        case Api.FileFormat.Wav:
                        case Api.FileFormat.Dsf:
                        case Api.FileFormat.Dff:
                            return true;
                    }
                }

                return false;
            }
        }

        public bool IsMixed
        {
            get
            {
                return _is_mixed;
            }
        }

        public bool IsStreaming
        {
            get
            {
                if (!_tinyformat.HasValue)
                {
                    return false;
                }

                // Decodes the same code as Format but checks the MusicDb enum directly rather than
                // the Api enum, which is where the streaming service values are matched.
                MusicDb.FileFormat? format = TinyFileFormat.GetFileFormat(_tinyformat.Value);

                if (format.HasValue)
                {
                    switch (format.Value)
                    {
                        case MusicDb.FileFormat.Tidal:
                        case MusicDb.FileFormat.Qobuz:
                        case MusicDb.FileFormat.KKBox:
                            return true;

                        default:
                            return false;
                    }
                }

                return false;
            }
        }

        public int? MQASampleRate
        {
            get
            {
                return _mqasamplerate;
            }
        }

        public Api.FileFormat? Format
        {
            get
            {
                if (!_tinyformat.HasValue)
                {
                    return null;
                }

                return TinyFileFormat.GetFileFormat(_tinyformat.Value).ToApi();
            }
        }

        public int? LossyBitRate
        {
            get
            {
                return _bitrate;
            }
        }

        public int? SampleRate
        {
            get
            {
                if (!_tinyformat.HasValue)
                {
                    return null;
                }

                return TinyFileFormat.GetSampleRate(_tinyformat.Value);
            }
        }

        public int? BitsPerSample
        {
            get
            {
                if (!_tinyformat.HasValue)
                {
                    return null;
                }

                return TinyFileFormat.GetBitsPerSample(_tinyformat.Value);
            }
        }

        public int? Channels
        {
            get
            {
                if (!_tinyformat.HasValue)
                {
                    return null;
                }

                return TinyFileFormat.GetChannels(_tinyformat.Value);
            }
        }

        /// <summary>
        /// Human-readable channel layout name (e.g. "5.1 FC MX4 MX7 LF", "4.0 FL FR SL SR", "7.0.4"), or null when unknown.
        /// </summary>
        public string ChannelLayout
        {
            get
            {
                // An unknown layout yields null, so ToFormatString falls back to a plain count
                // such as "6ch".
                if (_channellayout == StreamChannelLayout.Unknown)
                {
                    return null;
                }

                return Zalsabex.Audio.StreamChannelLayoutUtils.ToDisplayString(_channellayout);
            }
        }

        public string FormatString
        {
            get
            {
                return ToFormatString();
            }

        }

        internal string ToFormatString()
        {
            // An album that is both mixed and streaming is not labelled "Mixed Formats"; it goes
            // on to the checks below.
            if (IsMixed && !IsStreaming)
            {
                return "Mixed Formats";
            }

            // An MQA rate ends the method early, leaving out codec and channels. Integer division
            // truncates, so 44100 gives "MQA 44kHz".
            if (MQASampleRate != null)
            {
                return $"MQA {MQASampleRate / 1000}kHz";
            }

            string format = string.Empty;
            string formatDescription = string.Empty;
            string channels = string.Empty;
            bool lossy = false;

            if (Format != null)
            {
                // A format not covered here leaves the name empty and lossy false, so the label
                // may begin with the rate and depth part alone.
                switch (Format)
                {
                    case Api.FileFormat.Mp3:
                        format = "MP3";
                        lossy = true;
                        break;
                    case Api.FileFormat.Aac:
                        format = "AAC";
                        lossy = true;
                        break;
                    case Api.FileFormat.Ogg:
                        format = "OGG";
                        lossy = true;
                        break;

                    case Api.FileFormat.Flac:
                        format = "FLAC";
                        break;
                    case Api.FileFormat.Alac:
                        format = "ALAC";
                        break;
                    case Api.FileFormat.Wav:
                        format = "WAV";
                        break;
                    case Api.FileFormat.Aiff:
                        format = "AIFF";
                        break;
                    case Api.FileFormat.Dsf:
                        format = "DSF";
                        break;
                    case Api.FileFormat.Dff:
                        format = "DFF";
                        break;
                }
            }

            if (!lossy)
            {
                if (SampleRate != null && BitsPerSample != null)
                {
                    // A depth of 1 bit is shown as DSD with the rate as a multiple of 44100, for
                    // example 2822400 gives " DSD64".
                    if (BitsPerSample.Value == 1)
                    {
                        formatDescription = $" DSD{SampleRate.Value / 44100}";
                    }
                    else
                    {
                        // Otherwise the label is truncated kHz over bit depth, for example 96000
                        // and 24 give " 96/24" and 44100 and 16 give " 44/16".
                        formatDescription = $" {SampleRate / 1000}/{BitsPerSample}";
                    }
                }
            }
            else
            {
                // Lossy formats show only the bitrate, such as " ~320kbps", or nothing when it is
                // null.
                if (LossyBitRate != null)
                    formatDescription = $" ~{LossyBitRate}kbps";
            }

            // A null channel count matches neither comparison and stereo adds nothing. Six
            // channels with an unknown layout give " 6ch".
            if (Channels == 1)
            {
                channels = " MONO";
            }
            else if (Channels > 2)
            {
                channels = " " + (ChannelLayout ?? $"{Channels}ch");
            }

            // For example, FLAC at 96000 Hz, 24 bits and 2 channels yields "FLAC 96/24".
            return format + formatDescription + channels;
        }
    }

}
