/*
 * Describes one MQA processing step in a signal path: a subtype, an optional light state, the
 * original sample rate as text, and optional output sample rate, bit depth and signalling flag.
 * The quality rating is chosen in the constructor from the subtype, so elements built with the
 * same subtype report the same quality. Equals and GetHashCode cover the six descriptive fields
 * and leave out quality, which follows from the subtype.
 */
namespace Zalsabex.Broker.Transport
{
	public class MQASignalPathElement : SignalPathElementBase, Api.MQASignalPathElement
	{
		/// <summary>
		/// _subtype and _quality are internal and not readonly, so other code in this assembly can
		/// change them after construction.
		/// </summary>
		internal string _subtype;
		private readonly string _light_state;
		private readonly string _original_sample_rate;
		internal Api.SignalPathQuality _quality;
		private int? _output_sample_rate;
		private int? _output_bits_per_sample;
		private bool? _output_has_mqa_signalling;

		public MQASignalPathElement (Api.SignalPathQuality quality, string subtype, string light_state = null, string original_sample_rate = null, int? output_sample_rate = null, int? output_bits_per_sample = null, bool? output_has_mqa_signalling = null)
		{
			// Maps subtype to quality: "core_decoder" gives Lossless, "core_decoder_and_renderer"
			// and "renderer" give HighQuality, and any other string, including null, falls to the
			// default of Lossless.
			switch (subtype)
			{
				case "core_decoder":
					_quality = Api.SignalPathQuality.Lossless;
					break;
				case "core_decoder_and_renderer":
					_quality = Api.SignalPathQuality.HighQuality;
					break;
				case "renderer":
					_quality = Api.SignalPathQuality.HighQuality;
					break;
				default:
					_quality = Api.SignalPathQuality.Lossless;
					break;
			}
			_light_state = light_state;
			_subtype = subtype;
			_original_sample_rate = original_sample_rate;
			_output_sample_rate = output_sample_rate;
			_output_bits_per_sample = output_bits_per_sample;
			_output_has_mqa_signalling = output_has_mqa_signalling;
		}
		public string Subtype { get { return _subtype; } }
		public string OriginalSampleRate { get { return _original_sample_rate; } }
		public string LightState { get { return _light_state; } }
		public override Api.SignalPathQuality Quality { get { return _quality; } }
		public int? OutputSampleRate { get { return _output_sample_rate; } }
		public int? OutputBitsPerSample { get { return _output_bits_per_sample; } }
		public bool? OutputHasMQASignalling { get { return _output_has_mqa_signalling; } }

		public override string ToString ()
		{
			return $"MQA Subtype={Subtype} LightState={LightState} OriginalSampleRate={OriginalSampleRate} OutputSampleRate={OutputSampleRate} OutputBitsPerSample={OutputBitsPerSample}";
		}

		public override int GetHashCode ()
		{
			return (_subtype ?? "").GetHashCode() ^ (_light_state ?? "").GetHashCode () ^ (_original_sample_rate ?? "").GetHashCode () ^ OutputSampleRate.GetHashCode() ^ OutputBitsPerSample.GetHashCode() ^ OutputHasMQASignalling.GetHashCode();
		}

		public override bool Equals (object o)
		{
			var o2 = o as MQASignalPathElement;
			if (o2 == null)
				return false;
			return o2._subtype == _subtype
				&& o2._light_state == _light_state
				&& o2._original_sample_rate == _original_sample_rate
				&& o2._output_sample_rate == _output_sample_rate
				&& o2._output_bits_per_sample == _output_bits_per_sample
				&& o2._output_has_mqa_signalling == _output_has_mqa_signalling
				;
		}
	}
}
