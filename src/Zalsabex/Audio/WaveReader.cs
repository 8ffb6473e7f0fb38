/*
 * Parses a RIFF/WAVE header on construction and leaves the stream at the first byte of PCM sample
 * data. From there, Read, Seek and FramePosition convert between frames and bytes using the
 * format's BytesPerFrame. Chunks are walked until both fmt and data have been seen, in either
 * order; unknown chunks are read and discarded. Only format tag 1 is accepted. The reader owns the
 * backing stream and disposes it.
 */
namespace Zalsabex.Audio;

using System;
using System.IO;
using Base;

/*
 * WaveReader
 * 
 * A very simple wav file reader. Strives to be as simple and
 * efficient as possible.
 */
class WaveReader : IDisposable
{
    private StreamFormat _format;
    private Stream _backing;
    private int _dataoffset, _framecount;

    public WaveReader(Stream backing)
    {
        this._backing = backing;
        _ReadToData();
    }

    /// <summary>
    /// Chunk sizes are little-endian. A top byte of 0x80 or more yields a negative int.
    /// </summary>
    public Int32 _DecodeLE32(byte[] b, Int32 off) => b[off] | b[off + 1] << 8 | b[off + 2] << 16 | b[off + 3] << 24;
    public Int16 _DecodeLE16(byte[] b, Int32 off) => (Int16)(b[off] | b[off + 1] << 8);
    /// <summary>
    /// Chunk tags are read big-endian, so a four-character tag compares directly against the named
    /// constants.
    /// </summary>
    public Int32 _DecodeBE32(byte[] b, Int32 off) => b[off] << 24 | b[off + 1] << 16 | b[off + 2] << 8 | b[off + 3];

    private void _ReadToData()
    {
        const Int32 RIFF = 0x52494646;
        const Int32 FMT = 0x666d7420;
        const Int32 WAVE = 0x57415645;
        const Int32 DATA = 0x64617461;

        // read file header
        byte[] b = new byte[12];

        // The 12-byte header is a tag, a size and a form type; the size field at offset 4 is never
        // checked.
        if (12 != _backing.Read(b, 0, 12))
            throw new WaveCodecException("Couldn't read RIFF header");
        if (_DecodeBE32(b, 0) != RIFF)
            throw new WaveCodecException("Invalid RIFF file");
        if (_DecodeBE32(b, 8) != WAVE)
            throw new WaveCodecException("RIFF File doesn't contain WAVE data");

        bool seendata = false, seenfmt = false;
        int fmt_channels = 0, fmt_samplerate = 0, dataoffset = 0, framecount = 0;
        int fmt_samplewidth = 0;
        int fmt_blockalign = 0;

        // Exits only once both chunks are found; running out of chunks first fails at the read
        // below.
        while (!seenfmt || !seendata)
        {
            // chunk is the catchall term for all the blobs of data in the file

            // read chunk header
            b = new byte[8];
            if (8 != _backing.Read(b, 0, 8))
                throw new WaveCodecException("RIFF+WAVE file missing either fmt or data subchunk");

            Int32 chunk_id = _DecodeBE32(b, 0);
            Int32 chunk_size = _DecodeLE32(b, 4);

            if (chunk_id == DATA)
            {
                seendata = true;
                // Holds the byte length of the data chunk until it is divided at 550. For example,
                // 176400 bytes at 4 bytes per frame gives 44100 frames.
                framecount = chunk_size;
                dataoffset = (Int32)_backing.Position;
                // If data comes before fmt, its body, padded to an even size, is skipped and its
                // offset is remembered for the seek at 541. If fmt came first, the loop ends
                // already at the data start.
                if (!seenfmt)
                    _backing.Seek((long)chunk_size + (chunk_size & 1), SeekOrigin.Current);
            }
            else if (chunk_id == FMT)
            {
                if (chunk_size < 16)
                    throw new WaveCodecException("fmt header in WAVE should be at least 16 bytes long. Is this a non-pcm WAVE file?");

                // read content
                b = new byte[16];

                if (16 != _backing.Read(b, 0, 16))
                    throw new WaveCodecException("Couldn't read fmt subchunk content");
                // Extra fmt bytes beyond the 16 basic ones are discarded, so longer fmt chunks are
                // accepted.
                _Skip(chunk_size - 16, "Couldn't read fmt subchunk content");

                int fmt = _DecodeLE16(b, 0);

                // technically always the case, but let's be explicit.
                if (fmt != 1)
                    throw new WaveCodecException("Non-PCM WAVE files are not supported");

                // The format's channels are at offset 2, sample rate at 4, block align at 12 and
                // bits per sample at 14; the byte rate at 8 is ignored.
                fmt_channels = _DecodeLE16(b, 2);
                fmt_samplerate = _DecodeLE32(b, 4);
                fmt_blockalign = _DecodeLE16(b, 12);
                fmt_samplewidth = _DecodeLE16(b, 14);

                seenfmt = true;
            }
            else
            {
                _Skip((long)chunk_size + (chunk_size & 1), "Couldn't skip unknown subchunk content");
            }
        }

        if (_backing.Position != dataoffset)
            _backing.Seek(dataoffset, SeekOrigin.Begin);

        _format = new StreamFormat(fmt_channels, fmt_samplewidth, fmt_samplerate, StreamChannelLayout.Unknown, false);
        // Rejects a zero or negative frame size before it is used as a divisor at 550 and in every
        // frame conversion.
        if (_format.BytesPerFrame <= 0)
            throw new WaveCodecException("Invalid sample format in wav file: " + fmt_channels + " channels, " + fmt_samplewidth + " bits per sample");
        // Block align must equal the computed frame size; for example, stereo 24-bit needs 6.
        if (fmt_blockalign != _format.BytesPerFrame)
            throw new WaveCodecException("blockalign in wav file did not match BytesPerFrame in sample format: " + fmt_blockalign + " != " + _format.BytesPerFrame);

        _framecount = framecount / _format.BytesPerFrame;
        _dataoffset = dataoffset;
    }

