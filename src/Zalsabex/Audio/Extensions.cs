/*
 * Reads and writes one interleaved PCM frame as one int per channel, for 1-, 2-, 3- and 4-byte
 * samples. Stereo goes through a pointer path, and other channel counts go through a per-byte
 * loop. 24-bit samples sit in the top three bytes of the int, while 8- and 16-bit samples keep
 * their native range. As a result, SetFrame reverses GetFrame for the same format.
 */
using System;
using System.Runtime.CompilerServices;

namespace Zalsabex.Audio;

static class Extensions
{
    public static unsafe void GetFrame(this StreamFormat format, byte[] frames, int offset, int frame, int[] channels)
    {
        // Byte offset of the frame: frame 10 of a 16-bit stereo buffer at offset 0 starts at byte
        // 40.
        var boff = (format.BytesPerFrame * frame) + offset;
        switch (format.Channels) {
        case 2: {
        fixed (byte* data = frames) {
            switch (format.BytesPerSample) {
            case 1: {
                var p = data + boff;
                channels[0] = (sbyte)  (p[0]);
                channels[1] = (sbyte)  (p[1]);
                break;
            }
            // Reads shorts in the machine's byte order, whereas the loop below assembles them
            // little-endian; the two agree on little-endian hardware.
            case 2: {
                var p = (Int16*) (data + boff);
                channels[0] = (p[0]);
                channels[1] = (p[1]);
                break;
            }
            case 3: {
                var p = data + boff;
                // The three bytes fill bits 8 to 31, so the sample's sign lands in the int's sign
                // bit: bytes 00 00 80 give int.MinValue.
                channels[0] = (p[0] << 8) | (p[1] << 16) | (p[2] << 24);
                channels[1] = (p[3] << 8) | (p[4] << 16) | (p[5] << 24);
                break;
            }
            case 4: {
                var p = (Int32*) (data + boff);
                channels[0] = (p[0]);
                channels[1] = (p[1]);
                break;
            }}
        }
        // Stereo returns here even when the sample width matches no case, leaving channels
        // unchanged.
        return;
        }}

        for(var x = 0; x < format.Channels; ++x)
        {
            var val = 0;
            switch(format.BytesPerSample)
            {
                case 1:
                {
                    val = (sbyte) (frames[boff++]);
                    break;
                }
                case 2:
                {
                    // The short cast sign-extends, so bytes FF FF read as -1.
                    val = (short) (frames[boff++] | (frames[boff++] << 8));
                    break;
                }
                case 3:
                {
                    // The low byte stays zero, so the sample is shifted up by 8 as in the stereo
                    // path.
                    val |= frames[boff++] << 8;
                    val |= frames[boff++] << 16;
                    val |= frames[boff++] << 24;
                    break;
                }
                case 4:
                {
                    val = frames[boff++];
                    val |= frames[boff++] << 8;
                    val |= frames[boff++] << 16;
                    val |= frames[boff++] << 24;
                    break;
                }
            }
            
            // An unsupported width stores 0 for every channel.
            channels[x] = val;
        }
    }

    /// <summary>
    /// Writes the channel values into the frame at the same offset GetFrame uses, with the inverse
    /// layout for each width.
    /// </summary>
    public static unsafe void SetFrame(this StreamFormat format, byte[] frames, int offset, int frame, int[] channels)
    {
        var boff = (format.BytesPerFrame * frame) + offset;
        switch (format.Channels) {
        case 2: {
        fixed (byte* data = frames) {
            switch (format.BytesPerSample) {
            case 1: {
                var p = (sbyte*) (data + boff);
                p[0] = (sbyte)  channels[0];
                p[1] = (sbyte)  channels[1];
                break;
            }
            case 2: {
                var p = (Int16*) (data + boff);
                p[0] = (Int16)  channels[0];
                p[1] = (Int16)  channels[1];
                break;
            }
            case 3: {
                var p = data + boff;
                var d = channels[0];
                // Writes bits 8 to 31 and discards the low byte, so values from GetFrame come back
                // unchanged.
                p[0] = (byte) ((d >> 8) & 255);
                p[1] = (byte) ((d >> 16) & 255);
                p[2] = (byte) ((d >> 24) & 255);
                var p2 = data + boff + 3;
                d = channels[1];
                p2[0] = (byte) ((d >> 8) & 255);
                p2[1] = (byte) ((d >> 16) & 255);
                p2[2] = (byte) ((d >> 24) & 255);
                break;
            }
            case 4: {
                var p = (Int32*) (data + boff);
                p[0] = channels[0];
                p[1] = channels[1];
                break;
            }}
        }
        return;
        }}
        
        for(var x = 0; x < format.Channels; ++x)
        {
            var val = channels[x];
            switch(format.BytesPerSample)
            {
                case 1:
                {
                    // For 1- and 2-byte samples only the low bits are written, so values outside
                    // the sample's range wrap.
                    frames[boff++] = (byte) ((val & 255));
                    break;
                }
                case 2:
                {
                    frames[boff++] = (byte) ((val & 255));
                    frames[boff++] = (byte) ((val >> 8) & 255);
                    break;
                }
                case 3:
                {
                    frames[boff++] = (byte) ((val >> 8) & 255);
                    frames[boff++] = (byte) ((val >> 16) & 255);
                    frames[boff++] = (byte) ((val >> 24) & 255);
                    break;
                }
                case 4:
                {
                    frames[boff++] = (byte) ((val & 255));
                    frames[boff++] = (byte) ((val >> 8) & 255);
                    frames[boff++] = (byte) ((val >> 16) & 255);
                    frames[boff++] = (byte) ((val >> 24) & 255);
                    break;
                }
            }

            channels[x] = val;
        }
    }
}
