/*
 * Converts PCM audio between packed byte buffers of 8-, 16-, 24- or 32-bit samples and int arrays,
 * applies fixed-point gain and two-source mixing with dither, and builds per-frame crossfade gain
 * curves. A DspHelper is built from bits per sample and channel count, and the derived bytes per
 * sample and per frame set all indexing and choose each conversion path. A typical pass unpacks
 * with UnpackTo32, runs gain or Mix24 on the ints, then writes back with RepackFrom32.
 * Crossfade.Compute fills gain buffers in 2^23 fixed point, the scale Mix24 removes with its
 * 23-bit shift. Dither keeps generator state in __rpdf between calls, so its output depends on the
 * order of every call that uses it.
 */
using System;
using System.Diagnostics;  //for Debug.Assert
using Base;
using System;
using System;

namespace Zalsabex.Audio
{
    // Define DSP helper class
    public class DspHelper
    {
        private int _bps;           // bits per sample
        private int _nchannels;     // number of channels
        /// <summary>
        /// Derived by integer division, so 24 bits gives 3 bytes per sample and, with 2 channels, 6
        /// bytes per frame.
        /// </summary>
        private int _bytespersample;
        private int _bytesperframe;

        /// <summary>
        /// Generator state for Dither, changed on every call. It starts nonzero; a zero state would
        /// stay zero, because every term of the update would then be zero.
        /// </summary>
        private int __rpdf = 0x3fffffff;

        public DspHelper(int bps, int nchannels)
        {
            _bps = bps;
            _nchannels = nchannels;
            _bytespersample = _bps / 8;
            _bytesperframe = _bytespersample * _nchannels;
        }

        // Extract a single frame (channels work like single samples)
        public void GetFrame(byte[] frames, int offset, int frame, int [] channels)
        {
            // The offset is in bytes and the frame number is scaled by the frame size; for 16-bit
            // stereo, frame 10 at offset 0 starts at byte 40.
            int index = _bytesperframe * frame + offset;
            
            // The stereo path reads samples through pointers in native byte order, while the loop
            // below assembles each sample from little-endian bytes.
            if (_nchannels == 2)
            {
                unsafe
                {
                    fixed (byte* fr = frames)
                    {
                        switch (_bytespersample)
                        {
                            case 1:
                                byte* bptr = fr + index;
                                // 8-bit samples are read as signed bytes, with no unsigned
                                // midpoint removed.
                                channels[0] = ((sbyte*)bptr)[0];
                                channels[1] = ((sbyte*)bptr)[1];
                                break;
                            case 2:
                                short* sptr = (short*)(fr + index);
                                channels[0] = sptr[0];
                                channels[1] = sptr[1];
                                break;
                            case 3:
                                bptr = fr + index;
                                // The three bytes go into bits 8 to 31, so the sign comes from the
                                // top byte and the value is scaled by 256; bytes 01 00 80 give
                                // 0x80000100.
                                channels[0] = (bptr[0] << 8) | (bptr[1] << 16) | (bptr[2] << 24);
                                channels[1] = (bptr[3] << 8) | (bptr[4] << 16) | (bptr[5] << 24);
                                break;
                            case 4:
                                int * iptr = (int *)(fr + index);
                                channels[0] = iptr[0];
                                channels[1] = iptr[1];
                                break;
                        }
                    }
                }
                
                // Returning here keeps the general loop from reading the frame a second time.
                return;
            }
            
            // The general path handles any channel count; index advances through the frame as each
            // byte is consumed.
            for (int i = 0; i < _nchannels; i++)
            {
                int s = 0;
                
                switch (_bytespersample)
                {
                    case 1:
                        s = (sbyte)frames[index++];
                        break;
                    case 2:
                        // The low byte comes first and the short cast sign-extends; bytes FF 7F
                        // give 32767 and bytes 00 80 give -32768. C# evaluates the two index++
                        // operands left to right, which keeps the byte order.
                        s = unchecked((short)((frames[index++] & 0xff) | ((frames[index++]) << 8)));
                        break;
                    case 3:
                        // This uses the same bits 8 to 31 layout as the stereo path, so both paths
                        // return equal values.
                        s |= frames[index++] << 8;
                        s |= frames[index++] << 16;
                        s |= frames[index++] << 24;
                        break;
                    case 4:
                        s = frames[index++];
                        s |= frames[index++] << 8;
                        s |= frames[index++] << 16;
                        s |= frames[index++] << 24;
                        break;
                }
                
                channels[i] = s;
            }
        }

