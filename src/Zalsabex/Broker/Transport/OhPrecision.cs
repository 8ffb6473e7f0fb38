/*
 * Builds vendor, product and preset objects from JSON records that each hold an "id" plus a "data"
 * object, and turns relative image paths into URLs under a base URL. Vendors and products only
 * hold children passed in through AddProduct, AddPreset and AddPresets. The VendorId and ProductId
 * read here are kept for callers to do that linking. A preset accepts only the "parametric_eq"
 * type, wraps a ParametricEqualizerItem built from its parameters, and adds itself to the audio
 * signal path. IsPresetUpdated compares a reloaded preset with the current one so a change can be
 * reported.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

using Base;

using MusicDb;


using Zalsabex.Audio;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using Zalsabex.Broker.Transport;
using Zalsabex.Http;
using Zalsabex.JSONExtensions;
using Zalsabex.Metadata;
using Eldelin;


namespace Zalsabex.Broker.Transport
{
	public class OHDVendor : Zalsabex.Broker.Api.OHDVendor
	{
		public string VendorId { get; set; }
		public string Name { get; set; }
		public string OfficialName { get; set; }
		public string Blurb { get; set; }
		public Zalsabex.Broker.Api.Image Logo { get; set; }
		public JsonElement RawJson { get; set; }
		/// <summary>
		/// Each read builds a list by casting every stored product to the API interface.
		/// </summary>
		public DataList<Zalsabex.Broker.Api.OHDProduct> Products { get { return _products.Select(x => (Zalsabex.Broker.Api.OHDProduct)x).ToDataList(); } }
		public DataList<Zalsabex.Broker.Api.OHDPreset> AllPresets { get { return _all_presets.Select(x => (Zalsabex.Broker.Api.OHDPreset)x).ToDataList(); } }
		public void AddProduct(OHDProduct product) { _products.Add(product); }
		public void AddPresets(DataList<Zalsabex.Broker.Api.OHDPreset> presets)
		{
			// Select is lazy, so the cast runs during the ToList below and throws
			// InvalidCastException there if a caller passes another implementation of the API
			// interface.
			var converted_presets = presets.Select(x => (OHDPreset)x);
			// Concat plus ToList replaces the list instead of appending in place. Duplicates are
			// not filtered, so adding the same preset twice lists it twice.
			this._all_presets = _all_presets.Concat(converted_presets).ToList();
		}

		private List<OHDProduct> _products = new List<OHDProduct>();
		private IList<OHDPreset> _all_presets = new List<OHDPreset>();
		/// <summary>
		/// GetProperty throws KeyNotFoundException if "id", "data" or "data.name" is missing.
		/// Absent optional fields become null.
		/// </summary>
		public OHDVendor(JsonElement je, string baseurl)
		{
			var data = je.GetProperty("data");
			var logoUrl = data.TryGetProperty("logo", out var logo) ? logo.GetString() : null;
			VendorId = je.GetProperty("id").GetString();
			Name = data.GetProperty("name").GetString();
			OfficialName = data.TryGetProperty("official_name", out var officialName) ? officialName.GetString() : null;
			Blurb = data.TryGetProperty("blurb", out var blurb) ? blurb.GetString() : null;
			// Example: base URL "B" and logo "img/a.png" give "B/img/a.png". An absent or empty
			// logo leaves Logo null.
			Logo = !String.IsNullOrEmpty(logoUrl) ? new UrlImage(baseurl + "/" + logoUrl) : null;
			RawJson = je;
		}

		public override string ToString()
		{
			return $"OHDVendor[{VendorId}, {Name}, products: {String.Join(", ", _products.Select(x => x.ToString()))}]";
		}
	}

	public class OHDProduct : Zalsabex.Broker.Api.OHDProduct
	{
		public string ProductId { get; set; }
		public string Name { get; set; }
		public string Blurb { get; set; }
		public string Type { get; set; }
		public string SubType { get; set; }
		public string VendorId { get; set; }
		public Zalsabex.Broker.Api.Image LineArtSvg { get; set; }
		public Zalsabex.Broker.Api.Image LineArtPng { get; set; }
		public Zalsabex.Broker.Api.OHDVendor Vendor { get; set; }
		public JsonElement RawJson { get; set; }
		public DataList<Zalsabex.Broker.Api.OHDPreset> Presets { get { return _presets.Select(x => (Zalsabex.Broker.Api.OHDPreset)x).ToDataList(); } }
		public void AddPreset(OHDPreset preset) { _presets.Add(preset); }

		private List<OHDPreset> _presets = new List<OHDPreset>();
		public OHDProduct(JsonElement je, string baseurl)
		{
			var data = je.GetProperty("data");
			var svgUrl = data.TryGetProperty("line_art_svg", out var svg) ? svg.GetString() : null;
			var pngUrl = data.TryGetProperty("line_art_96x64_png", out var png) ? png.GetString() : null;
			ProductId = je.GetProperty("id").GetString();
			Name = data.GetProperty("name").GetString();
			Type = data.TryGetProperty("type", out var type) ? type.GetString() : null;
			SubType = data.TryGetProperty("subtype", out var subType) ? subType.GetString() : null;
			Blurb = data.TryGetProperty("blurb", out var blurb) ? blurb.GetString() : null;
			// Unlike the vendor logo, line art also needs baseurl to be a well-formed absolute
			// URI. Otherwise the image stays null even when a path is present.
			LineArtSvg = !String.IsNullOrEmpty(svgUrl) && Uri.IsWellFormedUriString(baseurl, UriKind.Absolute) ? new UrlImage(baseurl + "/" + svgUrl) : null;
			LineArtPng = !String.IsNullOrEmpty(pngUrl) && Uri.IsWellFormedUriString(baseurl, UriKind.Absolute) ? new UrlImage(baseurl + "/" + pngUrl) : null;
			// vendor_id is required and is read from "data", while the product's own id comes from
			// the top-level record.
			VendorId = data.GetProperty("vendor_id").GetString();
			RawJson = je;
		}

		public override string ToString()
		{
			return $"OHDProduct[{ProductId}, {Name}, {Type}, {SubType}, presets: {String.Join(", ", _presets.Select(x => x.ToString()))}]";
		}
	}

	public class OHDPreset : DspConfigItemImpBase<OHDPreset>, Zalsabex.Broker.Api.OHDPreset
	{
		/// <summary>
		/// The event object is static, so the Changed event of every preset instance adds to and
		/// fires this one shared object.
		/// </summary>
		private static Zalsabex.Concurrency.Event<Action<Zalsabex.Broker.Api.OHDPreset>> ChangedEvent = new Zalsabex.Concurrency.Event<Action<Zalsabex.Broker.Api.OHDPreset>>();
		private string _preset_id;
		private string _preset_type;
		private string _author;
		private string _link;
		private string _details;
		private string _product_id;
		private JsonElement _raw_json;
		protected JDictionary _data;
		private ParametricEqualizerItem _item;
		public string PresetId { get { return _preset_id; } }
		public string PresetType { get { return _preset_type; } }
		public string Author { get { return _author; } }
		public string Link { get { return _link; } }
		public string Details { get { return _details; } }
		public string ProductId { get { return _product_id; } }
		public Zalsabex.Broker.Api.OHDProduct Product { get; set; }

		public override bool RequiresFloatStream { get { return _item.RequiresFloatStream; } }
		public override bool HasMQACompatibleDSP { get { return _item.HasMQACompatibleDSP; } }
		public override bool HasMQAIncompatibleDSP { get { return _item.HasMQAIncompatibleDSP; } }
		public Zalsabex.Broker.Api.ConvolutionItem Convolution { get { return _item as Zalsabex.Broker.Api.ConvolutionItem; } }
		public Zalsabex.Broker.Api.ParametricEqualizerItem ParametricEqualizer { get { return this._item; } }

		/// <summary>
		/// type, author and product_id are required, while link and details are optional. Any type
		/// other than "parametric_eq" throws InvalidDataException after the base constructor has
		/// already run.
		/// </summary>
		public OHDPreset(DspConfig config, JsonElement je, JDictionary dspdata)
			: base(config, dspdata, true)
		{
			var data = je.GetProperty("data");
			_preset_id = je.GetProperty("id").GetString();
			_preset_type = data.GetProperty("type").GetString();
			_author = data.GetProperty("author").GetString();
			_link = data.TryGetProperty("link", out var link) ? link.GetString() : null;
			_details = data.TryGetProperty("details", out var details) ? details.GetString() : null;
			_product_id = data.GetProperty("product_id").GetString();
			_raw_json = je;

			if (PresetType == "parametric_eq")
			{
				var parameters = data.GetProperty("parameters").ToJDictionary();
				var bands = parameters.GetOptList("bands");
				if (bands != null)
				{
					foreach (JDictionary band in bands)
					{
						// Bands of type "peak_dip" are renamed to "equalize_frequency" in the
						// parameter dictionary before the equalizer item reads it. Other band
						// types pass through unchanged, and a missing band list is skipped.
						if (band.GetString("type") == "peak_dip")
						{
							band["type"] = "equalize_frequency";
						}
					}
				}
				_item = new ParametricEqualizerItem(_config, parameters);
			}
			else
			{
				throw new InvalidDataException("PresetType " + PresetType + " is not a valid item type, expected 'parametric_eq'");
			}
		}

		/// <summary>
		/// Checks if the preset from the JSON has changed, i.e if an update should be fired.
		/// </summary>
		/// <param name="new_preset">To compare with.</param>
		/// <returns>True if the preset has changed, otherwise false.</returns>
		internal bool IsPresetUpdated(OHDPreset new_preset)
		{
			// A null preset or a different id gives false, so the comparison only reports changes
			// within one preset.
			if (new_preset == null || _preset_id != new_preset._preset_id)
			{
				return false;
			}

			// A changed PNG line-art URL on the linked product counts as an update even when the
			// bands are identical.
			if (Product?.LineArtPng?.Url != new_preset.Product?.LineArtPng?.Url)
			{
				return true;
			}

			// Check if the bands have changed
			var old_bands = _item;
			var new_bands = new_preset._item;

			// If either item is null, no bands are compared and the result is false.
			if (old_bands != null && new_bands != null)
			{
				List<Zalsabex.Broker.Api.ParametricEqualizerBand> old_bands_list = old_bands.Spec.Bands.ToList();
				List<Zalsabex.Broker.Api.ParametricEqualizerBand> new_bands_list = new_bands.Spec.Bands.ToList();

				if (old_bands_list.Count != new_bands_list.Count)
				{
					return true;
				}

				// Each old band must find an equal band in the new list, and that match is removed
				// so it cannot match twice. Band order is ignored. Example: old [A, A] against new
				// [A, B]: the first A consumes A, the second A finds nothing, so the result is
				// true.
				foreach (var old_band in old_bands_list)
				{
					var new_band = new_bands_list.FirstOrDefault(x => IsParametricEqualizerBandTheSame(x, old_band));
					if (new_band == null)
					{
						return true;
					}
					new_bands_list.Remove(new_band);
				}

				// If we get to here, we are not fireing an Update event
			}

			return false;
		}

		protected override AudioStream BuildImp(AudioEnv env, AudioStream stream, List<SignalPathElement> signal_path)
		{
			// The item's Build appends its own element to signal_path. That last entry is then
			// replaced with one carrying this preset and its product, so the path shows the
			// preset.
			var s = _item.Build(env, stream, signal_path);
			signal_path.RemoveAt(signal_path.Count - 1);
			// The cast throws if Product is set to a different implementation of the API
			// interface.
			signal_path.Add(new OHDSignalPathElement(this, (OHDProduct)this.Product));
			return s;
		}

		protected override void OnChanged()
		{
			// Handlers of the shared Changed event run before the base class's own change
			// handling.
			var changed_event = ChangedEvent;
			FireEvent(changed_event, x => x((Zalsabex.Broker.Api.OHDPreset)this));
			base.OnChanged();
		}

		event Action<Zalsabex.Broker.Api.OHDPreset> Zalsabex.Broker.Api.OHDPreset.Changed
		{
			add { AddHandler(ChangedEvent, value); }
			remove { RemoveHandler(ChangedEvent, value); }
		}

		internal static bool IsParametricEqualizerBandTheSame(Zalsabex.Broker.Api.ParametricEqualizerBand first, Zalsabex.Broker.Api.ParametricEqualizerBand second)
		{
			// Frequency, Q and GainDb are compared with Equals, so no tolerance is applied here
			// and any difference makes the bands unequal.
			if (first.Type == second.Type &&
				first.Frequency.Equals(second.Frequency) &&
				first.Q.Equals(second.Q) &&
				first.GainDb.Equals(second.GainDb))
			{
				return true;
			}

			return false;
		}

		public override string ToString()
		{
			return $"OHDPreset[{_preset_id}, {_author}, {_details}]";
		}
	}
}
