using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using Base;
using Zalsabex.Audio;
using HttpStatusCode = System.Net.HttpStatusCode;

namespace Zalsabex.Media;

// NOTE: Always add new items at the end!
public enum FileFormat
{
    /// <summary>
    /// The values are positional, so inserting or reordering members shifts every later number and
    /// changes any stored value.
    /// </summary>
    Unknown,
    Mp3,
    Aac,
    Alac,
    Flac,
    Wav,
    Ogg,
    Aiff,
    AdtsAac,
    Wma,
    Dsf,
    Dff,
    OggFlac,
    Smvl,
    Mkv
}

/// <summary>
/// Positional like FileFormat: a new member added in the middle changes the numbers of those after
/// it.
/// </summary>
public enum EncodeFormat
{
    Flac,
    AacHigh,
    AacMedium,
}

#region Audio extraction

/// <summary>
/// Reads format headers, builds decoders and analyzes audio; the decoders it hands out belong to
/// the caller, who must dispose them.
/// </summary>
public interface IAudioExtractionService
{
    /// <summary>
    /// Gets the audio header information from a file.
    /// </summary>
    /// <param name="filename_or_url">A full local path or a URL pointing to a media file (local or remote).</param>
    /// <param name="audioparams">Receives the file's audio header details.</param>
    /// <returns>Success status.</returns>
    Status GetFileFormat(string filename_or_url, out AudioFileInfo audioparams);

    /// <summary>
    /// Gets the audio header information from a file.
    /// </summary>
    /// <param name="filename_or_url">A full local path or a URL pointing to a media file (local or remote).</param>
    /// <param name="mediafile">Media file info (e.g. mp4 atoms automatically downloaded)</param>
    /// <param name="audioparams">Receives the file's audio header details.</param>
    /// <returns>Success status.</returns>
    Status GetFileFormat(string filename_or_url, MediaFile mediafile, out AudioFileInfo audioparams);

    /// <summary>
    /// Creates an audio decoder for a file.
    /// </summary>
    /// <param name="filename_or_url">A full local path or a URL pointing to a media file (local or remote).</param>
    /// <param name="initial_seek_ms">The initial seek position in the media file, in milliseconds.</param>
    /// <param name="decoder">Receives the opened decoder, which must be eventually disposed by the client.</param>
    /// <param name="cachehints">Hints to the underlying streaming system on the bandwdith available.</param>
    /// <returns>Success status.</returns>
    Status CreateFileDecoder(string filename_or_url, int initial_seek_ms, out IDecoder decoder, CacheHints? cachehints = null);

    /// <summary>
    /// Creates an audio decoder for a file.
    /// </summary>
    /// <param name="filename_or_url">A full local path or a URL pointing to a media file (local or remote).</param>
    /// <param name="mediafile">Media file info (e.g. mp4 atoms automatically downloaded)</param>
    /// <param name="initial_seek_ms">The initial seek position in the media file, in milliseconds.</param>
    /// <param name="decoder">Receives the opened decoder, which must be eventually disposed by the client.</param>
    /// <param name="cachehints">Hints to the underlying streaming system on the bandwdith available.</param>
    /// <returns>Success status.</returns>
    Status CreateFileDecoder(string filename_or_url, MediaFile mediafile, int initial_seek_ms, out IDecoder decoder, CacheHints? cachehints = null);

    /// <summary>
    /// Creates an audio decoder for a non-seekable media stream.
    /// </summary>
    /// <param name="format">The input format to the decoder.</param>
    /// <param name="stream">A non-seekable media stream object.</param>
    /// <param name="initial_seek_ms">The initial seek position in the media stream, in milliseconds.</param>
    /// <param name="decoder">Receives the opened decoder, which must be eventually disposed by the client.</param>
    /// <returns>Success status.</returns>
    Status CreateStreamingDecoder(FileFormat format, Stream stream, int initial_seek_ms, out IDecoder decoder);

    /// <summary>
    /// Retrieves the average bitrate from a media file.
    /// </summary>
    /// <param name="filename_or_url">The media file.</param>
    /// <param name="bitrate">Receives the bitrate.</param>
    /// <returns>Success status.</returns>
    Status GetBitrate(string filename_or_url, out int? bitrate);