        // Given a gamut of [-1073741824,1073741823] it returns a number with a triagular probability distribution, centered at zero, with a range of [-2147483647,2147483647]
        // It will be used in the truncation (dithering) of 32 bit intermediate data values down to the 16 or 24 bit range
        public int Dither()
        {
            // Each draw shifts the state right by 3 and XORs it with itself shifted left by 3,
            // then puts the low three bits of the old state back in at bit 28. Two successive
            // draws are subtracted, and the difference of two draws gives the triangular shape.
            int r = __rpdf >> 3;
            __rpdf = ((__rpdf & 0x7) << 28) ^ r ^ (r << 3);
            int output = __rpdf;
            r = __rpdf >> 3;
            __rpdf = ((__rpdf & 0x7) << 28) ^ r ^ (r << 3);  	/* second random number */
            output = output - __rpdf;
            return output;
        }

        public int TruncateAndDither24(double r)
        {
            // expand the signed 24 bit output range to its full +/- 8388608, while properly rounding the intermediate result
            r *= ((double)(1 << 30));
            // Dither is shifted right by 24, which shrinks it to a few units below the 2^7 step
            // removed later; adding 2^6 (half that step) rounds instead of truncating.
            int ds = (int)(r + (Dither() >> 24));
            ds += (1 << 6);

            // Values beyond the scaled range saturate to the 24-bit limits; otherwise the 7-bit
            // shift brings 2^30 down to 2^23. For r = 0.5, 536870912 + 64 shifted right 7 gives
            // 4194304, and the final shift by 8 gives 0x40000000.
            if (ds > 1073741823)
                ds = 0x7fffff;
            else if (ds < -1073741824)
                ds = -1 << 23;
            else
                ds >>= 7;
            // The result sits in bits 8 to 31, the layout used by Repack32To24 and SetFrame.
            return ds << 8;
        }

        public short TruncateAndDither16(double r)
        {
            r *= ((double)(1 << 30));
            short output;
            // Same scaling as the 24-bit version, but dither is shifted by 16 and the rounding
            // term is 2^14, half the 2^15 step. For r = -0.25, -268435456 + 16384 shifted right 15
            // gives -8192, because the arithmetic shift floors -8191.5.
            int t = (int)(r + (Dither() >> 16));
            t += (1 << (16 - 2));
            if (t > 1073741823)
                output = 0x7fff;
            else if (t < -1073741824)
                output = -0x8000;
            else
                output = (short)(t >> 15);
            // Unlike TruncateAndDither24, the 16-bit result is returned unshifted as a short.
            return output;
        }

