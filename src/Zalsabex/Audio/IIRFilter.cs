/*
 * Computes biquad coefficients for common audio filters. Each is returned as one IIR_SOS
 * normalized so the leading denominator term is 1, read as H(z) = (B0 + B1·z⁻¹ + B2·z⁻²)/(1 +
 * A1·z⁻¹ + A2·z⁻²). The first- and second-order low- and high-pass filters use the bilinear
 * transform with the prewarped tangent tan(π·Fc/Fs). The _B low-pass, shelf, band and peaking
 * filters use w0 = 2π·Fc/Fs and alpha = sin(w0)/(2Q). The Butterworth builders cascade several of
 * these sections into one IIRFilterSpec.
 */
using System;

namespace Zalsabex.Audio
{
	public static class IIRFilter
	{
		/// <summary>
		/// Here b0 is the 1/(1+T) normalizer, and both numerator taps are T/(1+T). For Fc = Fs/4, T
		/// = 1, so B0 = B1 = 0.5 and A1 = 0: a plain two-sample average with unity gain at DC.
		/// </summary>
		public static IIR_SOS LowPass1stOrder(double Fc, double Fs)
		{
			double T = System.Math.Tan(System.Math.PI * Fc / Fs);
			double b0 = (double)(1.0 / (1.0 + T));
			double a1 = (double)(b0 * (T - 1));
			double b1 = (double)(T * b0);

			return new IIR_SOS() { A1 = a1, A2 = 0, B0 = b1, B1 = b1, B2 = 0 };
		}
		public static IIR_SOS LowPass2ndOrder_B(double Fc, double Fs, double Q)
		{
			// Fc: -3dB corner frequency
			// Fs: sample frequency

			double w0 = 2 * Math.PI * Fc / Fs;
			double alpha = Math.Sin(w0) / (2.0 * Q);

			// Before normalization the numerator taps are (1−cos w0)/2, 1−cos w0 and (1−cos w0)/2,
			// which gives zero gain at Nyquist; each tap is then divided by a0.
			double b0 = (1.0 - Math.Cos(w0)) / 2.0;
			double b1 = 1.0 - Math.Cos(w0);
			double b2 = (1.0 - Math.Cos(w0)) / 2.0;
			double a0 = 1 + alpha;
			double a1 = -2 * Math.Cos(w0);
			double a2 = 1 - alpha;

			// Normalized coefficients:
			//  http://en.wikipedia.org/wiki/Digital_biquad_filter
			double ai1 = a1 / a0;
			double ai2 = a2 / a0;
			double aib0 = b0 / a0;
			double aib1 = b1 / a0;
			double aib2 = b2 / a0;

			return new IIR_SOS() { A1 = ai1, A2 = ai2, B0 = aib0, B1 = aib1, B2 = aib2 };
		}

		public static IIR_SOS LowPass2ndOrder(double Fc, double Fs, double Q)
		{
			// Fc: -3dB corner frequency
			// Fs: sample frequency

			double alpha = System.Math.Tan(System.Math.PI * Fc / Fs);
			// Here alpha is the prewarped tangent, not the sine-based alpha of the _B variant. For
			// Fc = Fs/4 and Q = 0.71: alpha = 1, k ≈ 0.2934, the B taps are 0.2934, 0.5868 and
			// 0.2934, A1 = 0 and A2 ≈ 0.1736. The sum of the B taps over (1 + A1 + A2) is about 1,
			// so DC gain is unity.
			double t2 = System.Math.Pow(alpha, 2);

			// filter definitions
			double k = 1.0 / (t2 + (alpha / Q) + 1);
			double b0 = k * t2;
			double b1 = b0 * 2;
			double b2 = b0;
			double a1 = 2 * k * (t2 - 1);
			double a2 = k * (t2 - (alpha / Q) + 1);

			return new IIR_SOS()
			{ A1 = a1, A2 = a2, B0 = b0, B1 = b1, B2 = b2 };


		}
		public static IIR_SOS HighPass1stOrder(double Fc, double Fs)
		{
			// Fc: -3dB corner frequency
			// Fs: sample frequency

			double T = System.Math.Tan(System.Math.PI * Fc / Fs);
			// B1 = −B0 cancels at DC. At Nyquist the gain is (B0 − B1)/(1 − A1) = 2f/(1 − f(T−1))
			// = 1.
			double f = (double)(1.0 / (1.0 + T));
			double b0 = f;
			double b1 = -b0;
			double a1 = f * (T - 1);

			return new IIR_SOS() { A1 = a1, A2 = 0, B0 = b0, B1 = b1, B2 = 0 };
		}

