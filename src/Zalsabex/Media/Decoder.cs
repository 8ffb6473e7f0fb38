/*
 * Wraps a native decoder handle and the MediaFile it reads from. It offers integer, double and DSD
 * frame reads, plus a running bit-rate estimate. The static TryCreate overloads open or accept a
 * MediaFile, detect or take the format, create the native decoder, read its stream parameters into
 * an AudioFileInfo, and hand both handle and file to the new instance. Each read raises _callcount
 * under _lock and then calls native code outside the lock. Dispose can therefore mark the object
 * closed at once, while the handle and file are released only after the last read in progress
 * finishes.
 */
using Zalsabex.Audio;
using System;
using System.Text;

namespace Zalsabex.Media
{
	internal class Decoder : IDecoder
	{
		private readonly AudioFileInfo _audioparams;
		private IntPtr _handle;
		private MediaFile _mediafile;
		/// <summary>
		/// Guards _isdisposed, _callcount and the bit-rate bookkeeping; native reads run outside
		/// it.
		/// </summary>
		private object _lock = new object();
		private bool _isdisposed;
		/// <summary>
		/// Sticky error, Success by default. Once a read gets a negative native status, the
		/// converted status is stored here and every later read returns it without calling native
		/// code.
		/// </summary>
		private Status _error;
		/// <summary>
		/// Seconds of audio returned so far, summed from frame counts divided by SampleRate;
		/// AverageBitRate resets it once.
		/// </summary>
		private double _seconds_read;
		/// <summary>
		/// Number of reads currently inside native code; after disposal, _DisposeForReal runs only
		/// when this drops to zero.
		/// </summary>
		private int _callcount = 0;

		/// <summary>
		/// first and byteoff let AverageBitRate measure from the byte position reached after the
		/// first two seconds of audio rather than from the start of the file.
		/// </summary>
		private bool first = true;
		private int byteoff;

		Decoder(IntPtr handle, MediaFile mediafile, AudioFileInfo audioparams)
		{
			if (handle == IntPtr.Zero) {
				throw new ArgumentNullException(nameof(handle));
			}

			ArgumentNullException.ThrowIfNull(mediafile);
			ArgumentNullException.ThrowIfNull(audioparams);

			_handle = handle;
			_mediafile = mediafile;
			_audioparams = audioparams;
		}

		public int AverageBitRate
		{
			get
			{
				lock (_lock) {
					if (_isdisposed) {
						return 0;
					}

					// Both the initial checkpoint and, after the reset below, the real measurement
					// need at least two seconds of audio, so calls before that return 0.
					if (_seconds_read < 2) {
						return 0;
					}

					if (first) {    // don't count the tag reading that happens when we try to get the decoder for the first time 
						first = false;
						byteoff = _mediafile.TotalBytesRead;
						_seconds_read = 0;
						return 0;
					}

					// Bits per second over the bytes read since byteoff, e.g. 400000 bytes over 10
					// s gives 400000 * 8 / 10 = 320000.
					return (int)((_mediafile.TotalBytesRead - byteoff) * 8.0 / (_seconds_read));
				}
			}
		}
		public FileFormat FileFormat => _audioparams.Format;

		public void Dispose()
		{
			lock (_lock) {
				if (_isdisposed) {
					return;
				}

				_isdisposed = true;
				// The file is closed right away, but the native handle and file objects are freed
				// here only when no read is in progress; otherwise the finally of the last read
				// frees them.
				_mediafile.InternalClose();

				if (_callcount == 0) {
					_DisposeForReal();
				}
			}
		}

		~Decoder()
		{
			Dispose();
			GC.SuppressFinalize(this);
		}

		private void _DisposeForReal()
		{
			_mediafile.Dispose();
			Native.raltadex_decoder_delete(_handle);
			_handle = IntPtr.Zero;
			_mediafile = null;
		}

		public Status ReadDSD(byte[] buf, int nframes, out int framescopied)
		{
			lock (_lock) {
				if (_isdisposed) {
					throw new ObjectDisposedException(nameof(Decoder));
				}

				// Registering the call under the lock keeps Dispose from freeing the handle while
				// the native read below is using it.
				_callcount++;
			}

			try {
				if (_error != Status.Success) {
					framescopied = 0;
					return _error;
				}

				// Returns the number of frames copied, or a negative DecoderStatus code.
				var retval = Native.raltadex_decoder_read_dsd_frames(_handle, buf, nframes);

				if (retval < 0) {
					framescopied = 0;
					return (_error = Native.ConvertDecoderStatus((DecoderStatus)retval));
				}
				else {
					framescopied = retval;
					// Each DSD frame counts as eight samples at SampleRate, e.g. 352800 frames at
					// 2822400 Hz add 352800 * 8 / 2822400 = 1 second.
					_seconds_read += framescopied * 8.0 / _audioparams.SampleRate;
					return Status.Success;
				}
			}
			finally {
				lock (_lock) {
					_callcount--;

					// Completes a Dispose that arrived while this read was running.
					if (_callcount == 0 && _isdisposed) {
						_DisposeForReal();
					}
				}
			}
		}

		public Status Read(int[] buf, int nframes, out int framescopied)
		{
			lock (_lock) {
				if (_isdisposed) {
					throw new ObjectDisposedException(nameof(Decoder));
				}

				_callcount++;
			}

			try {
				if (_error != Status.Success) {
					framescopied = 0;
					return _error;
				}

				// Same contract as ReadDSD, but each frame counts as one sample period toward
				// _seconds_read.
				var retval = Native.raltadex_decoder_read_frames(_handle, buf, nframes);

				if (retval < 0) {
					framescopied = 0;
					var error = (_error = Native.ConvertDecoderStatus((DecoderStatus)retval));
					return error;
				}
				else {
					framescopied = retval;
					_seconds_read += (double)framescopied / (double)_audioparams.SampleRate;
					return Status.Success;
				}
			}
			finally {
				lock (_lock) {
					_callcount--;

					if (_callcount == 0 && _isdisposed) {
						_DisposeForReal();
					}
				}
			}
		}

