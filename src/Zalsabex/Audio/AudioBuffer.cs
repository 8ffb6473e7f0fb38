/*
 * Holds one block of audio samples, either as a double array or as a pooled byte buffer, plus two
 * optional per-sample attribute sets: volume-leveling regions and a packed one-bit-per-sample
 * array (MQB). Init sizes storage for a format and sample count, reusing existing storage that is
 * large enough, and can carry attributes over from another buffer by mapping region positions
 * through nanoseconds. The static Copy joins buffers of one format end to end, shifting each
 * source's regions and bits by the samples written before it. MQBUtils provides the bit-array
 * allocation and the bit-by-bit copying that both paths use.
 */
using System;
using System.Linq;
using Base;
using Zalsabex.Audio;

namespace Zalsabex.Audio {
    // Pool of 32-bit unsigned ints where each bit stores a binary flag.
    // Byte 0 bit 0 is index 0, byte 0 bit 1 is index 1, byte 0 bit 2 is index 2, etc
    public static class MQBUtils {
        /// <summary>
        /// Rounds up to whole 32-bit words: n=33 gives (33+31)/32 = 2 elements, n=32 gives 1, and
        /// n=0 gives an empty array.
        /// </summary>
        public static uint[] Alloc(int n) {
            return new uint[(n+31)/32];
        }

        /// <summary>
        /// Copies count bits one at a time, so neither offset needs word alignment, and each
        /// destination bit is set or cleared rather than OR-ed in. Bit index 37, for example, lives
        /// in element 1 at bit 5.
        /// </summary>
        public static void Copy(uint[] src, int src_off, uint[] dst, int dst_off, int count) {
            for (int i = 0; i < count; i++) {
                int src_garr = (src_off + i)/32;
                int src_gbit = (src_off + i)%32;
                int dst_garr = (dst_off + i)/32;
                int dst_gbit = (dst_off + i)%32;
                // Source words past the end of src read as zero, so copying past a short source
                // clears the matching destination bits.
                uint src_val = src_garr < src.Length ? src[src_garr] : 0;
                if ((src_val & (1u << src_gbit)) != 0) dst[dst_garr] |= 1u << dst_gbit;
                else dst[dst_garr] &= ~(1u << dst_gbit);
            }
        }

        /// <summary>
        /// Returns a new array whose bit 0 is bit off of mqb; unlike Copy there is no fallback on
        /// reads, so off+count must stay within mqb.
        /// </summary>
        public static uint[] MQBSlice(this uint[] mqb, int off, int count) {
            uint[] ret = Alloc(count);
            for (int i = 0; i < count; i++) {
                int src_garr = (off + i)/32;
                int src_gbit = (off + i)%32;
                int dst_garr = i/32;
                int dst_gbit = i%32;
                if ((mqb[src_garr] & (1u << src_gbit)) != 0) ret[dst_garr] |= 1u << dst_gbit;
                else ret[dst_garr] &= ~(1u << dst_gbit);
            }
            return ret;
        }
    }

    public sealed class AudioBuffer : AudioObject {
        public VolumeLeveling VolumeLeveling { get; set; }
        public uint[] MQBData { get; set; }
        
        //IsFloat chooses either _floatbuf or _bbuf as the transfer medium
        public bool IsFloat { get { return _floatbuf != null; } }
        public StreamFormat Format { get; private set; }
        public int SampleCount { get; set; }

        public AudioBuffer(AudioEnv env) : base(env) { }

        public override string ToString()
        {
            if (IsFloat)
                return string.Format("FloatBuffer[Format={0}, {1} samples]", Format, SampleCount);
            return string.Format("ByteBuffer[format={0}, {1} samples]", Format, SampleCount);
        }

        /// <summary>
        /// Both attribute sets are reset first, then storage is sized; arrays only grow, so a
        /// buffer reused for fewer samples keeps its larger storage, and switching between float
        /// and byte mode drops the other kind.
        /// </summary>
        public void Init(StreamFormat format, int nsamples, AudioBuffer copyattrs=null)
        {
            MQBData = null;
            VolumeLeveling = null;

            if (AudioStreamUtil.Check(format).IsFloat) {
                var nitems = nsamples*format.Channels;
                if (_floatbuf == null || _floatbuf.Length < nitems)
                    _floatbuf = new double[nitems];
                ReleaseByteBuffer();
            }
            else {
                var nbytes = AudioStreamUtil.ComputeByteBufferSize(format, nsamples);
                if (_bbuf == null || _bbuf.Length < nbytes) {
                    // The pooled buffer that is too small goes back to the pool before a bigger
                    // one is taken.
                    ReleaseByteBuffer();
                    _bbuf = Base.ByteBuffer.Get(nbytes);
                }
                _floatbuf = null;
            }

            Format = format;
            SampleCount = nsamples;

            if (copyattrs != null) {
                if (copyattrs.VolumeLeveling != null) {
                    VolumeLeveling = new VolumeLeveling();
                    foreach (var region in copyattrs.VolumeLeveling.Regions) {
					    // Regions are structs, so r is a copy; its offsets change without touching
					    // the list in copyattrs.
					    var r = region;
                        // Offset and length are mapped from the other buffer's format to this one
                        // through nanoseconds, so a region keeps its time span when the formats
                        // differ.
                        r.OffsetSamples = (int)Format.NsToSamples(copyattrs.Format.SamplesToNs(r.OffsetSamples));
                        r.CountSamples = (int)Format.NsToSamples(copyattrs.Format.SamplesToNs(r.CountSamples));
                        VolumeLeveling.Regions.Add(r);
                    }
                }
                if (copyattrs.MQBData != null) {
                    MQBData = MQBUtils.Alloc(nsamples);
                    // Copies nsamples bits from the start; if the other buffer's bit array is
                    // shorter, the missing bits come out cleared.
                    MQBUtils.Copy(copyattrs.MQBData, 0, MQBData, 0, nsamples);
                }
            }
        }