    /// <param name="want_spectrogram">If false, don't return a spectrogram, but analyze the file as "slow" as the "slow" flag is set to</param>
    /// <param name="waveform_steps">The amount of waveform steps we want to return.</param>
    /// <param name="waveform_treble">An optional treble bass for the waveform, since it can only have a fixed resolution.</param>
    Status Analyze(string filename_or_url, bool slow, Func<bool> check_cancel, out int lengthms,
                  out int noisestartms, out int noiseendms, out bool isdts, out double loudness, out double loudness_range,
                  out double[] true_peak, out double[] sample_peak, out byte[] waveform, out int mqa_orfs, out long frame_count, out int spec_n_slices,
                  out int spec_n_mels, out double[] spectrogram_array, bool want_spectrogram = true, int waveform_steps = 2000, byte[]? waveform_treble = null);

	/// <summary>
	/// Force playback of audio that is normally handled by external codecs, by activating external codecs and allowing decoding
	/// via a legacy decoding route. This is currently possible only for codecs that have an internal equivalent (AAC, DTS).
	/// </summary>
	void ForceMissingCodecs();
	
	/// <summary>
	/// Indicates whether an audio codec that would normally be external is missing.
	/// </summary>
	bool IsMissingCodecs { get; }
}


#endregion

#region Tag extraction

/// <summary>
/// Reads and writes tags and cover art; every call reports its result as a Status rather than
/// throwing.
/// </summary>
public interface ITagExtractionService
{
    Status GetTags(string media_file_path, out Tags tags);
    Status GetTags(string media_file_path, MediaFile mediafile, out Tags tags);
    Status GetCover(string media_file_path, out ByteBuffer cover);
    Status GetCover(string media_file_path, MediaFile mediafile, out ByteBuffer cover);
    Status UpdateTags(string media_file_path, Tags tags, ByteBuffer cover, bool atomic = true, string? tempDir = null);
}

#endregion



#region MediaDecoder

/// <summary>
/// Read, ReadFloat and ReadDSD fill a caller buffer with up to nframes frames, and framescopied
/// gives how many were actually written.
/// </summary>
public interface IDecoder : IDisposable
{
    FileFormat FileFormat { get; }

    AudioFileInfo AudioFileInfo { get; }


    /// <summary>
    /// Reads a fixed number of audio frames.
    /// </summary>
    /// <param name="buf">The write buffer.</param>
    /// <param name="nframes">The number of frames to write.</param>
    /// <param name="framescopied">The number of frames actually written.</param>
    /// <returns>Success status.</returns>
    Status Read(int[] buf, int nframes, out int framescopied);

    /// <summary>
    /// Same contract as Read, but fills the buffer with floating-point samples.
    /// </summary>
    Status ReadFloat(double[] buf, int nframes, out int framescopied);

    /// <summary>
    /// Same contract as Read, but fills a byte buffer, for DSD audio.
    /// </summary>
    Status ReadDSD(byte[] buf, int nframes, out int framescopied);

    /// <summary>
    /// The average bit rate of the decoded file.
    /// </summary>
    int AverageBitRate { get; }
}

#endregion

#region MediaEncoder

/// <summary>
/// Creates encoders that the caller owns and must finish and dispose.
/// </summary>
public interface IAudioCompressionService
{
    /// <summary>
    /// Creates a media file encoder.
    /// </summary>
    /// <param name="filename">The file path, with or without filename extension.</param>
    /// <param name="format">The encoding format.</param>
    /// <param name="audioparams">Description of the input audio data.</param>
    /// <param name="framecount">The size of the opened file if known, or null.</param>
    /// <param name="encoder">The opened encoder.</param>
    /// <returns>Success status.</returns>
    Status CreateFileEncoder(string filename, EncodeFormat format, StreamFormat audioparams, long? framecount,
        out IEncoder encoder);
}

/// <summary>
/// Finish must be called before Dispose, or the file is left incomplete.
/// </summary>
public interface IEncoder : IDisposable
{
    /// <summary>
    /// Writes a fixed number of audio frames.
    /// </summary>
    /// <param name="buf">The input buffer.</param>
    /// <param name="nframes">The number of frames available in <paramref name="buf"/>.</param>
    /// <returns>Success status.</returns>
    Status Write(int[] buf, int nframes);

    /// <summary>
    /// Finishes the encoding operation and closes the encoder.
    /// If this is not called, the encoded file will not contain all of the encoded information.
    /// </summary>
    /// <returns>Success status.</returns>
    Status Finish();
}

#endregion
