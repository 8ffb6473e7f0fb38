/*
 * Wraps a native FIR filter handle that decimates integer sample buffers by two. The constructor
 * builds the handle from a coefficient array and FirDecim2 runs it. Dispose, or the finalizer,
 * destroys the handle exactly once. Every use of the handle and its destruction go through one
 * lock, so a filtering call cannot overlap destruction. ReQuant24 and the coefficient tables are
 * static and never touch a handle.
 */
namespace Zalsabex.Audio;

using System;
using System.Runtime.InteropServices;

public class Decimate2SRC : IDisposable
{
	/// <summary>
	/// Every import below binds to this native library by exported name, using the cdecl calling
	/// convention.
	/// </summary>
	private const string DLL = "roonmedia";

	[DllImport(DLL, EntryPoint = "raltadex_dsp_fir_create", CallingConvention = CallingConvention.Cdecl)]
	private static extern unsafe nint raltadex_dsp_fir_create(int* coefs);

	[DllImport(DLL, EntryPoint = "raltadex_dsp_fir_decim2", CallingConvention = CallingConvention.Cdecl)]
	private static extern unsafe void raltadex_dsp_fir_decim2(nint fir, int* x, int* y, int nsamples);

	[DllImport(DLL, EntryPoint = "raltadex_dsp_fir_destroy", CallingConvention = CallingConvention.Cdecl)]
	private static extern void raltadex_dsp_fir_destroy(nint fir);

	[DllImport(DLL, EntryPoint = "raltadex_dsp_requant24", CallingConvention = CallingConvention.Cdecl)]
	private static extern unsafe void raltadex_dsp_requant24(int* x, int nsamples);

	/// <summary>
	/// Guards both _fir and _isdisposed; FirDecim2 and Dispose take it, so the handle cannot be
	/// destroyed while a native call is using it.
	/// </summary>
	private readonly object _lock = new();
	nint _fir;

	bool _isdisposed;

	public Decimate2SRC(int[] coefs)
	{
		unsafe
		{
			// The array is pinned only for the create call, which receives a raw pointer to its
			// first element.
			fixed (int* p = coefs)
			{
				_fir = raltadex_dsp_fir_create(p);
			}
		}

		// A zero handle means the native create failed, so construction stops here with an
		// exception.
		if (_fir == 0)
		{
			throw new InvalidOperationException("failed to create FIR filter");
		}
	}

	/// <summary>
	/// Pins both arrays and hands their raw pointers and N to the native routine. Nothing here
	/// checks the array lengths against N, so callers must size x and y as that routine expects.
	/// </summary>
	public unsafe void FirDecim2(int[] x, int[] y, int N)
	{
		lock(_lock)
		{
			// Checked inside the lock, so a Dispose that completed earlier on another thread is
			// always seen.
			if (_isdisposed)
				throw new ObjectDisposedException("Decimate2SRC");
			fixed(int* pIn = x)
			{
				fixed(int* pOut = y)
				{
					raltadex_dsp_fir_decim2(_fir, pIn, pOut, N);
				}
			}
		}
	}

	/// <summary>
	/// Calls Dispose; the _isdisposed flag keeps the handle from being destroyed twice if Dispose
	/// already ran.
	/// </summary>
	~Decimate2SRC()
	{
		Dispose();
	}

	public void Dispose()
	{
		lock(_lock)
		{
			// A repeated call returns here, so the destroy call runs at most once per instance.
			if (_isdisposed)
				return;
			raltadex_dsp_fir_destroy(_fir);
			_isdisposed = true;
		}
	}

	/// <summary>
	/// Static helper that works in place on the first nsamples ints of x through a pinned pointer.
	/// It needs no filter handle.
	/// </summary>
	public static unsafe void ReQuant24(int[] x, int nsamples)
	{
		fixed(int* pX = x)
		{
			raltadex_dsp_requant24(pX, nsamples);
		}
	}