		public Status ReadFloat(double[] buf, int nframes, out int framescopied)
		{
			lock (_lock) {
				if (_isdisposed) {
					throw new ObjectDisposedException(nameof(Decoder));
				}

				_callcount++;
			}

			try {
				if (_error != Status.Success) {
					framescopied = 0;
					return _error;
				}

				var retval = Native.raltadex_decoder_read_double_frames(_handle, buf, nframes);

				if (retval < 0) {
					framescopied = 0;
					var error = (_error = Native.ConvertDecoderStatus((DecoderStatus)retval));
					return error;
				}
				else {
					framescopied = retval;
					_seconds_read += (double)framescopied / (double)_audioparams.SampleRate;
					return Status.Success;
				}
			}
			finally {
				lock (_lock) {
					_callcount--;

					if (_callcount == 0 && _isdisposed) {
						_DisposeForReal();
					}
				}
			}
		}

		public AudioFileInfo AudioFileInfo => _audioparams;

		/// <summary>
		/// This overload creates the MediaFile itself, so on every failure path the finally deletes
		/// any native handle and disposes that file. created_decoder is set just before
		/// construction to hand both to the Decoder.
		/// </summary>
		public static Status TryCreate(FileFormat format, System.IO.Stream stream, int initial_seek_ms, out Decoder decoder)
		{
			decoder = null;

			var created_decoder = false;
			MediaFile mediafile = null;
			IntPtr handle = IntPtr.Zero;
			var status = MediaFile.TryCreate(stream, out mediafile);

			if (status != Status.Success) {
				return status;
			}

			try {
				handle = Native.raltadex_decoder_new(format, mediafile, initial_seek_ms);

				if (handle == IntPtr.Zero) {
					Base.Log.WriteDebug("unknown fail 0");
					return Status.UnknownFailure;
				}

				// Reads the rate, bit depth, channel count, float flag, layout and length; a
				// nonzero dsp64_only marks the AudioFileInfo as float.
				var audioparams = Native.raltadex_decoder_get_params(handle, out var format_rate, out var format_nbits, out var format_nchannels, out var dsp64_only, out var srclayout, out var length);

				if (audioparams != DecoderStatus.Success) {
					return Native.ConvertDecoderStatus(audioparams);
				}

				var audioparaminfo = new AudioFileInfo(format, format_rate, format_nbits, format_nchannels, srclayout, length) { IsFloat = dsp64_only != 0 };
				created_decoder = true;
				decoder = new Decoder(handle, mediafile, audioparaminfo);
				return Status.Success;
			}
			catch (System.Exception e) {
				Base.Log.WriteError("[decoder.trycreate] unexpected error: " + e);
				return Status.UnknownFailure;
			}
			finally {
				if (!created_decoder) {
					if (handle != IntPtr.Zero) {
						Native.raltadex_decoder_delete(handle);
					}

					if (mediafile != null) {
						mediafile.Dispose();
					}
				}
			}
		}

		/// <summary>
		/// Opens the MediaFile here and disposes it if the overload below fails, because that
		/// overload leaves the file to its caller on failure.
		/// </summary>
		public static Status TryCreate(string filename_or_url, int seek_ms, out Decoder decoder, CacheHints cachehints)
		{
			decoder = null;

			MediaFile mediafile = null;
			var status = MediaFile.TryCreate(filename_or_url, out mediafile, cachehints);

			if (status != Status.Success) {
				return status;
			}

			status = TryCreate(filename_or_url, mediafile, seek_ms, out decoder);

			if (status != Status.Success) {
				mediafile?.Dispose();
			}

			return status;
		}


		/// <summary>
		/// Detects the format from the name and the file contents. On failure only the native
		/// handle is deleted and the passed MediaFile stays with the caller; on success the Decoder
		/// owns it.
		/// </summary>
		public static Status TryCreate(string filename_or_url, MediaFile mediafile, int seek_ms, out Decoder decoder)
		{
			decoder = null;

			var created_decoder = false;
			IntPtr handle = IntPtr.Zero;
			try {
				var iostatus = Native.raltadex_mediaformat_detect(filename_or_url, mediafile, out FileFormat format);

				if (iostatus != IoStatus.Ok) {
					return Native.ConvertIoStatus(iostatus);
				}

				handle = Native.raltadex_decoder_new(format, mediafile, seek_ms);

				if (handle == IntPtr.Zero) {
					return Status.UnknownFailure;
				}

				var audioparams = Native.raltadex_decoder_get_params(handle, out var format_rate, out var format_nbits, out var format_nchannels, out var dsp64_only, out var srclayout, out var length);

				if (audioparams != DecoderStatus.Success) {
					return Native.ConvertDecoderStatus(audioparams);
				}

				var audioparaminfo = new AudioFileInfo(format, format_rate, format_nbits, format_nchannels, srclayout, length) { IsFloat = dsp64_only != 0 };
				created_decoder = true;
				decoder = new Decoder(handle, mediafile, audioparaminfo);
				return Status.Success;
			}
			catch (System.Exception e) {
				Base.Log.WriteError("[decoder.trycreate] unexpected error: " + e);
				return Status.UnknownFailure;
			}
			finally {
				if (!created_decoder && handle != IntPtr.Zero) {
					Native.raltadex_decoder_delete(handle);
				}
			}
		}
	}
}