    private void _Skip(long count, string error)
    {
        // Reads and discards instead of seeking, so skipping also works on streams that cannot
        // seek. A count of zero allocates an empty buffer and reads nothing.
        byte[] discard = new byte[Math.Min(count, 4096)];
        while (count > 0)
        {
            int r = _backing.Read(discard, 0, (int)Math.Min(count, discard.Length));
            if (r <= 0)
                throw new WaveCodecException(error);
            count -= r;
        }
    }
		
    /*
     * Public interface of WaveReader
     */

    public bool CanSeek
    {
        get { return _backing.CanSeek; }
    }

    public long FramePosition
    {
        // The byte offset into the data is divided by the frame size: dataoffset + 600 at 6 bytes
        // per frame is frame 100.
        get { return (_backing.Position - _dataoffset) / _format.BytesPerFrame; }
    }

    public long? FrameCount
    {
        // Always has a value here, computed from the data chunk size.
        get { return _framecount; }
    }

    public void Seek(long whichframe)
    {
        if (!CanSeek)
            throw new InvalidOperationException();

        // The frame index becomes an absolute byte offset; nothing bounds it against FrameCount.
        _backing.Seek(_dataoffset + _format.BytesPerFrame * whichframe, SeekOrigin.Begin);
    }

    public int Read(byte[] buffer, int offset, int frames)
    {
        // Asks for whole frames in bytes, for example 1024 frames at 4 bytes per frame is 4096
        // bytes, and returns the number of whole frames read.
        int r = _backing.Read(buffer, offset, frames * _format.BytesPerFrame);
        return r / _format.BytesPerFrame;
    }


    /*
     * Internal stuff
     */

    public StreamFormat Format
    {
        get { return _format; }
    }

    /*
     * Internal IDisposable interface
     */

    public void Dispose()
    {
        // The reader owns the stream, so disposing it disposes the backing stream.
        _backing.Dispose();
    }
}
