/*
 * One normalized biquad section: A1 and A2 are the denominator taps after a leading 1, and B0–B2
 * are the numerator taps.
 */
namespace Zalsabex.Audio
{
	public class IIR_SOS
	{
		public double A1 { get; set; }
		public double A2 { get; set; }
		public double B0 { get; set; }
		public double B1 { get; set; }
		public double B2 { get; set; }
		public override string ToString()
		{
			string fmt = "SOS[A1={0}, A2={1}, B0={2}, B1={3}, B2={4}]";
			return string.Format(fmt, [A1, A2, B0, B1, B2]);
		}
	}
}