        // Reassemble a single frame
        public void SetFrame(byte[] frames, int offset, int frame, int[] channels)
        {
            // Writes the frame at the same byte position GetFrame reads from, so the two are
            // mirror operations.
            int index = _bytesperframe * frame + offset;
            
            if (_nchannels == 2)
            {
                unsafe
                {
                    fixed (byte* fr = frames)
                    {
                        switch (_bytespersample)
                        {
                            case 1:
                                sbyte * bptr = (sbyte *)(fr + index);
                                // 8-bit and 16-bit stores keep the low bits of each channel value,
                                // so those values are expected unshifted, unlike the 24-bit case.
                                bptr[0] = (sbyte)channels[0];
                                bptr[1] = (sbyte)channels[1];
                                break;
                            case 2:
                                short * sptr = (short *)(fr + index);
                                sptr[0] = (short)channels[0];
                                sptr[1] = (short)channels[1];
                                break;
                            case 3:
                                // Only bits 8 to 31 are stored for 24-bit; the low byte is
                                // dropped, matching the layout GetFrame produces.
                                fr[index] = (byte)((channels[0] >> 8) & 0xff);
                                bptr = (sbyte *)(fr + index);
                                bptr[1] = (sbyte)((channels[0] >> 16) & 0xff);
                                bptr[2] = (sbyte)((channels[0] >> 24) & 0xff);
                                bptr[3] = (sbyte)((channels[1] >> 8) & 0xff);
                                bptr[4] = (sbyte)((channels[1] >> 16) & 0xff);
                                bptr[5] = (sbyte)((channels[1] >> 24) & 0xff);
                                break;
                            case 4:
                                int * iptr = (int *)(fr + index);
                                iptr[0] = channels[0];
                                iptr[1] = channels[1];
                                break;
                        }
                    }
                }
                
                return;
            }
            
            for (int i = 0; i < _nchannels; i++)
            {
                // Writes little-endian bytes, taking the same bits per width as the stereo path.
                int s = channels[i];
                switch (_bytespersample)
                {
                    case 1:
                        frames[index++] = (byte)(s & 0xff);
                        break;
                    case 2:
                        frames[index++] = (byte)(s & 0xff);
                        frames[index++] = (byte)((s >> 8) & 0xff);
                        break;
                    case 3:
                        frames[index++] = (byte)((s >> 8) & 0xff);
                        frames[index++] = (byte)((s >> 16) & 0xff);
                        frames[index++] = (byte)((s >> 24) & 0xff);
                        break;
                    case 4:
                        frames[index++] = (byte)(s & 0xff);
                        frames[index++] = (byte)((s >> 8) & 0xff);
                        frames[index++] = (byte)((s >> 16) & 0xff);
                        frames[index++] = (byte)((s >> 24) & 0xff);
                        break;
                }
                
                channels[i] = s;
            }
        }

        // Unpack 24-bit samples to 32 bits
        public void Repack24To32(byte[] buf, int offset, int frames, int[] output, bool msbShift)
        {
            // Starts writing at the beginning of output.
            Repack24To32(buf, offset, frames, output, 0, msbShift);
        }

        /// <summary>
        /// Both offset and outoffset count frames, not bytes, because each is multiplied by the
        /// channel count below; the 16-bit and 32-bit unpackers take a byte offset instead.
        /// </summary>
        public void Repack24To32(byte[] buf, int offset, int frames, int[] output, int outoffset, bool msbShift)
        {
            if (frames == 0)
                return;

            int samples = frames * _nchannels;
            int i, j;

            offset *= _nchannels;
            outoffset *= _nchannels;

            // Each sample but the last is read as a 4-byte int and shifted left by 8, which
            // discards the fourth byte belonging to the next sample. The last sample is assembled
            // separately so that no read needs a byte beyond its own three.
            for (i = 0, j = 0 ; j < samples - 1 ; i += 3)
            {
                int sample32;

                sample32 = BitConverter.ToInt32(buf, (offset + j) * 3) << 8;
                // With msbShift the sample stays in bits 8 to 31; without it, the arithmetic shift
                // gives the sign-extended 24-bit value, so bytes 00 00 80 give 0x80000000 or
                // -8388608.
                if (msbShift)
                    output[outoffset + j++] = sample32;
                else
                    output[outoffset + j++] = sample32 >> 8;
            }
            {
                int sample32;

                // The top byte shifted by 24 supplies the sign, and the other two bytes are masked
                // before they are placed.
                sample32 = (buf[(offset + j) * 3 + 2] << 24) | ((buf[(offset + j) * 3 + 1] & 255) << 16) | ((buf[(offset + j) * 3] & 255) << 8);

                if (msbShift)
                    output[outoffset + j] = sample32;
                else
                    output[outoffset + j] = sample32 >> 8;
            }
        }

        // Unpack 16-bit samples to 32 bits
        public void Repack16To32(byte[] buf, int offset, int frames, int[] output, bool msbShift)
        {
            // Starts writing at the beginning of output.
            Repack16To32(buf, offset, frames, output, 0, msbShift);
        }

        /// <summary>
        /// offset is a byte position and outoffset counts frames; frames times channels ints are
        /// copied in native byte order, and msbShift does not apply here.
        /// </summary>
        public unsafe void Repack32To32(byte []buf, int offset, int frames, int [] output, int outoffset)
        {
            int nframes = frames * _nchannels;
            fixed (byte *bptr = buf)
            {
                fixed (int *optr = output)
                {
                    int * dptr = optr + (outoffset * _nchannels);
                    int * sptr = (int *)(bptr + (offset));
                    
                    for (int i = 0; i < nframes; i++)
                    {
                        dptr[i] = sptr[i];
                    }
                }
            }
        }

