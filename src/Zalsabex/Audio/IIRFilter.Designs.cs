/*
 * Computes biquad coefficient sets (IIR_SOS) from a frequency Fc, sample rate Fs, Q and, for
 * shelving and peaking forms, a dB gain. It assembles Butterworth low- and high-pass filters of
 * order 1 to 6 as cascades of those sections in an IIRFilterSpec. Every design divides through by
 * its leading denominator term, so each section keeps only A1, A2, B0, B1 and B2, forming H(z) =
 * (B0 + B1 z⁻¹ + B2 z⁻²)/(1 + A1 z⁻¹ + A2 z⁻²). The Butterworth sections use tan-based bilinear
 * formulas; the other designs use sin and cos.
 */
using System;

namespace Zalsabex.Audio
{
public static class IIRFilter
{
	// LowPass1stOrder
	// Description : 1st order low pass Butterworth.
	public static IIR_SOS LowPass1stOrder(double Fc, double Fs)
	{
		double 
			a0, a1,
			b0, b1, b2;

		// wc = tan(π·Fc/Fs) is the prewarped cutoff. It grows without bound as Fc nears Fs/2, so
		// Fc must stay below half the sample rate. Example: Fc = 1000, Fs = 48000 gives wc ≈
		// 0.06554.
		double wc = Math.Tan(Math.PI * Fc / Fs);

		// Here b0 is the normaliser 1/(1 + wc), not a tap; both feedforward taps take wc·b0.
		// Continuing the example, B0 = B1 ≈ 0.06151 and A1 ≈ −0.87698, so the DC gain (B0 + B1)/(1
		// + A1) is exactly 1.
		b0 = 1.0 / (1.0 + wc);
		b1 = wc * b0;
		b2 = 0.0f;
		var B0 = b1;
		var B1 = b1;
		var B2 = b2;
		a0 = 1;
		a1 = (wc - 1.0f) * b0;
		var A1 = a1;
		// First-order sections leave B2 at zero, and A2 at an int 0 that is widened to double.
		var A2 = 0;

		return new IIR_SOS { A1 = A1, A2 = A2, B0 = B0, B1 = B1, B2 = B2 };
	}

	// LowPass2ndOrder_B
	// Description : 2nd order low pass with Biquad Cook
	public static IIR_SOS LowPass2ndOrder_B(double Fc, double Fs, double Q)
	{
		double w0 = 2.0 * Math.PI * Fc / Fs;
		// Works from ω0 = 2π·Fc/Fs using sin and cos rather than tan, then divides every term by
		// A0 = 1 + alpha.
		double alpha = Math.Sin(w0) / (2 * Q);
		double B0 = (1.0f - Math.Cos(w0)) / 2.0f;
		double B1 = 1.0f - Math.Cos(w0);
		double B2 = (1.0f - Math.Cos(w0)) / 2.0f;
		double A0 = 1.0f + alpha;
		double A1 = -2.0f * Math.Cos(w0);
		double A2 = 1.0f - alpha;

		// normalize
		double A1_n = (A1 / A0);
		double A2_n = (A2 / A0);

		double B0_n = (B0 / A0);
		double B1_n = (B1 / A0);
		double B2_n = (B2 / A0);

		return new IIR_SOS { A1 = A1_n, A2 = A2_n, B0 = B0_n, B1 = B1_n, B2 = B2_n };
	}


	// LowPass2ndOrder
	// Description : 2nd order low pass butterworth.
	public static IIR_SOS LowPass2ndOrder(double Fc, double Fs, double Q)
	{
		double
			a0, a1, a2,
			b0, b1, b2;

		double wc = Math.Tan(Math.PI * Fc / Fs);
		double wc2 = Math.Pow(wc, 2);

		// a0 is again a normaliser. The 1:2:1 numerator puts a double zero at Nyquist, and
		// B0+B1+B2 = 4·a0·wc² equals 1 + A1 + A2, giving unity gain at DC.
		a0 = 1.0f / (wc2 + wc / Q + 1.0f);
		b0 = a0 * wc2;
		b1 = 2.0f * b0;
		b2 = b0;
		var B0 = b0;
		var B1 = b1;
		var B2 = b2;
		a1 = 2.0f * a0 * (wc2 - 1.0f);
		a2 = a0 * (wc2 - wc / Q + 1.0f);
		var A1 = a1;
		var A2 = a2;

		return new IIR_SOS { A1 = A1, A2 = A2, B0 = B0, B1 = B1, B2 = B2 };
	}

