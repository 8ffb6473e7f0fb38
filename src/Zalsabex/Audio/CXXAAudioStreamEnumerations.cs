/*
 * Groups constants and enums used around the native audio layer: DSD sample rates, modulator and
 * DSD-to-PCM algorithm choices, stream subtypes, and a bit-flag channel layout.
 */
namespace Zalsabex.Audio
{
	public static class SampleRate
	{
		/// <summary>
		/// Each DSD rate is a multiple of 44100; for example, 44100 × 64 = 2,822,400 Hz. Even
		/// DSD512 (22,579,200) fits easily in int.
		/// </summary>
		public const int DSD64 = 44100 * 64;
		public const int DSD128 = 44100 * 128;
		public const int DSD256 = 44100 * 256;
		public const int DSD512 = 44100 * 512;
	}

	public enum SDMAlgorithm
	{
		/// <summary>
		/// Members start at 1, so default(SDMAlgorithm), which is 0, names no member.
		/// </summary>
		Order5 = 1,
		Order7 = 2,
		ClansOrder5 = 3,
		ClansOrder7 = 4,
	}

	public enum DsdToPcmAlgorithm
	{
		MultistageInteger,
		MultistageSingle,
		MultistageDouble,
		DirectSingle,
		DirectDouble,
	}

	public enum StreamSubtype
	{
		MQA,
		MQA_Core,
	}

	[System.Flags]
	public enum StreamChannelLayout : uint
	{
		Unknown = 0,
		L = 0x00000001,
		R = 0x00000002,
		C = 0x00000004,
		LFE = 0x00000008,
		RL = 0x00000010,
		RR = 0x00000020,
		SL = 0x00000040,
		SR = 0x00000080,
		SC = 0x00000100,
		Discrete_0 = 0x00000001,
		Discrete_1 = 0x00000002,
		Discrete_2 = 0x00000004,
		Discrete_3 = 0x00000008,
		Discrete_4 = 0x00000010,
		Discrete_5 = 0x00000020,
		Discrete_6 = 0x00000040,
		Discrete_7 = 0x00000080,
		Discrete_8 = 0x00000100,
		Discrete_9 = 0x00000200,
		Discrete_10 = 0x00000400,
		Discrete_11 = 0x00000800,
		Discrete_12 = 0x00001000,
		Discrete_13 = 0x00002000,
		Discrete_14 = 0x00004000,
		Discrete_15 = 0x00008000,
		Discrete_16 = 0x00010000,
		Discrete_17 = 0x00020000,
		Discrete_18 = 0x00040000,
		Discrete_19 = 0x00080000,
		Discrete_20 = 0x00100000,
		Discrete_21 = 0x00200000,
		Discrete_22 = 0x00400000,
		Discrete_23 = 0x00800000,
		Discrete_24 = 0x01000000,
		Discrete_25 = 0x02000000,
		Discrete_26 = 0x04000000,
		Discrete_27 = 0x08000000,
		Discrete_28 = 0x10000000,
		Discrete_29 = 0x20000000,
		Discrete_30 = 0x40000000,
		Discrete_31 = 0x80000000,
		Mono = 0x00000004,
		Stereo = 0x00000003,
		CH_1_0 = 0x00000004,
		CH_2_0 = 0x00000003,
		CH_2_1 = 0x0000000b,
		CH_3_0 = 0x00000007,
		CH_3_1 = 0x0000000f,
		CH_QUAD = 0x000000c3,
		CH_4_1 = 0x000000cb,
		CH_5_0 = 0x000000c7,
		CH_5_1 = 0x000000cf,
		CH_6_0 = 0x000001c7,
		CH_6_1 = 0x000001cf,
		CH_7_0 = 0x000000f7,
		CH_7_1 = 0x000000ff,
		CH_4_0 = 0x00000107,
		All = 0xFFFFFFFF,
	}
}