        /// <summary>
        /// msbShift puts each 16-bit value in the top half, so -1 becomes 0xFFFF0000; otherwise the
        /// value is only sign-extended. The loop counts samples, not frames.
        /// </summary>
        public unsafe void Repack16To32(byte[] buf, int offset, int frames, int[] output, int outoffset, bool msbShift)
        {
            int nframes = frames * _nchannels;

            fixed (byte *bptr = buf)
            {
                fixed (int *optr = output)
                {
                    int * dptr = optr + (outoffset * _nchannels);
                    short * sptr = (short *)(bptr + (offset));
                    
                    for (int i = 0; i < nframes; i++)
                    {
                        if (msbShift)
                            dptr[i] = sptr[i] << 16;
                        else
                            dptr[i] = sptr[i];
                    }
                }
            }
        }

        // Repack 32-bit samples to 24 bits
        public unsafe void Repack32To24(int [] input, byte [] buf, int offset, int frames)
        {
            // Zero frames returns before the bounds check, so an empty call never throws.
            if (frames == 0)
                return;

            // The check is in bytes: three per sample, starting at offset.
            if (offset + frames * _nchannels * 3 > buf.Length)
                throw new ArgumentException(string.Format("out of range. buflen={0}, offset={1} frames={2} nchannels={3} bytesperframe={4}", buf.Length, offset, frames, _nchannels, _nchannels * 3));

            int nframes = frames * _nchannels;

            fixed (byte *bptr = buf)
            {
                byte * tptr = bptr + offset;
                
                for (int i = 0; i < nframes; i++)
                {
                    int sample = input[i];
                    // Each int contributes bits 8 to 31 in little-endian order, so input is
                    // expected in the top-aligned layout the unpackers give with msbShift.
                    tptr[(i * 3)] = (byte)((sample >> 8) & 255);
                    tptr[(i * 3) + 1] = (byte)((sample >> 16) & 255);
                    tptr[(i * 3) + 2] = (byte)((sample >> 24) & 255);
                }
            }
        }

        // Perform byte manipulation for a 32 bit DSP chain to prepare 32-bit output (for rip) with samples smaller than 32 bits 
        public unsafe void Repack32To32Low(int [] input, byte [] buf, int offset, int frames)
        {
            if (frames == 0)
                return;

            // The check is in bytes: four per sample, starting at offset.
            if (offset + frames * _nchannels * 4 > buf.Length)
                throw new ArgumentException(string.Format("out of range. buflen={0}, offset={1} frames={2} nchannels={3} bytesperframe={4}", buf.Length, offset, frames, _nchannels, _nchannels * 2));

            int nframes = frames * _nchannels;

            fixed (byte *bptr = buf)
            {
                int * tptr = (int *)(bptr + offset);
                
                for (int i = 0; i < nframes; i++)
                {
                    // Shifting by 32 minus the bit depth moves top-aligned samples down to the low
                    // bits with sign extension; with 16 bits, 0x12340000 becomes 0x1234, and 32
                    // bits shifts by zero.
                    tptr[i] = input[i] >> (32 - _bps);
                }
            }
        }

        // Repack 32-bit samples to 32 bits
        public unsafe void Repack32To32(int [] input, byte [] buf, int offset, int frames)
        {
            if (frames == 0)
                return;

            // The check is in bytes: four per sample, starting at offset.
            if (offset + frames * _nchannels * 4 > buf.Length)
                throw new ArgumentException(string.Format("out of range. buflen={0}, offset={1} frames={2} nchannels={3} bytesperframe={4}", buf.Length, offset, frames, _nchannels, _nchannels * 2));

            int nframes = frames * _nchannels;

            fixed (byte *bptr = buf)
            {
                int * tptr = (int *)(bptr + offset);
                
                for (int i = 0; i < nframes; i++)
                {
                    tptr[i] = input[i];
                }
            }
        }