	// HighPass1stOrder
	// Description : 1st order high pass Butterworth.
	public static IIR_SOS HighPass1stOrder(double Fc, double Fs)
	{
		double
			a0, a1,
			b0, b1, b2;

		double wc = Math.Tan(Math.PI * Fc / Fs);

		b0 = 1.0 / (1.0 + wc);
		// B1 = −B0 places the zero at z = 1, so constant input is blocked.
		b1 = -b0;
		b2 = 0.0f;
		var B0 = b0;
		var B1 = b1;
		var B2 = b2;
		a0 = 1;
		a1 = b0 * (wc - 1.0f);
		var A1 = a1;
		var A2 = 0;

		return new IIR_SOS { A1 = A1, A2 = A2, B0 = B0, B1 = B1, B2 = B2 };
	}

	// HighPass2ndOrder
	// Description : 2nd order high pass butterworth.
	public static IIR_SOS HighPass2ndOrder(double Fc, double Fs, double Q)
	{
		double
			a0, a1, a2,
			b0, b1, b2;

		double wc = Math.Tan(Math.PI * Fc / Fs);
		double wc2 = Math.Pow(wc, 2);

		a0 = 1.0 / (wc2 + wc / Q + 1.0f);
		b0 = a0;
		// The 1:−2:1 numerator puts a double zero at DC.
		b1 = -2.0f * a0;
		b2 = b0;
		var B0 = b0;
		var B1 = b1;
		var B2 = b2;
		a1 = 2.0f * a0 * (wc2 - 1.0f);
		a2 = a0 * (wc2 - wc / Q + 1.0f);
		var A1 = a1;
		var A2 = a2;

		return new IIR_SOS { A1 = A1, A2 = A2, B0 = B0, B1 = B1, B2 = B2 };
	}

	// LowShelf
	// Description : Low Shelf
	public static IIR_SOS LowShelf(double Fc, double Fs, double Q, double dBgain)
	{
		// H(s) = A * (s^2 + (sqrt(A)/Q)*s + A)/(As^2 + (sqrt(A)/Q)s + 1)

		double
			a0, a1,
			b0, b1, b2;

		// In both shelves wc2 holds alpha = sin(ω0)/(2Q), not wc squared. G = 10^(dBgain/40) is
		// the square root of the linear gain, so +6 dB gives G ≈ 1.413.
		double wc = 2.0 * Math.PI * Fc / Fs;
		double wc2 = Math.Sin(wc) / (2.0 * Q);
		double G = Math.Pow(10.0, dBgain / 40.0);

		b0 = G * (G + 1.0f - (G - 1.0f) * Math.Cos(wc) + 2.0f * Math.Sqrt(G) * wc2);
		b1 = 2.0f * G * (G - 1.0f - (G + 1.0f) * Math.Cos(wc));
		b2 = G * (G + 1.0f - (G - 1.0f) * Math.Cos(wc) - 2.0f * Math.Sqrt(G) * wc2);
		var B0 = b0;
		var B1 = b1;
		var B2 = b2;
		a0 = G + 1.0f + (G - 1.0f) * Math.Cos(wc) + 2.0f * Math.Sqrt(G) * wc2;
		a1 = -2.0f * (G - 1.0f + (G + 1.0f) * Math.Cos(wc));
		var A1 = a1;
		var A2 = G + 1 + (G - 1) * Math.Cos(wc) - 2 * Math.Sqrt(G) * wc2;

		// normalize
		double A1_n = (A1 / a0);
		double A2_n = (A2 / a0);

		double B0_n = (B0 / a0);
		double B1_n = (B1 / a0);
		double B2_n = (B2 / a0);

		return new IIR_SOS { A1 = A1_n, A2 = A2_n, B0 = B0_n, B1 = B1_n, B2 = B2_n };
	}

