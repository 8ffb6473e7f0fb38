/*
 * Declares P/Invoke bindings into a single native DSP library covering sample-format conversion,
 * channel mapping and remixing, gain, dither, resampling, IIR and crossfeed filtering, sigma-delta
 * modulation, DSD-to-PCM filtering, convolution, crossfades and mel-spectrogram generation. Two
 * calling styles appear. Stateless transforms take raw pointers or managed arrays. Stateful
 * processors are reached through an IntPtr handle: a create call returns it, the matching process
 * calls take it, and the matching destroy call releases it. The garbage collector does not track
 * these handles, so every create needs its own destroy.
 */
using System.Runtime.InteropServices;

namespace Zalsabex.Audio
{
	/// <summary>
	/// Native audio interop
	/// </summary>
	public static class AudioStreamNative
	{
		/// <summary>
		/// Every declaration binds to this one native library, so all export names below must exist
		/// in that single binary; the runtime builds platform-specific file names from it when
		/// probing.
		/// </summary>
		private const string DLL = "roonmedia";

		/// <summary>
		/// Every entry point uses Cdecl, which must match how the native exports are compiled; a
		/// mismatch on 32-bit x86 leaves the stack unbalanced. Pointer parameters need the caller
		/// to pin its buffers (for example with fixed) for the whole call, because the runtime does
		/// not pin memory behind a raw pointer.
		/// </summary>
		[DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
		public static unsafe extern void zalsabex_dsp_unpack_to_double(byte* in_buf, double* out_buf, int bits_per_sample, int chnanels, int nsamples);

		/// <summary>
		/// No length accompanies the mapping array, so its element count is only implied by the
		/// channel counts passed alongside it.
		/// </summary>
		[DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
		public static unsafe extern void zalsabex_dsp_chmap(byte* in_buf, byte* out_buf, int nsamples, int bits_per_sample, int input_chnanels, int output_channels, int[] mapping);

		[DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
		public static unsafe extern void zalsabex_dsp_chmap_double(double* in_buf, double* out_buf, int nsamples, int input_chnanels, int output_channels, int[] mapping);

		[DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
		public static unsafe extern void zalsabex_dsp_repack(byte* in_buf, byte* out_buf, int nsamples, int channels, int input_bits_per_sample, int output_bits_per_sample);

		/// <summary>
		/// dither_type is a plain int; the Dither enum has int as its underlying type, so a value
		/// such as Dither.None | Dither.FORCE_FLAG casts directly to it.
		/// </summary>
		[DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
		public static unsafe extern void zalsabex_dsp_truncate_dither(byte* in_buf, byte* out_buf, int nsamples, int channels,
																  int input_bits_per_sample, int output_bits_per_sample, int dither_type);

		/// <summary>
		/// Unlike the byte-input variant, this takes double input and reports a clip count through
		/// an out int, which the runtime marshals as a pointer to a caller-owned int.
		/// </summary>
		[DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
		public static unsafe extern void zalsabex_dsp_truncate_dither_double(double* in_buf, byte* out_buf, int nsamples, int channels,
																	     int output_bits_per_sample, int dither_type, out int out_clip_count);

		[DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
		public static unsafe extern void zalsabex_dsp_gain64(double* in_buf, double* out_buf, int nsamples, int channels, double gain);

		/// <summary>
		/// [In, Out] requests marshalling in both directions, so any values the native code writes
		/// into the gain array are visible to the caller after return.
		/// </summary>
		[DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
		public static unsafe extern void zalsabex_dsp_channel_gain64(double* in_buf, double* out_buf, int nsamples, int channels, [In, Out] double[] gain);

		[DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
		public static extern System.IntPtr zalsabex_polyphase_create(int input_rate, int output_rate, int channels, [In] double[] coefs, int coef_count);

		/// <summary>
		/// Sample counts travel separately from the managed arrays, so the counts, not the array
		/// lengths, bound what native code reads and writes; both arrays must be at least that
		/// large.
		/// </summary>
		[DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
		public static extern int zalsabex_polyphase_convert(System.IntPtr self, [In] double[] input, [Out] double[] output, int input_samples, int output_samples);

		[DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
		public static extern int zalsabex_polyphase_needed_out_count(System.IntPtr self, int inCount);

		[DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
		public static extern void zalsabex_polyphase_destroy(System.IntPtr self);

		[DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
		public static unsafe extern void zalsabex_dsp_remix_double(double* in_buf, double* out_buf, int nsamples, int input_channels, int output_channels, int spec_count, [In] RemixSpec[] specs);

		/// <summary>
		/// The handle is created for a fixed channel count. zalsabex_iir_add_filter takes a channel
		/// index and five biquad coefficients (a1, a2, b0, b1, b2), the same five values IIR_SOS
		/// holds, with a0 absent.
		/// </summary>
		[DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
		public static extern System.IntPtr zalsabex_iir_create(int channels);

		[DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
		public static extern void zalsabex_iir_add_filter(System.IntPtr self, int channel, double a1, double a2, double b0, double b1, double b2);

		[DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
		public static unsafe extern void zalsabex_iir_process(System.IntPtr self, double* inp, double* outp, int input_samples);

		[DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
		public static extern void zalsabex_iir_destroy(System.IntPtr self);

		[DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
		public static unsafe extern void zalsabex_invert_phase_double(double* inp, double* outp, int channels, int nsamples, byte[] invert_channels);

		[DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
		public static unsafe extern void zalsabex_invert_phase(byte* inp, byte* outp, int channels, int bitspersample, int nsamples, byte[] invert_channels);

		// bs2b

		[DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
		public static extern System.IntPtr bs2b_open();

		[DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
		public static extern System.IntPtr bs2b_set_srate(System.IntPtr imp, int srate);

		[DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
		public static extern System.IntPtr bs2b_set_level(System.IntPtr imp, uint level);

		[DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
		public static extern void bs2b_close(System.IntPtr imp);

		/// <summary>
		/// No separate output pointer is declared, so any result can only be written back through
		/// sample.
		/// </summary>
		[DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
		public static unsafe extern void bs2b_cross_feed_d(System.IntPtr imp, double* sample, int n);

		[DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
		public static extern System.IntPtr zalsabex_sdm_create(int sample_rate, int algorithm, int channels, double gain);

		/// <summary>
		/// Both overloads bind the same native entry point and differ only in the fifth argument.
		/// One takes an out int that receives the clip count; the other takes a raw IntPtr the
		/// caller supplies directly, such as IntPtr.Zero.
		/// </summary>
		[DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
		public static extern void zalsabex_sdm_convert(System.IntPtr self, [In] double[] input, [Out]byte[] output, int input_samples, out int clip_count);

		[DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
		public static extern void zalsabex_sdm_convert(System.IntPtr self, [In] double[] input, [Out]byte[] output, int input_samples, System.IntPtr set_to_zero);

		[DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
		public static extern void zalsabex_sdm_destroy(System.IntPtr self);

		// parallel conv

		[DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
		public static extern System.IntPtr zalsabex_convolution_create(double[] impulse_response, int impulse_samples);

		[DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
		public static extern int zalsabex_convolution_get_block_size(System.IntPtr self);

		[DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
		public static unsafe extern int zalsabex_convolution_convert(System.IntPtr self, double* input, double* output, int input_samples);

		[DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
		public static extern void zalsabex_convolution_destroy(System.IntPtr self);

		// dsd to pcm

		[DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
		public static extern System.IntPtr zalsabex_dsd_lpf_create(int sample_rate, int channels);

		[DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
		public static extern void zalsabex_dsd_lpf_convert(System.IntPtr self, [In] byte[] input, [Out] double[] output, double extragain, int input_samples);

		[DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
		public static extern void zalsabex_dsd_lpf_destroy(System.IntPtr self);

		[DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
		public static unsafe extern void zalsabex_dsp_crossfade(double* fadein_ptr, double* fadeout_ptr, double* out_ptr, int channels, int nsamples, double howmuch, double howmuch_per_sample);

		[DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
		public static unsafe extern void zalsabex_dsp_fadeout(double* fadeout_ptr, double* out_ptr, int channels, int nsamples, double howmuch, double howmuch_per_sample);

		// parallel conv

		[DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
		public static unsafe extern void zalsabex_convolution_zero_buf(double* pathbuf, int count);

		[DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
		public static unsafe extern void zalsabex_convolution_accum_path(double* pathbuf, double* interleavedbuf, int count, int channels, int ch, double scale);

		[DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
		public static unsafe extern void zalsabex_convolution_accum_interleaved(double* interleavedbuf, double* pathbuf, int offset, int count, int channels, int ch, double scale);

		// mel

		[DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
		public static extern System.IntPtr zalsabex_mel_create(int sample_rate, int nfft, int nmels, int maxfreq);

		[DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
		public static extern void zalsabex_mel_push(System.IntPtr self, double[] inp, int input_samples);

		[DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
		public static extern void zalsabex_mel_reset(System.IntPtr self);

		/// <summary>
		/// zalsabex_mel_generate_double passes no length with output, so the caller must allocate
		/// it large enough beforehand. The slice and mel counts reported here are the only sizes
		/// this interface exposes.
		/// </summary>
		[DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
		public static extern void zalsabex_mel_size(System.IntPtr self, out int out_n_slices, out int out_n_mels);

		[DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
		public static extern void zalsabex_mel_generate_double(System.IntPtr self, [Out]double[] output);

		/// <summary>
		/// As with the other create/destroy pairs, the handle must not be passed to any mel call
		/// after this one.
		/// </summary>
		[DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
		public static extern void zalsabex_mel_destroy(System.IntPtr self);

	}

}