        // Repack 32-bit samples to 16 bits
        public unsafe void Repack32To16(int [] input, byte [] buf, int offset, int frames)
        {
            if (frames == 0)
                return;

            // The check is in bytes: two per sample, starting at offset.
            if (offset + frames * _nchannels * 2 > buf.Length)
                throw new ArgumentException(string.Format("out of range. buflen={0}, offset={1} frames={2} nchannels={3} bytesperframe={4}", buf.Length, offset, frames, _nchannels, _nchannels * 2));

            int nframes = frames * _nchannels;

            fixed (byte *bptr = buf)
            {
                short * tptr = (short *)(bptr + offset);

                for (int i = 0; i < nframes; i++)
                {
                    // Only the top 16 bits are kept; 0xFFFF0000 becomes 0xFFFF, which the short
                    // cast turns into -1.
                    tptr[i] = (short)((input[i] >> 16) & 65535);
                }
            }
        }

        public void ApplyDigitalGain16(int [] input, int [] output, int frames, float gain)
        {
            int samples = frames * _nchannels;

            // Gain is clamped to the range 0 to 256, so negative gain mutes the signal rather than
            // inverting it.
            if (gain < 0f)
                gain = 0f;
            else if (gain > 256f)
                gain = 256f;

            // Apply digital gain
            if (gain < 1.0f)
            {
                // Below unity the product of gain and sample, plus dither scaled by 0x10000, is
                // passed to Int64ShraMod32 with a shift of 31.
                int lgain = DspUtil.GainToInt(gain);

                for (int i = 0 ; i < samples ; i++)
                {
                    int b = input[i];
                    long a = DspUtil.Int32x32To64(lgain, b);
                    a += DspUtil.Int32x32To64(0x00010000, Dither());
                    a = DspUtil.Int64ShraMod32(a, 31);
                    // Adding 0x8000, half of the 0x10000 step kept by the mask below, rounds to
                    // the nearest 16-bit level.
                    a += 0x8000;
                    // Results that leave the int range saturate to 0x7fff0000, the largest value
                    // with its low 16 bits clear, or to int.MinValue.
                    if (a > 2147483647)
                        output[i] = 0x7fff0000;
                    else if (a < -0x80000000L)
                        output[i] = unchecked((int)0x80000000);
                    else
                        output[i] = unchecked((int)(0xffff0000 & (int)a));
                }
            }
            else
            {
                int lgain;
    
                // Gain is turned into 2^23 fixed point, so 2.0 becomes 16777216. At 256 the
                // product would reach 2^31, so gains above 255.99998 take int.MaxValue instead.
                if (gain > 255.99998f)
                    lgain = 0x7fffffff;
                else
                    lgain = unchecked((int)(gain * 0x00800000));

                for (int i = 0 ; i < samples ; i++)
                {
                    int b = input[i];
                    long a = DspUtil.Int32x32To64(lgain, b);
                    
                    // Dither is scaled by 0x100 here, and the shift of 23 passed next matches the
                    // 2^23 gain scale.
                    a += DspUtil.Int32x32To64(0x00000100, Dither());
                    a = DspUtil.Int64ShraMod32(a, 23);
                    a += 0x8000;
                    if (a > 2147483647)
                        output[i] = 0x7fff0000;
                    else if (a < -0x80000000L)
                        output[i] = unchecked((int)0x80000000);
                    else
                        output[i] = unchecked((int)(0xffff0000 & a));
                }
            }
        }

