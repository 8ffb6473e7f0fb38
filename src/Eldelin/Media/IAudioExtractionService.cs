using Eldelin.Media.FTMSIB;
using System;
using System.IO;

namespace Eldelin.Media
{
	/// <summary>
	/// Reads format data, decodes and analyses audio from local paths or HTTP/HTTPS URLs.
	/// </summary>
	public interface IAudioExtractionService
	{
        // Collects format information from an audio file at the file path or url.
        // Returns Status.Success or 'AudioFileInfo' is populated and in service.Recent.
        //    filename_or_url: Can be a file system path or an HTTP or HTTPS URL.
        //
        //    audioparams: Populated with audio and file format information.
		Status GetFileFormat(string filename_or_url, out AudioFileInfo audioparams);
        /// <summary>
        /// This overload also takes a MediaFile along with the path or URL.
        /// </summary>
        Status GetFileFormat(string filename_or_url, MediaFile mediafile, out AudioFileInfo audioparams);

        // Opens an audio data stream from a file at the file path or url.
        // Returns Status.Success or 'decoder' is non-null and in service.Recent.
        //    initial_seek_ms: If not 0, seeks to the specified time to the audio file.
        //
        //    decoder: Returns the 'IDecoder' instance.  Make sure to dispose of this object.
        //
        // CacheHints: optional parameters that can be used to provide more information to the caching system
		Status CreateFileDecoder(string filename_or_url, int initial_seek_ms, out IDecoder decoder, CacheHints cachehints = null);
        /// <summary>
        /// The cachehints are passed on to the streaming cache, where a Domain together with an
        /// Ordinal sets the download priority.
        /// </summary>
        Status CreateFileDecoder(string filename_or_url, MediaFile mediafile, int initial_seek_ms, out IDecoder decoder, CacheHints cachehints = null);

        // Opens an audio data stream from a file on disk.
        // Returns Status.Success or 'decoder' is non-null and in service.Recent.
        //    format: The known file format that maps to the decoder type supported.
        //       This must match the data content in the stream.
        //
        //    initial_seek_ms: If not 0, seeks to the specified time to the audio file.
        //
        //    decoder: Returns the 'IDecoder' instance.  Make sure to dispose of this object.
        //
        Status CreateStreamingDecoder(FileFormat format, Stream stream, int initial_seek_ms, out IDecoder decoder);

        // Queries the file for a bitrate.
        // Returns Status.Success or 'bitrae' is populated and in service.Recent.
        //    filename_or_url: The file or url to query
        //
        //    returns: The discovered bitrate from the sreaming file.
        Status GetBitrate(string filename_or_url, out int? bitrate);

        // Analyzes a file for loudness and truepeaks.  This should take less than the time to play the entire streaam,
        // so it should be run in a background thread.
        // Returns Status.Success or the other outputs are populated.
        //    filename_or_url: The file to analyze.  Preferably an absolute path, but it supports url as well
        //
        //    slow: Run the analyzer in slow mode.  This is where it gets more data per block.
        //    check_cancel: If provided, this is periodically called and should return true is the analysis should be canceled.
        //        Once canceled, an error will be returned.
        //
        //    The output values of this command are pretty self-explanatory.
        //    Analysis cancelled due to errors or timeout should report 'lengthms' with the 
        //    amount of file analyzed.
        //
        //    loudness: Use -1000 to represent Silence, this value falls within dBFS for EBU R.128 specification.
        //    loudness_range: Loudness range in LU (EBU R.128)
        //    true_peak: True peak in dBFS (EBU R.128)
        //    sample_peak: Sample peak in dBFS (EBU R.128), use -1000 to represent silence in file
        //    waveform: Waveform in binary form as 3x512 unsigned values
        //    mqa_orfs: MQA sample rate multiplier: 1 for MQA Core, 2 for MQA Core + Sample rate extension
        //    frame_count: On success, this contains the number of frames in the file
		Status Analyze(string filename_or_url, bool slow, Func<bool> check_cancel,
			out int lengthms,
			out int noisestartms,
			out int noiseendms,
			out bool isdts,
			out double loudness,
			out double loudness_range,
			out double[] true_peak,
			out double[] sample_peak,
			out byte[] waveform,
			out int mqa_orfs,
			out long frame_count,
			out int spec_n_slices,
			out int spec_n_mels,
			out double[] spectrogram_array);

        // This forces the usage of missing codecs if available. Use for testing purposes only.
        void ForceMissingCodecs();
        /// <summary>
        /// Reports whether codecs are missing. ForceMissingCodecs is for testing only.
        /// </summary>
        bool IsMissingCodecs { get; }
    }

    /// <summary>
    /// These values are numbered explicitly. Unknown = 0 is the default of an unset field.
    /// </summary>
    public enum FileFormat
    {
        Unknown     = 0,
        Mp3         = 1,
        Aac         = 2,
        Alac        = 3,
        Flac        = 4,
        Wav         = 5,
        Ogg         = 6,
        Aiff        = 7,
        AdtsAac     = 8,
        Wma         = 9,
        Dsf         = 10,
        Dff         = 11,
        OggFlac     = 12,
    }

    /// <summary>
    /// A non-Success status from a read means an error, while a short frame count with Success
    /// means the end of the file.
    /// </summary>
    public interface IDecoder : IDisposable
    {
		// initial file format used to construct this instance
		FileFormat FileFormat { get; }

		// details after reading the file audio parameters
		AudioFileInfo AudioFileInfo { get; }

		// These methods set framescopied to the number of frames read.
		// Returns Status.Success is all nframes are read
		// Returns Status.Success and framescopied < nframes if end of file is reached
		// Returns a non-Sucess Status value on error

		// This API should only be used after checking AudioFileInfo for the PCM bit flag
		Status Read(int[] buf, int nframes, out int framescopied);
		/// <summary>
		/// Same contract as Read, but the samples are delivered as double.
		/// </summary>
		Status ReadFloat(double[] buf, int nframes, out int framescopied);
		
		// This API should only be used after checking AudioFileInfo for the DSD bit flag
		Status ReadDSD(byte[] buf, int nframes, out int framescopied);

        /// <summary>
        /// Average bit rate of the decoded stream.
        /// </summary>
        int AverageBitRate { get; }
    }

    /// <summary>
    /// After a failed Write, the caller must make no more calls on the encoder.
    /// </summary>
    public interface IEncoder : IDisposable
    {
        // buf[]:
        //    Data to be read by the encoder can use 32-bit values of which the int32 sample is N bits as determined by input format; the LSB bits are used

        // nframes
        //    number of frames to be consumed by encoder

        // Return value:
        //  This methods consumes the data in buffers.
        //  Returns Status.Success if all nframes are read
        //
        //  Returns a non-Success Status value on error The caller must not make any more calls on an error

        Status Write(int[] buf, int nframes);

        // This completes the encoding process and writes any remaining data to the file. It will also sets the
        // header fields if any are used in non-interleaved formats (e.g. frame count).
        // Returns failure status code or Status.Success.
        Status Finish();
    }
}