		public static IIR_SOS HighPass2ndOrder(double Fc, double Fs, double Q)
		{
			double alpha = System.Math.Tan(System.Math.PI * Fc / Fs);
			double t2 = System.Math.Pow(alpha, 2);

			// filter definitions
			double alpha2 = 1.0 / (t2 + (alpha / Q) + 1.0);
			double b0 = (double)(alpha2);
			double b1 = (double)(-2.0 * alpha2);
			double b2 = (double)(alpha2);
			double a1 = (double)(2 * alpha2 * (t2 - 1.0));
			double a2 = (double)(alpha2 * (t2 - (alpha / Q) + 1));

			return new IIR_SOS() { A1 = a1, A2 = a2, B0 = b0, B1 = b1, B2 = b2 };


		}
		public static IIR_SOS LowShelf(double Fc, double Fs, double Q, double dBgain)
		{
			// A is the square root of the linear gain: dBgain = 6 gives A ≈ 1.41 and A² ≈ 2. With
			// dBgain = 0, A = 1 and each b equals its matching a, so the section passes the signal
			// unchanged; the same holds for HighShelf and EqualizeFrequency.
			double A = Math.Pow(10.0, dBgain / 40.0);

			double w0 = 2.0 * Math.PI * Fc / Fs;

			double alpha = Math.Sin(w0) / (2.0 * Q);

			double b0 = A * ((A + 1.0) - (A - 1.0) * Math.Cos(w0) + 2.0 * Math.Sqrt(A) * alpha);
			double b1 = 2.0 * A * ((A - 1.0) - (A + 1.0) * Math.Cos(w0));
			double b2 = A * ((A + 1.0) - (A - 1.0) * Math.Cos(w0) - 2.0 * Math.Sqrt(A) * alpha);
			double a0 = (A + 1.0) + (A - 1.0) * Math.Cos(w0) + 2.0 * Math.Sqrt(A) * alpha;
			double a1 = -2.0 * ((A - 1.0) + (A + 1.0) * Math.Cos(w0));
			double a2 = (A + 1.0) + (A - 1.0) * Math.Cos(w0) - 2.0 * Math.Sqrt(A) * alpha;

			// Normalized coefficients:
			//  http://en.wikipedia.org/wiki/Digital_biquad_filter
			double ai1 = a1 / a0;
			double ai2 = a2 / a0;
			double aib0 = b0 / a0;
			double aib1 = b1 / a0;
			double aib2 = b2 / a0;

			return new IIR_SOS() { A1 = ai1, A2 = ai2, B0 = aib0, B1 = aib1, B2 = aib2 };
		}

		public static IIR_SOS HighShelf(double Fc, double Fs, double Q, double dBgain)
		{
			double A = Math.Pow(10.0, dBgain / 40.0);

			double w0 = 2.0 * Math.PI * Fc / Fs;

			double alpha = Math.Sin(w0) / (2.0 * Q);

			// Mirrors LowShelf: every cos(w0) term changes sign and so do the z⁻¹ taps B1 and A1,
			// which moves the shelf to the high end.
			double b0 = A * ((A + 1.0) + (A - 1.0) * Math.Cos(w0) + 2.0 * Math.Sqrt(A) * alpha);
			double b1 = -2.0 * A * ((A - 1.0) + (A + 1.0) * Math.Cos(w0));
			double b2 = A * ((A + 1.0) + (A - 1.0) * Math.Cos(w0) - 2.0 * Math.Sqrt(A) * alpha);
			double a0 = (A + 1.0) - (A - 1.0) * Math.Cos(w0) + 2.0 * Math.Sqrt(A) * alpha;
			double a1 = 2.0 * ((A - 1.0) - (A + 1.0) * Math.Cos(w0));
			double a2 = (A + 1.0) - (A - 1.0) * Math.Cos(w0) - 2.0 * Math.Sqrt(A) * alpha;

			// Normalized coefficients:
			//  http://en.wikipedia.org/wiki/Digital_biquad_filter
			double ai1 = a1 / a0;
			double ai2 = a2 / a0;
			double aib0 = b0 / a0;
			double aib1 = b1 / a0;
			double aib2 = b2 / a0;

			return new IIR_SOS() { A1 = ai1, A2 = ai2, B0 = aib0, B1 = aib1, B2 = aib2 };
		}