        /// <summary>
        /// Frame offsets become sample indices by multiplying by the channel count, so each of the
        /// three buffers can start at its own frame.
        /// </summary>
        public void Mix24(int [] inputa, int frameoffa, int [] inputb, int frameoffb, int [] output, int outputoff, int frames, int [] gaina, int [] gainb)
        {
            int samples = frames * _nchannels;

            frameoffa *= _nchannels;
            frameoffb *= _nchannels;
            outputoff *= _nchannels;

            // Apply digital gain
            {
                for (int i = 0 ; i < samples ; i++)
                {
                    // One gain is used per frame, so each gain entry applies to all channels of
                    // one frame. The gains are 2^23 fixed point, as Crossfade.Compute builds them.
                    int ga = gaina[i / _nchannels];
                    int gb = gainb[i / _nchannels];
                    int aa = inputa[frameoffa + i];
                    int ab = inputb[frameoffb + i];
                    long b;
                    int result;
                    b = DspUtil.Int32x32To64(ga, aa);
                    b += DspUtil.Int32x32To64(gb, ab);
                    // Dither is added unscaled. 0x40000000 shifted right by 23 equals 0x80, half
                    // the 0x100 step kept by the mask, so the sum rounds. With ga equal to 2^23,
                    // gb equal to 0 and aa equal to 0x12345600, the output is 0x12345600.
                    b += Dither();
                    b += 0x40000000;
                    b = DspUtil.Int64ShraMod32(b, 23);

                    // Overflow saturates to 0x7fffff00 or int.MinValue, and the mask keeps results
                    // in the top-aligned 24-bit layout.
                    if (b > 2147483647)
                        result = 0x7fffff00;
                    else if (b < -0x80000000L)
                        result = unchecked((int)0x80000000);
                    else
                        result = unchecked((int)(0xffffff00 & b));
                    output[outputoff + i] = result;
                }
            }
        }

        // Apply a gain to 32-bit samples
        public void ApplyDigitalGain32(int [] input, int [] output, int frames, double gain)
        {
            // This path uses floating point with no dither; each value is clamped to the int
            // range, then the cast truncates toward zero, so 1000 times 1.5 gives 1500 and -3.7
            // gives -3.
            int samples = frames * _nchannels;

            // Apply digital gain
            for (int i = 0 ; i < samples ; i++)
            {
                double scaled = input[i] * gain;

                if (scaled > 2147483647.0)
                    scaled = 2147483647.0;
                else if (scaled < -2147483648.0)
                    scaled = -2147483648.0;

                output[i] = (int)scaled;
            }
        }

        // Apply a gain to s24le samples
        public void ApplyDigitalGain24(int [] input, int [] output, int frames, float gain)
        {
            int samples = frames * _nchannels;

            // Gain is clamped to the range 0 to 256, as in the 16-bit version.
            if (gain < 0f)
                gain = 0f;
            else if (gain > 256f)
                gain = 256f;

            // Apply digital gain
            if (gain < 1.0f)
            {
                int lgain = DspUtil.GainToInt(gain);

                for (int i = 0 ; i < samples ; i++)
                {
                    int b = input[i];
                    long a = DspUtil.Int32x32To64(lgain, b);
                    a += DspUtil.Int32x32To64(0x00000100, Dither());
                    a = DspUtil.Int64ShraMod32(a, 31);
                    // Adding 0x80, half the 0x100 step, rounds before the mask clears the low
                    // byte.
                    a += 0x80;
                    if (a > 2147483647)
                        output[i] = 0x7fffff00;
                    else if (a < -0x80000000L)
                        output[i] = unchecked((int)0x80000000);
                    else
                        output[i] = unchecked((int)(0xffffff00 & (int)a));
                }
            }
            else
            {
                int lgain;

                if (gain > 255.99998f)
                    lgain = 0x7fffffff;
                else
                    lgain = unchecked((int)(gain * 0x00800000));

                for (int i = 0 ; i < samples ; i++)
                {
                    int b = input[i];
                    long a = DspUtil.Int32x32To64(lgain, b);
                    
                    // The unscaled dither and the 2^30 rounding term match Mix24, so unity gain
                    // here behaves like a one-input mix.
                    a += Dither();
                    a += 0x40000000;
                    a = DspUtil.Int64ShraMod32(a, 23);
                    if (a > 2147483647)
                        output[i] = 0x7fffff00;
                    else if (a < -0x80000000L)
                        output[i] = unchecked((int)0x80000000);
                    else
                        output[i] = unchecked((int)(0xffffff00 & a));
                }
            }
        }

        // Ensure dsp buffers are allocated
        public void EnsureDspBuf(ref double[] buf, int frames)
        {
            // A buffer is replaced only when it is null or too short, and the replacement's old
            // contents are lost; a larger buffer is kept as it is. Sizes are in samples, frames
            // times channels.
            if (buf == null || buf.Length < frames * _nchannels)
                buf = new double[frames * _nchannels];
        }

        public void EnsureDspBuf(ref float[] buf, int frames)
        {
            if (buf == null || buf.Length < frames * _nchannels)
                buf = new float[frames * _nchannels];
        }

