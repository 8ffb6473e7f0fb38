/*
 * Writes a PCM WAV file: a fixed 44-byte header, then raw bytes or interleaved samples. Close
 * fills in the two size fields. The constructor writes the header with 4-byte gaps at offsets 4
 * and 40. Close seeks back to those offsets and writes the RIFF size (length - 8) and the data
 * size (length - 44), so the stream must be seekable. Without Close or Dispose the size fields are
 * never written.
 */
namespace Zalsabex.Audio;

using System.IO;

public class WaveWriter : System.IDisposable
{
    private BufferedStream _stream;
    private int _bps;
    private int _channels;

    public WaveWriter(Stream stream, int samplerate, int bps, int channels)
    {
        switch(bps)
        {
        // Only these four widths are accepted, matching the four cases _WriteSample handles.
        case 8: case 16: case 24: case 32: break;
        default: throw new System.ArgumentException("bps");
        }

        _channels = channels;
        _bps = bps;
        _stream = new BufferedStream(stream);

        _WriteHeader(samplerate, bps, channels);
    }

    private void _WriteHeader(int samplerate, int bps, int channels)
    {
        _stream.WriteByte((byte)'R');
        _stream.WriteByte((byte)'I');
        _stream.WriteByte((byte)'F');
        _stream.WriteByte((byte)'F');
        // Skips the RIFF size field at offsets 4–7; Close fills it in once the final length is
        // known.
        _stream.Seek(4, SeekOrigin.Current);
        _stream.WriteByte((byte)'W');
        _stream.WriteByte((byte)'A');
        _stream.WriteByte((byte)'V');
        _stream.WriteByte((byte)'E');

        _stream.WriteByte((byte)'f');
        _stream.WriteByte((byte)'m');
        _stream.WriteByte((byte)'t');
        _stream.WriteByte((byte)' ');
        // The fmt chunk size is 16, written as a 4-byte little-endian value.
        _stream.WriteByte((byte)(16));
        _stream.WriteByte((byte)0);
        _stream.WriteByte((byte)0);
        _stream.WriteByte((byte)0);
        _stream.WriteByte((byte)1); // fmt
        _stream.WriteByte((byte)0); // fmt
        _stream.WriteByte((byte)channels);
        _stream.WriteByte((byte)0); // channels (1)
        _stream.WriteByte((byte)(samplerate  & 0x0ff));
        _stream.WriteByte((byte)(samplerate >> 8 & 0xff));
        _stream.WriteByte((byte)(samplerate >> 16 & 0xff));
        _stream.WriteByte((byte)(samplerate >> 24 & 0xff));

        // For example, stereo 16-bit at 44100 Hz gives 2 × 2 × 44100 = 176400 bytes per second.
        int bytesPerSec = channels * (bps / 8) * samplerate;
        _stream.WriteByte((byte)((bytesPerSec)       & 0xff));
        _stream.WriteByte((byte)((bytesPerSec >> 8)  & 0xff));
        _stream.WriteByte((byte)((bytesPerSec >> 16) & 0xff));
        _stream.WriteByte((byte)((bytesPerSec >> 24) & 0xff));

        // Stereo 16-bit gives 4. This equals channels × (bps / 8) because every accepted bps is a
        // multiple of 8.
        int alignment = channels * bps / 8;
        _stream.WriteByte((byte)(alignment)); // block align
        _stream.WriteByte((byte)0); // block align
        _stream.WriteByte((byte)bps);
        _stream.WriteByte((byte)0); // bits per sample

        _stream.WriteByte((byte)'d');
        _stream.WriteByte((byte)'a');
        _stream.WriteByte((byte)'t');
        _stream.WriteByte((byte)'a');
        // Skips the data size field at offsets 40–43. Sample data starts at byte 44, which Close
        // relies on.
        _stream.Seek(4, SeekOrigin.Current);
    }

    public void WriteRaw(byte[] data, int offset, int count)
    {
        // Bytes go straight to the data chunk, with no check that they fill whole frames.
        _stream.Write(data, offset, count);
    }

    /// <summary>
    /// Takes one frame: one value per channel, written interleaved in the order given.
    /// </summary>
    public void WriteSample(params int[] channels)
    {
        if (channels.Length != _channels)
            throw new System.ArgumentException();

        foreach (int c in channels)
            _WriteSample(c);
    }

    private void _WriteSample(int i)
    {
        switch(_bps)
        {
        case 8:
            // The low byte is written as given, with no offset applied.
            _stream.WriteByte((byte)(i & 0xff));
            break;
        case 16:
            _stream.WriteByte((byte)(i & 0xff));
            _stream.WriteByte((byte)(i >> 8 & 0xff));
            break;
        case 24:
            _stream.WriteByte((byte)(i & 0xff));
            _stream.WriteByte((byte)(i >> 8 & 0xff));
            _stream.WriteByte((byte)(i >> 16 & 0xff));
            break;
        case 32:
            // 32bit WAV is little endian - 0xdeadbeef is written 0xef 0xbe 0xad 0xde
            _stream.WriteByte((byte)(i & 0xff));
            _stream.WriteByte((byte)(i >> 8 & 0xff));
            _stream.WriteByte((byte)(i >> 16 & 0xff));
            _stream.WriteByte((byte)(i >> 24 & 0xff));
            break;
        }
    }

    public void Close()
    {
        // The RIFF size counts everything after its own 8-byte header: 44 header bytes plus 176400
        // data bytes gives 176436.
        _stream.Seek(4, SeekOrigin.Begin);
        _stream.WriteByte((byte)((_stream.Length - 8) & 0xff));
        _stream.WriteByte((byte)((_stream.Length - 8) >> 8 & 0xff));
        _stream.WriteByte((byte)((_stream.Length - 8) >> 16 & 0xff));
        _stream.WriteByte((byte)((_stream.Length - 8) >> 24 & 0xff));

        _stream.Seek(40, SeekOrigin.Begin);
        // Assumes nothing but the 44-byte header comes before the sample data.
        _stream.WriteByte((byte)((_stream.Length - 44) & 0xff));
        _stream.WriteByte((byte)((_stream.Length - 44) >> 8 & 0xff));
        _stream.WriteByte((byte)((_stream.Length - 44) >> 16 & 0xff));
        _stream.WriteByte((byte)((_stream.Length - 44) >> 24 & 0xff));

        // Closing the BufferedStream also closes the stream it wraps.
        _stream.Close();
    }

    public void Dispose()
    {
        if (_stream != null)
            Close();
        // Nulling the field makes any later Dispose a no-op.
        _stream = null;
    }
}
