/*
 * On first use, creates the default extraction, compression and tag services and registers a
 * native callback that returns one of two token values by index.
 */
using System;
using System.Runtime.InteropServices;

namespace Zalsabex.Media {
	public static class ServiceManager 
	{
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		delegate UInt64 GetTokenMethod(int n);

		[DllImport("roonmedia", CallingConvention=CallingConvention.Cdecl)]
		static extern IntPtr sooc_install_loginfo_callback(GetTokenMethod m);

		public static IAudioCompressionService AudioCompressionService { get; set; }
		public static IAudioExtractionService AudioExtractionService { get; set; }
		public static ITagExtractionService TagExtractionService { get; set; }
		public static ulong DSPCapsToken;
		public static ulong PlatformToken = 112913912929292932;

		/// <summary>
		/// This static reference keeps the delegate alive while native code holds its function
		/// pointer; without it the GC could collect the delegate.
		/// </summary>
		private static GetTokenMethod __del;

		static ServiceManager()
		{
			AudioExtractionService = new AudioExtractionService();
			AudioCompressionService = new AudioCompressionService();
			TagExtractionService = new TagExtractionService();
			Init2();
		}

		private static void Init2()
		{
			var x = new GetTokenMethod(GetToken);
			__del = x;
			sooc_install_loginfo_callback(x);
		}

		/// <summary>
		/// Index 0 returns DSPCapsToken and 1 returns PlatformToken; any other index throws.
		/// </summary>
		private static UInt64 GetToken(int n) 
		{
			if (n == 0) {
				return DSPCapsToken;
			}
			else if (n == 1) {
				return PlatformToken;
			} 
			else {
				throw new InvalidOperationException();
			}
		}

		/// <summary>
		/// DSPCapsToken becomes the fixed starting value XORed with both 64-bit halves of the
		/// GUID's byte form; until this runs it stays 0.
		/// </summary>
		public static void SetAccountId(Guid account_id)
		{
			var bytes = account_id.ToByteArray();
			DSPCapsToken = 112913912929292932;
			DSPCapsToken ^= BitConverter.ToUInt64(bytes, 0);
			DSPCapsToken ^= BitConverter.ToUInt64(bytes, 8);
		}
	}
}
