/*
 * Carries one track with its audio details in settable properties: format, sample rate, bit depth,
 * channel count, bitrate and three flags.
 */
using Zalsabex.Broker.Api;

namespace Zalsabex.Broker.Music
{
    /// <summary>
    /// Parameter set for track quality operations.
    /// </summary>
    public sealed class TrackQualityParameter
    {
		public TrackLite Track { get; set; }
		public string FileFormat { get; set; }
		/// <summary>
		/// These three can stay null when unset, while Bitrate falls back to zero.
		/// </summary>
		public int? SampleRate { get; set; }
		public int? BitsPerSample { get; set; }
		public int? Channels { get; set; }
		public int Bitrate { get; set; }
		public bool IsMQA { get; set; }
		public bool IsLibrary { get; set; }
		public bool IsService { get; set; }
    }
}
