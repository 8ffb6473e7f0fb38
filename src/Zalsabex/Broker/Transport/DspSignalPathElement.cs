/*
 * Immutable record of one DSP step in a signal path. The constructor takes a required quality and
 * subtype plus optional arguments for preset key and names, model, true peak, numeric and string
 * values, and source and target sample rates, and stores each unchanged behind a matching
 * read-only property. Equals compares all eleven fields, and GetHashCode XORs the same eleven, so
 * any two equal elements hash alike.
 */
namespace Zalsabex.Broker.Transport
{
	public class DspSignalPathElement : SignalPathElementBase, Api.DspSignalPathElement
	{
		private readonly string _subtype;
		private readonly string _presetkey;
		private readonly string _preset_name;
		private readonly string _mode_name;
		private readonly string _model;
		private readonly double? _truepeak;
		private readonly double? _value;
		private readonly string _string_value;
		private readonly Api.SignalPathQuality _quality;
		private readonly int? _from_sample_rate;
		private readonly int? _to_sample_rate;

		/// <summary>
		/// Every parameter after subtype defaults to null, so a caller can name only those that
		/// apply, for example from_sample_rate: 44100 and to_sample_rate: 96000, leaving the rest
		/// null.
		/// </summary>
		public DspSignalPathElement(Api.SignalPathQuality quality, string subtype, string presetkey = null, double? truepeak = null, double? value = null, string string_value = null, string model = null, int? from_sample_rate = null, int? to_sample_rate = null, string preset_name = null, string mode_name = null)
		{
			_quality = quality;
			_subtype = subtype;
			_presetkey = presetkey;
			_preset_name = preset_name;
			_mode_name = mode_name;
			_model = model;
			_value = value;
			_string_value = string_value;
			_truepeak = truepeak;
			_from_sample_rate = from_sample_rate;
			_to_sample_rate = to_sample_rate;
		}

		public string SubType { get { return _subtype; } }
		public string PresetKey { get { return _presetkey; } }
		public string ModeName { get { return _mode_name; } }
		public string PresetName { get { return _preset_name; } }
		public string Model { get { return _model; } }
		public double? TruePeak { get { return _truepeak; } }
		public double? Value { get { return _value; } }
		public string StringValue { get { return _string_value; } }
		public override Api.SignalPathQuality Quality { get { return _quality; } }
		public int? FromSampleRate { get { return _from_sample_rate; } }
		public int? ToSampleRate { get { return _to_sample_rate; } }

		public override string ToString ()
		{
            // The preset and mode names are printed under the labels PresetDisplayName and
            // ModeDisplayName rather than their property names.
            return $"DSP Subtype={_subtype} PresetKey={_presetkey} TruePeak={_truepeak} Value={_value} StringValue={_string_value} Model={_model} FromSampleRate={_from_sample_rate} ToSampleRate={_to_sample_rate} Quality={_quality} PresetDisplayName={_preset_name} ModeDisplayName={_mode_name}";
        }
		public override int GetHashCode ()
		{
			// String fields fall back to an empty string before hashing and nullable numbers hash
			// to 0 when null, so absent values never throw here.
			return (_subtype ?? "").GetHashCode()
				^ _quality.GetHashCode()
				^ (_presetkey ?? "").GetHashCode()
				^ _truepeak.GetHashCode()
				^ _value.GetHashCode()
				^ _from_sample_rate.GetHashCode()
				^ _to_sample_rate.GetHashCode()
				^ (_model ?? "").GetHashCode()
				^ (_string_value ?? "").GetHashCode()
				^ (_preset_name ?? "").GetHashCode()
				^ (_mode_name ?? "").GetHashCode()
				;
		}
		public override bool Equals (object o)
		{
			var o2 = o as DspSignalPathElement;
			if (o2 == null)
				return false;
			return o2._subtype == _subtype
				&& o2._quality == _quality
				&& o2._presetkey == _presetkey
				&& o2._truepeak == _truepeak
				&& o2._value == _value
				&& o2._string_value == _string_value
				&& o2._from_sample_rate == _from_sample_rate
				&& o2._to_sample_rate == _to_sample_rate
				&& o2._model == _model
				&& o2._mode_name == _mode_name
				&& o2._preset_name == _preset_name
				;
		}
	}
}