		public static IIR_SOS BandPass(double Fc, double Fs, double Q)
		{
			// Fc:Fc = BW / 2 for 3dB;

			double w0 = 2 * Math.PI * Fc / Fs;
			double alpha = Math.Sin(w0) / (2.0 * Q);

			// The taps alpha, 0 and −alpha put zeros at DC and Nyquist; at w0 the response peaks
			// at gain 1, and a larger Q narrows the band.
			double b0 = alpha;
			double b1 = 0.0;
			double b2 = -alpha;
			double a0 = 1 + alpha;
			double a1 = -2 * Math.Cos(w0);
			double a2 = 1 - alpha;

			// Normalized coefficients:
			//  http://en.wikipedia.org/wiki/Digital_biquad_filter
			double ai1 = a1 / a0;
			double ai2 = a2 / a0;
			double aib0 = b0 / a0;
			double aib1 = b1 / a0;
			double aib2 = b2 / a0;

			return new IIR_SOS() { A1 = ai1, A2 = ai2, B0 = aib0, B1 = aib1, B2 = aib2 };
		}

		public static IIR_SOS BandStop(double Fc, double Fs, double Q)
		{
			double w0 = 2 * Math.PI * Fc / Fs;
			double alpha = Math.Sin(w0) / (2.0 * Q);

			// The numerator 1 − 2cos(w0)z⁻¹ + z⁻² has its zeros on the unit circle at w0, so Fc is
			// fully rejected. At DC numerator and denominator both equal 2 − 2cos(w0), giving gain
			// 1.
			double b0 = 1;
			double b1 = -2.0 * Math.Cos(w0);
			double b2 = 1;
			double a0 = 1.0 + alpha;
			double a1 = -2.0 * Math.Cos(w0);
			double a2 = 1.0 - alpha;

			// Normalized coefficients:
			//  http://en.wikipedia.org/wiki/Digital_biquad_filter
			double ai1 = a1 / a0;
			double ai2 = a2 / a0;
			double aib0 = b0 / a0;
			double aib1 = b1 / a0;
			double aib2 = b2 / a0;

			return new IIR_SOS() { A1 = ai1, A2 = ai2, B0 = aib0, B1 = aib1, B2 = aib2 };
		}
		public static IIR_SOS EqualizeFrequency(double Fc, double Fs, double Q, double dBgain)
		{
			double A = Math.Pow(10.0, dBgain / 40);
			double w0 = 2.0 * Math.PI * Fc / Fs;

			double alpha = Math.Sin(w0) / (2.0 * Q);

			// Peaking section: the gain is 1 at DC and Nyquist and A², i.e. dBgain, at Fc; Q sets
			// the width.
			double b0 = 1.0 + alpha * A;
			double b1 = -2.0 * Math.Cos(w0);
			double b2 = 1.0 - alpha * A;
			double a0 = 1.0 + alpha / A;
			double a1 = -2.0 * Math.Cos(w0);
			double a2 = 1.0 - alpha / A;

			// Normalized coefficients:
			//  http://en.wikipedia.org/wiki/Digital_biquad_filter
			double ai1 = a1 / a0;
			double ai2 = a2 / a0;
			double aib0 = b0 / a0;
			double aib1 = b1 / a0;
			double aib2 = b2 / a0;

			return new IIR_SOS() { A1 = ai1, A2 = ai2, B0 = aib0, B1 = aib1, B2 = aib2 };
		}

