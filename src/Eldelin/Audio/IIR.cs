/*
 * Builds digital biquad filter coefficients from a cutoff or centre frequency Fc and a sample rate
 * Fs, and groups them into cascades. Each IIRFilter factory computes raw coefficients and returns
 * one IIR_SOS whose values are divided by the leading denominator coefficient, so that coefficient
 * is implicitly 1 and is not stored. The Butterworth builders call the first- and second-order
 * factories with fixed Q values and collect the sections in an IIRFilterSpec list, leaving its
 * Channel null. Nothing here filters samples; the code only produces coefficients.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Eldelin.Audio
{
    public class IIRFilterSpec
    {
        /// <summary>
        /// The list is created up front so builders can Add sections without a null check. The
        /// setter can still replace it, and ToString would throw if it were set to null.
        /// </summary>
        public IIRFilterSpec()
        {
            SecondOrderSections = new List<IIR_SOS>();
        }

        /// <summary>
        /// Nullable channel index. The Butterworth builders here never set it, so ToString prints
        /// an empty value for it.
        /// </summary>
        public int? Channel { get; set; }

        public List<IIR_SOS> SecondOrderSections { get; set; }

        public override string ToString()
        {
            return string.Format("IIRFilterSpec[Channel={0}, {1}]", Channel, string.Join(", ", SecondOrderSections.Select(x => x.ToString())));
        }
    }


    /// <summary>
    /// Coefficients of one normalized section: B0..B2 weight the input terms and A1, A2 the
    /// feedback terms, with a0 already divided out. First-order sections leave A2 and B2 at zero.
    /// </summary>
    public class IIR_SOS
    {
        public double A1 { get; set; }
        public double A2 { get; set; }
        public double B0 { get; set; }
        public double B1 { get; set; }
        public double B2 { get; set; }

        public override string ToString()
        {
            return string.Format("SOS[A1={0}, A2={1}, B0={2}, B1={3}, B2={4}]", A1, A2, B0, B1, B2);
        }
    }


    // From StackOverflow question http://stackoverflow.com/questions/11415298/digital-iir-filter-biquad-for-c-sharp-language
    // See Cookbook http://www.musicdsp.org/files/Audio-EQ-Cookbook.txt

    public static class IIRFilter
    {
        /// <summary>
        /// First-order low-pass using the tangent prewarp K = tan(pi*Fc/Fs); A0 here is the
        /// normalization 1/(1+K), not a stored coefficient. For Fc = Fs/4, K = 1, so A0 = 0.5, B0 =
        /// B1 = 0.5 and A1 = 0. Fc must lie strictly between 0 and Fs/2: near Fs/2 the tangent
        /// grows without bound, and at 0 B0 becomes zero.
        /// </summary>
        public static IIR_SOS LowPass1stOrder(double Fc, double Fs)
        {
            double computeWs = System.Math.Tan(Math.PI * Fc / Fs);
            // The float-suffixed literals here and below are exact small values, so promoting them
            // to double changes no result.
            double A0 = 1.0f / (1.0f + computeWs);
            double B0 = computeWs * A0;
            double B1 = B0;
            double A1 = (computeWs - 1.0f) * A0;
            return new IIR_SOS { A1 = A1, A2 = 0.0f, B0 = B0, B1 = B1, B2 = 0.0f };
        }

        /// <summary>
        /// Second-order low-pass from w0 and alpha = sin(w0)/(2Q), with every raw coefficient
        /// divided by a0 = 1 + alpha. Algebraically it yields the same section as LowPass2ndOrder,
        /// since substituting tan(w0/2) turns one form into the other.
        /// </summary>
        public static IIR_SOS LowPass2ndOrder_B(double Fc, double Fs, double Q)
        {
            double w0 = 2 * Math.PI * Fc / Fs;
            double alpha = Math.Sin(w0) / (2 * Q);

            double b0 = (1 - Math.Cos(w0)) / 2;
            double b1 = 1 - Math.Cos(w0);
            double b2 = (1 - Math.Cos(w0)) / 2;
            double a0 = 1 + alpha;
            double a1 = -2 * Math.Cos(w0);
            double a2 = 1 - alpha;

            return new IIR_SOS { A1 = a1 / a0, A2 = a2 / a0, B0 = b0 / a0, B1 = b1 / a0, B2 = b2 / a0 };
        }
        /// <summary>
        /// Tangent-form second-order low-pass: with K = tan(pi*Fc/Fs), the normalization is 1/(K^2
        /// + K/Q + 1). For Fc = Fs/4 and Q = 0.71, K = 1 gives A0 ≈ 0.293, B0 = B2 ≈ 0.293, B1 ≈
        /// 0.587, A1 = 0 and A2 ≈ 0.174. Q is not checked and must be positive.
        /// </summary>
        public static IIR_SOS LowPass2ndOrder(double Fc, double Fs, double Q)
        {
            double computeWs = System.Math.Tan(Math.PI * Fc / Fs);
            double computeWs2 = System.Math.Pow(computeWs, 2);
            double computeWsQ = computeWs / Q;
            double A0 = 1.0f / (computeWs2 + computeWsQ + 1.0f);
            double B0 = computeWs2 * A0;
            double B1 = 2.0f * B0;
            double B2 = B0;
            double A1 = 2.0f * A0 * (computeWs2 - 1.0f);
            double A2 = A0 * (computeWs2 - computeWsQ + 1.0f);
            return new IIR_SOS { A1 = A1, A2 = A2, B0 = B0, B1 = B1, B2 = B2 };
        }

        /// <summary>
        /// Uses the same denominator as LowPass1stOrder, but B1 = -B0 puts a zero at DC. At Fc =
        /// Fs/4 this gives B0 = 0.5, B1 = -0.5 and A1 = 0.
        /// </summary>
        public static IIR_SOS HighPass1stOrder(double Fc, double Fs)
        {
            double computeWs = System.Math.Tan(Math.PI * Fc / Fs);
            double A0 = 1.0f / (1.0f + computeWs);
            double B0 = A0;
            double B1 = -B0;
            double A1 = (computeWs - 1.0f) * A0;
            return new IIR_SOS { A1 = A1, A2 = 0.0f, B0 = B0, B1 = B1, B2 = 0.0f };
        }

        /// <summary>
        /// For the same Fc and Q, A1 and A2 equal those of LowPass2ndOrder. Only the numerator
        /// changes, to A0 times (1, -2, 1), which blocks DC.
        /// </summary>
        public static IIR_SOS HighPass2ndOrder(double Fc, double Fs, double Q)
        {
            double computeWs = System.Math.Tan(Math.PI * Fc / Fs);
            double computeWs2 = System.Math.Pow(computeWs, 2);
            double computeWsQ = computeWs / Q;
            double A0 = 1.0f / (computeWs2 + computeWsQ + 1.0f);
            double B0 = A0;
            double B1 = -2.0f * A0;
            double B2 = A0;
            double A1 = 2.0f * A0 * (computeWs2 - 1.0f);
            double A2 = A0 * (computeWs2 - computeWsQ + 1.0f);
            return new IIR_SOS { A1 = A1, A2 = A2, B0 = B0, B1 = B1, B2 = B2 };
        }

        /// <summary>
        /// Low shelf with A = 10^(dBgain/40), the square root of the linear gain. At dBgain = 0, A
        /// = 1 and each numerator term equals its denominator term, so the section passes input
        /// unchanged (B0 = 1, B1 = A1, B2 = A2).
        /// </summary>
        public static IIR_SOS LowShelf(double Fc, double Fs, double Q, double dBgain)
        {
            double A = System.Math.Pow(10, dBgain / 40);
            double w0 = 2 * Math.PI * Fc / Fs;
            double alpha = Math.Sin(w0) / (2 * Q);

            double b0 = A * ((A + 1) - (A - 1) * Math.Cos(w0) + 2 * Math.Sqrt(A) * alpha);
            double b1 = 2 * A * ((A - 1) - (A + 1) * Math.Cos(w0));
            double b2 = A * ((A + 1) - (A - 1) * Math.Cos(w0) - 2 * Math.Sqrt(A) * alpha);
            double a0 = (A + 1) + (A - 1) * Math.Cos(w0) + 2 * Math.Sqrt(A) * alpha;
            double a1 = -2 * ((A - 1) + (A + 1) * Math.Cos(w0));
            double a2 = (A + 1) + (A - 1) * Math.Cos(w0) - 2 * Math.Sqrt(A) * alpha;

            return new IIR_SOS { A1 = a1 / a0, A2 = a2 / a0, B0 = b0 / a0, B1 = b1 / a0, B2 = b2 / a0 };
        }

        /// <summary>
        /// Mirrors LowShelf with the signs of the (A - 1)*cos(w0) terms and of b1 and a1 swapped,
        /// so the gain change applies above Fc. A dBgain of 0 again yields a pass-through section.
        /// </summary>
        public static IIR_SOS HighShelf(double Fc, double Fs, double Q, double dBgain)
        {
            double A = System.Math.Pow(10, dBgain / 40);
            double w0 = 2 * Math.PI * Fc / Fs;
            double alpha = Math.Sin(w0) / (2 * Q);

            double b0 = A * ((A + 1) + (A - 1) * Math.Cos(w0) + 2 * Math.Sqrt(A) * alpha);
            double b1 = -2 * A * ((A - 1) + (A + 1) * Math.Cos(w0));
            double b2 = A * ((A + 1) + (A - 1) * Math.Cos(w0) - 2 * Math.Sqrt(A) * alpha);
            double a0 = (A + 1) - (A - 1) * Math.Cos(w0) + 2 * Math.Sqrt(A) * alpha;
            double a1 = 2 * ((A - 1) - (A + 1) * Math.Cos(w0));
            double a2 = (A + 1) - (A - 1) * Math.Cos(w0) - 2 * Math.Sqrt(A) * alpha;

            return new IIR_SOS { A1 = a1 / a0, A2 = a2 / a0, B0 = b0 / a0, B1 = b1 / a0, B2 = b2 / a0 };
        }


        // BandPass with constant 0 dB peak gain
        public static IIR_SOS BandPass(double Fc, double Fs, double Q)
        {
            // The numerator alpha*(1 - z^-2) places zeros at DC and at Fs/2, so only the band
            // around Fc passes.
            double w0 = 2 * Math.PI * Fc / Fs;
            double alpha = Math.Sin(w0) / (2 * Q);

            double b0 = alpha;
            double b1 = 0;
            double b2 = -alpha;
            double a0 = 1 + alpha;
            double a1 = -2 * Math.Cos(w0);
            double a2 = 1 - alpha;

            return new IIR_SOS { A1 = a1 / a0, A2 = a2 / a0, B0 = b0 / a0, B1 = b1 / a0, B2 = b2 / a0 };
        }

        /// <summary>
        /// The numerator 1 - 2cos(w0)z^-1 + z^-2 has its zeros on the unit circle at w0, so the
        /// gain at Fc is exactly zero. Numerator and denominator coefficients both sum to 2 -
        /// 2cos(w0), which gives unity gain at DC.
        /// </summary>
        public static IIR_SOS BandStop(double Fc, double Fs, double Q)
        {
            double w0 = 2 * Math.PI * Fc / Fs;
            double alpha = Math.Sin(w0) / (2 * Q);

            double b0 = 1;
            double b1 = -2 * Math.Cos(w0);
            double b2 = 1;
            double a0 = 1 + alpha;
            double a1 = -2 * Math.Cos(w0);
            double a2 = 1 - alpha;

            return new IIR_SOS { A1 = a1 / a0, A2 = a2 / a0, B0 = b0 / a0, B1 = b1 / a0, B2 = b2 / a0 };
        }

        /// <summary>
        /// Peaking equalizer: alpha is multiplied by A in the numerator and divided by A in the
        /// denominator, which sets the gain at Fc to A^2 = 10^(dBgain/20), that is dBgain decibels.
        /// DC and Fs/2 stay at unity, and dBgain = 0 makes numerator and denominator equal.
        /// </summary>
        public static IIR_SOS EqualizeFrequency(double Fc, double Fs, double Q, double dBgain)
        {
            double A = Math.Pow(10, dBgain / 40);
            double w0 = 2 * Math.PI * Fc / Fs;
            double alpha = Math.Sin(w0) / (2 * Q);

            double b0 = 1 + alpha * A;
            double b1 = -2 * Math.Cos(w0);
            double b2 = 1 - alpha * A;
            double a0 = 1 + alpha / A;
            double a1 = -2 * Math.Cos(w0);
            double a2 = 1 - alpha / A;

            return new IIR_SOS { A1 = a1 / a0, A2 = a2 / a0, B0 = b0 / a0, B1 = b1 / a0, B2 = b2 / a0 };
        }

        /// <summary>
        /// Builds an order-n Butterworth low-pass from ceil(n/2) sections, all at the same Fc. Odd
        /// orders add one first-order section, and the rest are second-order sections whose Q
        /// values are the Butterworth pole Qs rounded to two decimals, for example 0.54 and 1.31
        /// for order 4. Orders outside 1 to 6 throw ArgumentException.
        /// </summary>
        public static IIRFilterSpec ButterworthLowPass(double Fc, double Fs, int order)
        {
            var fs = new IIRFilterSpec();

            switch (order)
            {
                case 1:
                    fs.SecondOrderSections.Add(IIRFilter.LowPass1stOrder(Fc, Fs));
                    break;
                case 2:
                    fs.SecondOrderSections.Add(IIRFilter.LowPass2ndOrder(Fc, Fs, 0.71));
                    break;
                case 3:
                    fs.SecondOrderSections.Add(IIRFilter.LowPass1stOrder(Fc, Fs));
                    fs.SecondOrderSections.Add(IIRFilter.LowPass2ndOrder(Fc, Fs, 1.0));
                    break;
                case 4:
                    fs.SecondOrderSections.Add(IIRFilter.LowPass2ndOrder(Fc, Fs, 0.54));
                    fs.SecondOrderSections.Add(IIRFilter.LowPass2ndOrder(Fc, Fs, 1.31));
                    break;
                case 5:
                    fs.SecondOrderSections.Add(IIRFilter.LowPass1stOrder(Fc, Fs));
                    fs.SecondOrderSections.Add(IIRFilter.LowPass2ndOrder(Fc, Fs, 0.62));
                    fs.SecondOrderSections.Add(IIRFilter.LowPass2ndOrder(Fc, Fs, 1.62));
                    break;
                case 6:
                    fs.SecondOrderSections.Add(IIRFilter.LowPass2ndOrder(Fc, Fs, 0.52));
                    fs.SecondOrderSections.Add(IIRFilter.LowPass2ndOrder(Fc, Fs, 0.71));
                    fs.SecondOrderSections.Add(IIRFilter.LowPass2ndOrder(Fc, Fs, 1.93));
                    break;
                default:
                    throw new ArgumentException("invalid order: " + order);
            }

            return fs;
        }

        /// <summary>
        /// Uses the same section layout and Q values as ButterworthLowPass but calls the high-pass
        /// factories. A low-pass and a high-pass of equal Fc and order therefore share all their A1
        /// and A2 coefficients.
        /// </summary>
        public static IIRFilterSpec ButterworthHighPass(double Fc, double Fs, int order)
        {
            var fs = new IIRFilterSpec();

            switch (order)
            {
                case 1:
                    fs.SecondOrderSections.Add(IIRFilter.HighPass1stOrder(Fc, Fs));
                    break;
                case 2:
                    fs.SecondOrderSections.Add(IIRFilter.HighPass2ndOrder(Fc, Fs, 0.71));
                    break;
                case 3:
                    fs.SecondOrderSections.Add(IIRFilter.HighPass1stOrder(Fc, Fs));
                    fs.SecondOrderSections.Add(IIRFilter.HighPass2ndOrder(Fc, Fs, 1.0));
                    break;
                case 4:
                    fs.SecondOrderSections.Add(IIRFilter.HighPass2ndOrder(Fc, Fs, 0.54));
                    fs.SecondOrderSections.Add(IIRFilter.HighPass2ndOrder(Fc, Fs, 1.31));
                    break;
                case 5:
                    fs.SecondOrderSections.Add(IIRFilter.HighPass1stOrder(Fc, Fs));
                    fs.SecondOrderSections.Add(IIRFilter.HighPass2ndOrder(Fc, Fs, 0.62));
                    fs.SecondOrderSections.Add(IIRFilter.HighPass2ndOrder(Fc, Fs, 1.62));
                    break;
                case 6:
                    fs.SecondOrderSections.Add(IIRFilter.HighPass2ndOrder(Fc, Fs, 0.52));
                    fs.SecondOrderSections.Add(IIRFilter.HighPass2ndOrder(Fc, Fs, 0.71));
                    fs.SecondOrderSections.Add(IIRFilter.HighPass2ndOrder(Fc, Fs, 1.93));
                    break;
                default:
                    throw new ArgumentException("invalid order: " + order);
            }

            return fs;
        }
    }
}