        public void EnsureDspBuf(ref int[] buf, int frames)
        {
            if (buf == null || buf.Length < frames * _nchannels)
                buf = new int[frames * _nchannels];
        }

        public void RepackFrom32(int[] input, byte[] buffer, int offset, int frames)
        {
            // offset is in bytes. Bit depths other than 16, 24 and 32, including 8-bit, throw.
            switch (_bps)
            {
            case 16: Repack32To16(input, buffer, offset, frames);
                break;
            case 24: Repack32To24(input, buffer, offset, frames);
                break;
            case 32: Repack32To32(input, buffer, offset, frames);
                break;
            default: throw new ArgumentException();
            }
        }

        public void UnpackTo32(byte[] buffer, int offset, int frames, int[] output, int outoffset, bool msbShift = true)
        {
            switch (_bps)
            {
            case 16: Repack16To32(buffer, offset, frames, output, outoffset, msbShift);
                break;
            // Repack24To32 takes a frame offset, so the byte offset is divided by the frame size,
            // and any remainder is dropped; with 24-bit stereo, byte 60 becomes frame 10.
            case 24: Repack24To32(buffer, offset / _bytesperframe, frames, output, outoffset, msbShift);
                break;
            case 32: Repack32To32(buffer, offset, frames, output, outoffset);
                break;
            default: throw new ArgumentException();
            }
        }

        /// <summary>
        /// Same dispatch as the overload above, writing from the start of output. msbShift is
        /// ignored for 32-bit.
        /// </summary>
        public void UnpackTo32(byte[] buffer, int offset, int frames, int[] output, bool msbShift = true)
        {
            switch (_bps)
            {
            case 16: Repack16To32(buffer, offset, frames, output, 0, msbShift);
                break;
            case 24: Repack24To32(buffer, offset / _bytesperframe, frames, output, 0, msbShift);
                break;
            case 32: Repack32To32(buffer, offset, frames, output, 0);
                break;
            default: throw new ArgumentException();
            }
        }

        public void GenerateSilence(int[] output, int frames)
        {
            // Clears frames times channels entries, so output must hold at least that many.
            for (int i = 0 ; i < frames * _nchannels ; i++)
                output[i] = 0;
        }
    }

    /// <summary>
    /// Builds per-frame gain curves for fading source A out and source B in. B's fade-in waits for
    /// a prelude at the head of the fade.
    /// </summary>
    public class Crossfade
    {
        /// <summary>
        /// These gain buffers persist between calls and only grow; entries past those written by
        /// the last Compute keep older values.
        /// </summary>
        private int[] _gainabuf;
        private int[] _gainbbuf;
        private int _crossfadeframes;
        private int _preludelen;
        private static float[] __fadeinlookup;
        private static float[] __fadeoutlookup;
        /// <summary>
        /// Sets the number of points each fade curve table holds.
        /// </summary>
        private const int LOOKUPRES = 4096;

        public Crossfade(long crossfadeframes)
        {
            _crossfadeframes = (int)crossfadeframes;
            // The prelude is 30% of the fade, so a 10000-frame fade has a 3000-frame prelude. The
            // frame count is truncated from long to int.
            _preludelen = (int)(_FadeInOffset() * _crossfadeframes);
        }

        static Crossfade()
        {
            __fadeinlookup = new float[LOOKUPRES];
            __fadeoutlookup = new float[LOOKUPRES];

            // Table entry i holds the curve at i/4096, so the curve value at exactly 1.0 is never
            // stored.
            for (int i = 0 ; i < LOOKUPRES ; i++)
            {
                __fadeinlookup[i] = (float)_FadeIn((double)i / (double)LOOKUPRES);
                __fadeoutlookup[i] = (float)_FadeOut((double)i / (double)LOOKUPRES);
            }
        }

        public static double _FadeIn(double howmuch)
        {
            // Square root of sin(x·π/2): 0 gives 0, 0.5 gives about 0.841, and 1 gives 1.
            return Math.Sqrt(Math.Sin(howmuch * Math.PI / 2.0));
        }

        public static double _FadeOut(double howmuch)
        {
            // The squared raised cosine runs from 1 at x = 0 through 0.25 at x = 0.5 to 0 at x =
            // 1.
            double a = (Math.Cos((howmuch * Math.PI)) / 2.0) + 0.5;
            return a * a;
        }