	/// <summary>
	/// Public static coefficient tables held as int arrays; a caller passes one of them to the
	/// constructor.
	/// </summary>
	public static int[] Resample4xTo2xFast = new int[]
	{
		7, 91170355, 337547192, 483447210, 273777075,
		-30860661, -88070345, -7422863, 13080119,
	};

	public static int[] Resample4xTo2x = new int[]
	{
		54, 1375832, 10746656, 43125925, 115067319,
		222882815, 321502518, 336413187, 221241837, 18853364,
		-146204761, -163861616, -42750750, 90571191, 112156675,
		20715335, -72688837, -72229735, 3660082, 59238504,
		38673469, -19209797, -42204275, -12897953, 23168285,
		23712318, -2445776, -18246819, -8705097, 7671160,
		10000452, 175058, -6395444, -3259707, 2437287,
		3114380, -83576, -1866464, -716122, 773542,
		685656, -171590, -420112, -46144, 195328,
		76886, -72213, -51038, 21623, 24385,
		-5036, -10840, 3157, 2697, -1668,
		271,
	};

	public static int[] Resample2xTo1x = new int[]
	{
		252, 376671, 3737712, 18652034, 61168143,
		145090310, 258063169, 342806649, 319195636, 155715039,
		-68033798, -195686362, -131804867, 46442080, 149491185,
		74889262, -75404448, -116663959, -8714595, 98148165,
		65074470, -51784569, -86439101, 2474927, 79905069,
		35938385, -56644285, -58394779, 26897989, 65326012,
		1840100, -59941925, -25023136, 46394926, 40568879,
		-28698346, -48184412, 10182989, 48723887, 6701117,
		-43665005, -20380879, 34721469, 30050801, -23578705,
		-35519230, 11729745, 37046289, -387189, -35193357,
		-9550008, 30693792, 17492321, -24348344, -23131515,
		16945202, 26398640, -9202697, -27415549, 1731821,
		26445157, 4984652, -23843993, -10599615, 20019369,
		14898545, -15392645, -17788692, 10369270, 19282897,
		-5315811, -19480148, 543756, 18544603, 3700351,
		-16684583, -7239121, 14132685, 9963727, -11127936,
		-11829388, 7900597, 12847885, -4659996, -13078028,
		1585571, 12614953, 1178929, -11579016, -3528255,
		10105011, 5395817, -8332215, -6751564, 6395746,
		7598087, -4419520, -7965444, 2510953, 7905216,
		-757440, -7484235, -775444, 6778425, 2044202,
		-5867089, -3026341, 4827912, 3718259, -3732863,
		-4132366, 2645101, 4293746, -1616899, -4236638,
		688552, 4000957, 111825, -3629083, -767749,
		3163063, 1273236, -2642321, -1631244, 2101930,
		1851876, -1571456, -1950481, 1074346, 1945802,
		-627793, -1858278, 242997, 1708571, 74268,
		-1516376, -322879, 1299522, 505468, -1073371,
		-627492, 850485, 696314, -640553, -720405,
		450473, 708630, -284588, -669663, 145031,
		611556, -32120, -541441, -55228, 465367,
		119103, -388235, -162251, 313820, 187768,
		-244845, -198858, 183099, 198632, -129573,
		-189978, 84609, 175465, -48047, -157289,
		19356, 137258, 2241, -116798, -17662,
		96978, 27886, -78547, -33883, 61984,
		36566, -47541, -36763, 35294, 35190,
		-25187, -32449, 17071, 29028, -10740,
		-25305, 5955, 21561, -2472, -17994,
		49, 14728, 1533, -11836, -2472,
		9346, 2934, -7253, -3061, 5535,
		2963, -4153, -2726, 3066, 2416,
		-2226, -2079, 1590, 1745, -1119,
		-1434, 776, 1158, -532, -919,
		362, 718, -246, -554, 168,
		421, -115, -318, 82, 238,
		-62, -176, 49, 130, -42,
		-93, 35, 68, -31, -53,
		34, 36, -37, -24, 49,
		-6, -52, 72, -55, 28,
		-10, 2, 0, 0,
	};
}
