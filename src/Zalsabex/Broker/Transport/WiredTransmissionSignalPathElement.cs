/*
 * Immutable wired-transmission step of a signal path carrying bits per sample, sample rate, a
 * quality rating and an MQA flag, with Equals comparing all four.
 */
namespace Zalsabex.Broker.Transport
{
	public class WiredTransmissionSignalPathElement : SignalPathElementBase, Api.WiredTransmissionSignalPathElement
	{
		private readonly int _bits_per_sample;
		private readonly int _sample_rate;
		private readonly Api.SignalPathQuality _quality;
		private readonly bool _is_mqa;
		public WiredTransmissionSignalPathElement(Api.SignalPathQuality quality, int bits_per_sample, int sample_rate, bool is_mqa)
		{
			_bits_per_sample = bits_per_sample;
			_sample_rate = sample_rate;
			_quality = quality;
			_is_mqa = is_mqa;
		}
		public int BitsPerSample { get { return _bits_per_sample; } }
		public int SampleRate { get { return _sample_rate; } }
		public bool IsMqa { get { return _is_mqa; } }
		public override Api.SignalPathQuality Quality { get { return _quality; } }
		
		public override string ToString ()
		{
			return $"WiredTransmission BitsPerSample={BitsPerSample} SampleRate={SampleRate} IsMqa={IsMqa}";
		}

		public override int GetHashCode ()
		{
			// Hashes only bit depth and sample rate, a subset of what Equals compares, so equal
			// elements hash alike and elements differing only in quality or MQA flag share a hash;
			// 24 bits at 96000 Hz gives 24 ^ 96000.
			return _bits_per_sample.GetHashCode()
				^ _sample_rate.GetHashCode()
				;
		}

		public override bool Equals (object o)
		{
			var o2 = o as WiredTransmissionSignalPathElement;
			if (o2 == null)
				return false;
			return o2._quality == _quality
				&& o2._bits_per_sample == _bits_per_sample
				&& o2._sample_rate == _sample_rate
				&& o2._is_mqa == _is_mqa
				;
		}
	}
}
