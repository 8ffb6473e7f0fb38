using System;
using System.IO;
using System.Runtime.InteropServices;

using AudioToolbox;
using AudioUnit;

using Foundation;

namespace Zalsabex.LocalAudio.Platform.Apple;

/// <summary>
/// Decodes audio files into interleaved float samples through Core Audio.
/// </summary>
public abstract class AppleLocalAudioDecoderBase : ILocalAudioDecoder
{
    // Frames asked of Core Audio per read.
    private const uint ReadFrames = 4096;

    // The OSStatus Core Audio expects once a file is read past its end.
    private const int KAudioFileEndOfFileError = -39;

    public bool IsSupported => true;

    private static float[] Convert(ExtAudioFile file, out LocalAudioFormat format)
    {
        ExtAudioFileError error;
        var native = file.FileDataFormat;
        // Mono and stereo pass through; a file with more channels is read down to two and one with
        // none is read as one.
        int channels = Math.Clamp(native.ChannelsPerFrame, 1, 2);
        int rate = (int)native.SampleRate;
        if (rate <= 0)
        { throw new InvalidDataException("the audio states no sample rate"); }

        // Ask the file for interleaved 32-bit float; Core Audio supplies the conversion.
        file.ClientDataFormat = new AudioStreamBasicDescription
        {
            SampleRate = native.SampleRate,
            Format = AudioFormatType.LinearPCM,
            FormatFlags = AudioFormatFlags.LinearPCMIsFloat | AudioFormatFlags.LinearPCMIsPacked,
            BitsPerChannel = 32,
            ChannelsPerFrame = channels,
            FramesPerPacket = 1,
            BytesPerFrame = 4 * channels,
            BytesPerPacket = 4 * channels,
        };

        // Sized from the length the file states; grown below if the codec delivers more.
        long pre = LocalAudioFrames.StartFrames(file.FileLengthFrames);
        // One extra read's worth of room, so the first read fits even when the stated length is
        // zero.
        float[] samples = new float[(pre + ReadFrames) * channels];
        long decoded = 0;
        // Core Audio writes through a raw address, so the array stays pinned while it is read
        // into; every resize frees the old pin and takes a new one.
        var pin = GCHandle.Alloc(samples, GCHandleType.Pinned);
        try
        {
            using var buffer = new AudioBuffers(1);
            for (; ; )
            {
                // Each read may fill up to ReadFrames frames from the decoded offset; doubling
                // before a read keeps that whole span inside the array.
                if ((decoded + ReadFrames) * channels > samples.Length)
                {
                    // Out of room: double the buffer and pin it again.
                    pin.Free();
                    Array.Resize(ref samples, samples.Length * 2);
                    pin = GCHandle.Alloc(samples, GCHandleType.Pinned);
                }
                buffer[0] = new AudioBuffer
                {
                    NumberChannels = channels,
                    DataByteSize = (int)(ReadFrames * channels * sizeof(float)),
                    Data = pin.AddrOfPinnedObject() + (nint)(decoded * channels * sizeof(float)),
                };
                uint frames = file.Read(ReadFrames, buffer, out error);
                if (error != ExtAudioFileError.OK)
                { throw new InvalidDataException("decoding failed: " + error); }

                // Zero once the file is read past its end.
                if (frames == 0)
                { break; }
                decoded += frames;
            }
        }
        finally
        { pin.Free(); }
        // An empty file is refused here rather than handed on as a zero-length buffer.
        if (decoded == 0)
        { throw new InvalidDataException("the audio has no frames"); }
        // Trimmed to what was decoded, so the stated length never pads the result with silence.
        Array.Resize(ref samples, (int)(decoded * channels));
        format = new LocalAudioFormat(rate, channels);
        return samples;
    }

    // Core Audio reads the bytes through callbacks; clientData is a GCHandle to the byte array. One copy per call.
    [UnmanagedCallersOnly]
    private static unsafe int ReadBytes(nint clientData, long position, uint requestCount, nint buffer, uint* actualCount)
    {
        var data = (byte[])GCHandle.FromIntPtr(clientData).Target!;
        // A position outside the array reads nothing and reports end of file.
        if (position < 0 || position > data.Length)
        { *actualCount = 0; return KAudioFileEndOfFileError; }
        // The last read may be short: 10 bytes left with 4096 asked copies 10.
        int count = (int)Math.Min((long)requestCount, data.Length - position);
        Marshal.Copy(data, (int)position, buffer, count);
        *actualCount = (uint)count;
        return 0;
    }

    [UnmanagedCallersOnly]
    private static long SizeOfBytes(nint clientData) => ((byte[])GCHandle.FromIntPtr(clientData).Target!).Length;

    [DllImport("/System/Library/Frameworks/AudioToolbox.framework/AudioToolbox")]
    private static extern int AudioFileClose(nint audioFile);
}