        public static void Copy(AudioBuffer dest, AudioBuffer source)
        {
            Copy(dest, new[]{source});
        }

        /// <summary>
        /// Every source must have the same format. dest is re-initialised to the summed sample
        /// count, which also clears its attributes, and the data is then appended source by source.
        /// An empty array returns at once and leaves dest unchanged.
        /// </summary>
        public static void Copy(AudioBuffer dest, AudioBuffer[] sources)
        {
            if (sources.Length == 0) return;
            var format = sources.First().Format;
            if (!sources.All(x => x.Format.Equals(format)))
                throw new ArgumentException("Attempted to concat buffers of differing formats");

            if (format.IsFloat) {
                dest.Init(format, sources.Sum(x => x.SampleCount));
                int idx = 0;
                foreach (var source in sources) {
                    var nitems = AudioStreamUtil.ComputeFloatBufferSize(format, source.SampleCount);
                    Array.Copy(source.FloatBuffer, 0, dest.FloatBuffer, idx, nitems);
                    idx += nitems;
                }
            }
            else {
                dest.Init(format, sources.Sum(x => x.SampleCount));
                int idx = 0;
                foreach (var source in sources) {
                    var nbytes = AudioStreamUtil.ComputeByteBufferSize(format, source.SampleCount);
                    Buffer.BlockCopy(source.ByteBuffer, 0, dest.ByteBuffer, idx, nbytes);
                    idx += nbytes;
                }
            }

            // offset counts the samples written before the current source: with sources of 100 and
            // 50 samples, a region of the second source at 10 moves to 110, and its bits land at
            // indices 100 to 149.
            int offset = 0;
            foreach (var source in sources) {
                if (source.VolumeLeveling != null) {
                    if (dest.VolumeLeveling == null)
                        dest.VolumeLeveling = new VolumeLeveling();
                    foreach (var region in source.VolumeLeveling.Regions) {
						var r = region;
						r.OffsetSamples += offset;
                        dest.VolumeLeveling.Regions.Add(r);
                    }
                }
                if (source.MQBData != null) {
                    if (dest.MQBData == null)
                        dest.MQBData = MQBUtils.Alloc(dest.SampleCount);
                    MQBUtils.Copy(source.MQBData, 0, dest.MQBData, offset, source.SampleCount);
                }
                offset += source.SampleCount;
            }
        }

        /// <summary>
        /// Throws unless the buffer is in float mode; the array may be longer than SampleCount
        /// times Channels, since Init only grows it.
        /// </summary>
        public double[] FloatBuffer
        {
            get {
                if (_floatbuf == null) throw new InvalidOperationException("tried to get FloatBuffer on non-float AudioBuffer");
                return _floatbuf;
            }
        }

        public byte[] ByteBuffer {
            get {
                if (_bbuf == null) throw new InvalidOperationException("tried to get ByteBuffer on non-integer AudioBuffer");
                return _bbuf.Data;
            }
        }

        /// <summary>
        /// The field is cleared before the release, so the buffer never keeps a reference to
        /// storage already returned to the pool.
        /// </summary>
        void ReleaseByteBuffer()
        {
            var b = _bbuf;
            _bbuf = null;
            if (b == null) return;
            
            b.Release();
        }

        // copy all attributes from from_buf to self, but with adjusted offsets relative to the offset inside the buffers
        public void CopyAttrsFrom(AudioBuffer from_buf, int from_offset, int to_offset, int count) {
            if (from_buf.MQBData != null) {
                if (MQBData == null)
                    MQBData = MQBUtils.Alloc(SampleCount);
                MQBUtils.Copy(from_buf.MQBData, from_offset, MQBData, to_offset, count);
            }
        }

        double[] _floatbuf;

        Base.ByteBuffer _bbuf;
    }
}
