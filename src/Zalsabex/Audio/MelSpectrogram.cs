/*
 * Wraps a native mel-spectrogram handle created from a sample rate, FFT size, mel band count and
 * maximum frequency. Callers Push float buffers into it, then call GetSpectrogram to copy the
 * accumulated result out as a flat array. Dispose frees the handle at most once, guarded by a
 * lock.
 */
using System;
using System.Runtime.CompilerServices;

namespace Zalsabex.Audio
{
    public class MelSpectrogram : IDisposable
    {
        readonly IntPtr _imp;
        bool _isdisposed = false;
        readonly object _lock = new object();

        public MelSpectrogram(int sample_rate, int nfft, int nmels, int maxfreq)
        {
            _imp = AudioStreamNative.zalsabex_mel_create(sample_rate, nfft, nmels, maxfreq);
        }

        public void Push(AudioBuffer buf)
        {
            // Only float buffers are accepted, because the native side reads FloatBuffer directly.
            if (!buf.IsFloat)
                throw new InvalidOperationException("requires float buffer");

            AudioStreamNative.zalsabex_mel_push(_imp, buf.FloatBuffer, buf.SampleCount);
        }

        public double[] GetSpectrogram(out int width, out int height)
        {
            int w, h;
            // The native size call reports height first, then width.
            AudioStreamNative.zalsabex_mel_size(_imp, out h, out w);
            // Flat array of width × height values, filled by the native generator.
            var v = new double[w * h];
            AudioStreamNative.zalsabex_mel_generate_double(_imp, v);
            
            width = w;
            height = h;
            return v;
        }
        public void Dispose()
        {
            // The lock and flag make repeated or concurrent Dispose calls free the native handle
            // only once.
            lock (_lock)
            {
                if (_isdisposed)
                    return;
                _isdisposed = true;
                AudioStreamNative.zalsabex_mel_destroy(_imp);
            }
        }
    }
}