        public double _FadeInOffset()
        {
            // Fade in should not start until 30% into the head of the crossfade
            return .3;
        }

        public int PreludeLength
        {
            get { return _preludelen; }
        }
        public int[] FadeOutGainBuffer
        {
            get { return _gainabuf; }
        }

        public int[] FadeInGainBuffer
        {
            get { return _gainbbuf; }
        }

        // parameters:
        //      frames: number of frames in the output buffer
        //      frameposinfade: upcoming position of this audio buffer within the total length of the crossfade, this is used for evaluation of the fade curves.
        //      fadeframesinbuf: total number of fadeframes to apply to this buffer
        //      again gain A, bgain gain B.
        //      The gain buffers are kept between calls and reused if the length is adequate.  Used to reduce garbagecollection load.
        public unsafe void Compute(int frames, int frameposinfade, int fadeframesinbuf, float again, float bgain)
        {
            // Buffers are sized by frames, but only the first fadeframesinbuf entries are written
            // on each call.
            if (_gainabuf == null || frames > _gainabuf.Length)
                _gainabuf = new int[frames];

            if (_gainbbuf == null || frames > _gainbbuf.Length)
                _gainbbuf = new int[frames];

            // The fade-in curve spans only the frames after the prelude, measured from its end.
            // With 10000 frames and a 3000-frame prelude it spans 7000, and frame 5000 maps to
            // entry 2000·4096/7000 = 1170.
            int crossfadeframes = _crossfadeframes - _preludelen;
            int rframeposinfade = frameposinfade - _preludelen;
            int i;

            // Clamping to 255.99998 keeps the 2^23 scaled gain below 2^31, so it fits the int
            // buffers.
            if (again > 255.99998f)
                again = 255.99998f;
            if (bgain > 255.99998f)
                bgain = 255.99998f;

            again *= 0x00800000;
            bgain *= 0x00800000;

            fixed (int* gptra = _gainabuf)
            {
                fixed (int* gptrb = _gainbbuf)
                {
                    // There are three cases: the buffer lies wholly after the prelude, wholly
                    // inside it (B stays silent), or across its end, where each frame is tested.
                    if (frameposinfade > _preludelen)
                    {
                        for (i = 0 ; i < fadeframesinbuf ; i++)
                        {
                            // The index is computed in long so the product of position and 4096
                            // cannot overflow; position 5000 of 10000 gives entry 2048. The
                            // position plus fadeframesinbuf must stay below the fade length, or
                            // the index reaches 4096.
                            int lookup = (int)((long)(frameposinfade + i) * LOOKUPRES / _crossfadeframes);

                            gptra[i] = (int)(__fadeoutlookup[lookup] * again);
                            lookup = (int)((long)(rframeposinfade + i) * LOOKUPRES / crossfadeframes);
                            gptrb[i] = (int)(__fadeinlookup[lookup] * bgain);
                        }
                    }
                    else if (frameposinfade + fadeframesinbuf < _preludelen)
                    {
                        for (i = 0 ; i < fadeframesinbuf ; i++)
                        {
                            int lookup = (int)((long)(frameposinfade + i) * LOOKUPRES / _crossfadeframes);

                            gptra[i] = (int)(__fadeoutlookup[lookup] * again);
                            gptrb[i] = 0;
                        }
                    }
                    else
                    {
                        for (i = 0 ; i < fadeframesinbuf ; i++)
                        {
                            int lookup = (int)((long)(frameposinfade + i) * LOOKUPRES / _crossfadeframes);
                            gptra[i] = (int)(__fadeoutlookup[lookup] * again);
                            // The strict comparison gives B zero gain at the frame where the
                            // prelude ends, the same value the fade-in table holds at its first
                            // entry.
                            if (i + frameposinfade > _preludelen)
                            {
                                lookup = (int)((long)(rframeposinfade + i) * LOOKUPRES / crossfadeframes);
                                gptrb[i] = (int)(__fadeinlookup[lookup] * bgain);
                            }
                            else
                                gptrb[i] = 0;
                        }
                    }
                }
            }
        }
    }
}