	// HighShelf
	// Description : High Shelf
	public static IIR_SOS HighShelf(double Fc, double Fs, double Q, double dBgain)
	{
		// H(s) = A * (As^2 + (sqrt(A)/Q)*s + 1)/(s^2 + (sqrt(A)/Q)s + A)

		double
			a0, a1,
			b0, b1, b2;

		double wc = 2.0 * Math.PI * Fc / Fs;
		double wc2 = Math.Sin(wc) / (2.0 * Q);
		double G = Math.Pow(10.0, dBgain / 40.0);

		b0 = G * (G + 1.0f + (G - 1.0f) * Math.Cos(wc) + 2.0f * Math.Sqrt(G) * wc2);
		b1 = -2.0f * G * (G - 1.0f + (G + 1.0f) * Math.Cos(wc));
		b2 = G * (G + 1.0f + (G - 1.0f) * Math.Cos(wc) - 2.0f * Math.Sqrt(G) * wc2);
		var B0 = b0;
		var B1 = b1;
		var B2 = b2;
		a0 = G + 1.0f - (G - 1.0f) * Math.Cos(wc) + 2.0f * Math.Sqrt(G) * wc2;
		a1 = 2.0f * (G - 1.0f - (G + 1.0f) * Math.Cos(wc));
		var A1 = a1;
		var A2 = (G + 1.0f - (G - 1.0f) * Math.Cos(wc) - 2.0f * Math.Sqrt(G) * wc2);

		// normalize
		double A1_n = (A1 / a0);
		double A2_n = (A2 / a0);

		double B0_n = (B0 / a0);
		double B1_n = (B1 / a0);
		double B2_n = (B2 / a0);

		return new IIR_SOS { A1 = A1_n, A2 = A2_n, B0 = B0_n, B1 = B1_n, B2 = B2_n };
	}

	// BandPass
	// Description : BandPass A.
	public static IIR_SOS BandPass(double Fc, double Fs, double Q)
	{
		double
			a0, a1, a2,
			b0, b1, b2;

		// alpha=sin(w0)/(2*Q)
		// b0 = alpha
		// b1 = 0
		// b2 = -alpha
		// a0 = 1+alpha
		// a1 = -2*cos(w0)
		// a2 = 1 - alpha

		double wc = 2.0 * Math.PI * Fc / Fs;
		// b1 is zero, so the numerator alpha(1 − z⁻²) has zeros at DC and Nyquist, and the peak at
		// Fc is 0 dB.
		double alpha = Math.Sin(wc) / (2.0 * Q);
		b0 = alpha;
		b1 = 0.0f;
		b2 = -alpha;
		a0 = 1.0f + alpha;
		a1 = -2.0f * Math.Cos(wc);
		a2 = 1.0f - alpha;

		// normalize
		double A1 = (a1 / a0);
		double A2 = (a2 / a0);

		double B0 = (b0 / a0);
		double B1 = (b1 / a0);
		double B2 = (b2 / a0);

		return new IIR_SOS { A1 = A1, A2 = A2, B0 = B0, B1 = B1, B2 = B2 };
	}

	// BandStop
	// Description : BandStop
	public static IIR_SOS BandStop(double Fc, double Fs, double Q)
	{
		double
			a0, a1, a2,
			b0, b1, b2;

		double wc = 2.0 * Math.PI * Fc / Fs;
		double alpha = Math.Sin(wc) / (2.0 * Q);
		// The numerator 1 − 2cos(ω0)z⁻¹ + z⁻² has its zeros on the unit circle at ±ω0, so the
		// response is nulled exactly at Fc.
		b0 = 1.0f;
		b1 = -2.0f * Math.Cos(wc);
		b2 = 1.0f;
		a0 = 1.0f + alpha;
		a1 = -2.0f * Math.Cos(wc);
		a2 = 1.0f - alpha;

		// normalize
		double A1 = (a1 / a0);
		double A2 = (a2 / a0);

		double B0 = (b0 / a0);
		double B1 = (b1 / a0);
		double B2 = (b2 / a0);

		return new IIR_SOS { A1 = A1, A2 = A2, B0 = B0, B1 = B1, B2 = B2 };
	}