		public static IIRFilterSpec ButterworthLowPass(double Fc, double Fs, int order)
		{
			IIRFilterSpec filterSpec = new IIRFilterSpec();

			// The Q values are the Butterworth pole-pair Qs rounded to two places (0.71 ≈ 1/√2;
			// 0.54 and 1.31 for order 4). Odd orders add one first-order section, and every
			// section shares Fc. Orders outside 1–6 throw ArgumentException.
			switch (order)
			{
				case 1:
					filterSpec.SecondOrderSections.Add(
						LowPass1stOrder(Fc, Fs));
					break;
				case 2:
					filterSpec.SecondOrderSections.Add(
						LowPass2ndOrder(Fc, Fs, 0.71));
					break;
				case 3:
					filterSpec.SecondOrderSections.Add(
						LowPass1stOrder(Fc, Fs));
					filterSpec.SecondOrderSections.Add(
						LowPass2ndOrder(Fc, Fs, 1.0));
					break;
				case 4:
					filterSpec.SecondOrderSections.Add(
						LowPass2ndOrder(Fc, Fs, 0.54));
					filterSpec.SecondOrderSections.Add(
						LowPass2ndOrder(Fc, Fs, 1.31));
					break;
				case 5:
					filterSpec.SecondOrderSections.Add(
						LowPass1stOrder(Fc, Fs));
					filterSpec.SecondOrderSections.Add(
						LowPass2ndOrder(Fc, Fs, 0.62));
					filterSpec.SecondOrderSections.Add(
						LowPass2ndOrder(Fc, Fs, 1.62));
					break;
				case 6:
					filterSpec.SecondOrderSections.Add(
						LowPass2ndOrder(Fc, Fs, 0.52));
					filterSpec.SecondOrderSections.Add(
						LowPass2ndOrder(Fc, Fs, 0.71));
					filterSpec.SecondOrderSections.Add(
						LowPass2ndOrder(Fc, Fs, 1.93));
					break;
				default:
					throw new System.ArgumentException("invalid order: " + order);
			}

			return filterSpec;
		}
		public static IIRFilterSpec ButterworthHighPass(double Fc, double Fs, int order)
		{
			IIRFilterSpec filterSpec = new IIRFilterSpec();

			// Mirrors ButterworthLowPass section for section, using the high-pass builders.
			switch (order)
			{
				case 1:
					filterSpec.SecondOrderSections.Add(
						HighPass1stOrder(Fc, Fs));
					break;
				case 2:
					filterSpec.SecondOrderSections.Add(
						HighPass2ndOrder(Fc, Fs, 0.71));
					break;
				case 3:
					filterSpec.SecondOrderSections.Add(
						HighPass1stOrder(Fc, Fs));
					filterSpec.SecondOrderSections.Add(
						HighPass2ndOrder(Fc, Fs, 1.0));
					break;
				case 4:
					filterSpec.SecondOrderSections.Add(
						HighPass2ndOrder(Fc, Fs, 0.54));
					filterSpec.SecondOrderSections.Add(
						HighPass2ndOrder(Fc, Fs, 1.31));
					break;
				case 5:
					filterSpec.SecondOrderSections.Add(
						HighPass1stOrder(Fc, Fs));
					filterSpec.SecondOrderSections.Add(
						HighPass2ndOrder(Fc, Fs, 0.62));
					filterSpec.SecondOrderSections.Add(
						HighPass2ndOrder(Fc, Fs, 1.62));
					break;
				case 6:
					filterSpec.SecondOrderSections.Add(
						HighPass2ndOrder(Fc, Fs, 0.52));
					filterSpec.SecondOrderSections.Add(
						HighPass2ndOrder(Fc, Fs, 0.71));
					filterSpec.SecondOrderSections.Add(
						HighPass2ndOrder(Fc, Fs, 1.93));
					break;
				default:
					throw new System.ArgumentException("invalid order: " + order);
			}

			return filterSpec;
		}
	}
}