	// EqualizeFrequency
	// Description : A bi-quad equalization filter.
	public static IIR_SOS EqualizeFrequency(double Fc, double Fs, double Q, double dBgain)
	{
		// all values at F = Fc, gain of 0dB at all other frequencies

		double
			a0, a1, a2,
			b0, b1, b2;

		// The amplitude at Fc is A². With +6 dB, A ≈ 1.413 and the gain at Fc is about 1.995; with
		// dBgain = 0, numerator equals denominator and the section passes signal unchanged.
		double A = Math.Pow(10.0, dBgain / 40.0);
		double wc = 2.0 * Math.PI * Fc / Fs;
		double alpha = Math.Sin(wc) / (2.0 * Q);
		b0 = 1.0f + (alpha * A);
		b1 = -2.0f * Math.Cos(wc);
		b2 = 1.0f - (alpha * A);
		a0 = 1.0f + (alpha / A);
		a1 = -2.0f * Math.Cos(wc);
		a2 = 1.0f - (alpha / A);

		// normalize
		double A1 = (a1 / a0);
		double A2 = (a2 / a0);

		double B0 = (b0 / a0);
		double B1 = (b1 / a0);
		double B2 = (b2 / a0);

		return new IIR_SOS { A1 = A1, A2 = A2, B0 = B0, B1 = B1, B2 = B2 };
	}



	public static IIRFilterSpec ButterworthLowPass(double Fc, double Fs, int order)
	{
		var ret = new IIRFilterSpec();
		// The Q values per order are the usual Butterworth section Qs rounded to two places (order
		// 4 uses 0.54 and 1.31), and odd orders add one first-order section. All sections share Fc
		// and Fs, and any order outside 1–6 throws ArgumentException.
		switch (order)
		{
		case 1: ret.SecondOrderSections.Add(LowPass1stOrder(Fc, Fs)); break;
		case 2: ret.SecondOrderSections.Add(LowPass2ndOrder(Fc, Fs, 0.71)); break;
		case 3: ret.SecondOrderSections.Add(LowPass1stOrder(Fc, Fs));
			    ret.SecondOrderSections.Add(LowPass2ndOrder(Fc, Fs, 1.0)); break;
		case 4: ret.SecondOrderSections.Add(LowPass2ndOrder(Fc, Fs, 0.54));
			    ret.SecondOrderSections.Add(LowPass2ndOrder(Fc, Fs, 1.31)); break;
		case 5: ret.SecondOrderSections.Add(LowPass1stOrder(Fc, Fs));
				ret.SecondOrderSections.Add(LowPass2ndOrder(Fc, Fs, 0.62));
				ret.SecondOrderSections.Add(LowPass2ndOrder(Fc, Fs, 1.62));
				break;
		case 6: ret.SecondOrderSections.Add(LowPass2ndOrder(Fc, Fs, 0.52));
				ret.SecondOrderSections.Add(LowPass2ndOrder(Fc, Fs, 0.71));
				ret.SecondOrderSections.Add(LowPass2ndOrder(Fc, Fs, 1.93));
				break;
		default:
			throw new ArgumentException("invalid order: " + order);
		}
		return ret;
	}

	public static IIRFilterSpec ButterworthHighPass(double Fc, double Fs, int order)
	{
		var ret = new IIRFilterSpec();
		// Mirrors ButterworthLowPass section for section, using the high-pass designs and the same
		// Q table.
		switch (order)
		{
		case 1: ret.SecondOrderSections.Add(HighPass1stOrder(Fc, Fs)); break;
		case 2: ret.SecondOrderSections.Add(HighPass2ndOrder(Fc, Fs, 0.71)); break;
		case 3: ret.SecondOrderSections.Add(HighPass1stOrder(Fc, Fs));
			    ret.SecondOrderSections.Add(HighPass2ndOrder(Fc, Fs, 1.0)); break;
		case 4: ret.SecondOrderSections.Add(HighPass2ndOrder(Fc, Fs, 0.54));
			    ret.SecondOrderSections.Add(HighPass2ndOrder(Fc, Fs, 1.31)); break;
		case 5: ret.SecondOrderSections.Add(HighPass1stOrder(Fc, Fs));
				ret.SecondOrderSections.Add(HighPass2ndOrder(Fc, Fs, 0.62));
				ret.SecondOrderSections.Add(HighPass2ndOrder(Fc, Fs, 1.62));
				break;
		case 6: ret.SecondOrderSections.Add(HighPass2ndOrder(Fc, Fs, 0.52));
				ret.SecondOrderSections.Add(HighPass2ndOrder(Fc, Fs, 0.71));
				ret.SecondOrderSections.Add(HighPass2ndOrder(Fc, Fs, 1.93));
				break;
		default:
			throw new ArgumentException("invalid order: " + order);
		}
		return ret;
	}
	
}

}
