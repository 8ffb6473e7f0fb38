/*
 * Configures a spatializer DSP stage and builds its audio chain. The constructor reads clamped
 * numeric settings and two preset selections from the persisted dictionary. Each setter runs
 * through Post, writes kdc and the field together, calls Update and reports back through
 * clientcx.Post, while property reads go through Read. BuildImp converts to float, optionally adds
 * IIR equalization, convolves with the preset filters, then convolves with a modified copy of the
 * HRTF filters. Parsed filter specs are cached in two lazy fields, which the preset and HRTF
 * setters clear so the next build parses again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zalsabex;
using Zalsabex.JSONExtensions;
using Zalsabex.Audio;
using Base;
using Base;
using Zalsabex.Concurrency;
using Zalsabex.Broker;
using Zalsabex.Broker.Api;
using Eldelin;

namespace Zalsabex.Broker.Transport
{
	/// <summary>
	/// Keeps settings in both kdc and private fields; the Min, Max and Default properties are the
	/// single source of the clamping ranges used by the constructor and the setters.
	/// </summary>
	public class AudezeSpatializerItem : DspConfigItemImpBase<AudezeSpatializerItem>, Zalsabex.Broker.Api.AudezeSpatializerItem
	{
		/// <summary>
		/// Static, so one event object serves every instance; OnChanged passes the firing instance
		/// to each handler.
		/// </summary>
		static Event<Action<Zalsabex.Broker.Api.AudezeSpatializerItem>> ChangedEvent = new Event<Action<Zalsabex.Broker.Api.AudezeSpatializerItem>>();

		AudezePreset _preset;
		AudezePreset _hrtf;
		double _bass_gain_db;
		double _resonance_frequency;
		double _resonance_gain_db;
		double _intertemporal_distance;
		double _crossfeed_gain_db;
		double _depth;

		/// <summary>
		/// Parsed convolution specs reused across builds; null means they have not been parsed
		/// since the last preset or HRTF change.
		/// </summary>
		IList<ConvolutionFilterSpec> _lazyspecs_preset;
		IList<ConvolutionFilterSpec> _lazyspecs_hrtf;

		/// <summary>
		/// Each numeric setting falls back to its default when absent, then is clamped to its
		/// range, so a stored depth of 150 becomes 100 and -3 becomes 0.
		/// </summary>
		public AudezeSpatializerItem(DspConfig config, JDictionary data) : base(config, data, true)
		{
			_bass_gain_db = kdc.GetOptDouble("bass_gain_db") ?? DefaultBassGainDb;
			if(_bass_gain_db < MinBassGainDb) { _bass_gain_db = MinBassGainDb; }
			if(_bass_gain_db > MaxBassGainDb) { _bass_gain_db = MaxBassGainDb; }

			_resonance_frequency = kdc.GetOptDouble("resonance_frequency") ?? DefaultResonanceFrequency;
			if(_resonance_frequency < MinResonanceFrequency) { _resonance_frequency = MinResonanceFrequency; }
			if(_resonance_frequency > MaxResonanceFrequency) { _resonance_frequency = MaxResonanceFrequency; }

			_resonance_gain_db = kdc.GetOptDouble("resonance_gain_db") ?? DefaultResonanceGainDb;
			if(_resonance_gain_db < MinResonanceGainDb) { _resonance_gain_db = MinResonanceGainDb; }
			if(_resonance_gain_db > MaxResonanceGainDb) { _resonance_gain_db = MaxResonanceGainDb; }

			_intertemporal_distance = data.GetOptDouble("intertemporal_distance") ?? DefaultIntertemporalDistance;
			if(_intertemporal_distance < MinIntertemporalDistance) { _intertemporal_distance = MinIntertemporalDistance; }
			if(_intertemporal_distance > MaxIntertemporalDistance) { _intertemporal_distance = MaxIntertemporalDistance; }

			_crossfeed_gain_db = kdc.GetOptDouble("crossfeed_gain_db") ?? DefaultCrossfeedGainDb;
			if(_crossfeed_gain_db < MinCrossfeedGainDb) { _crossfeed_gain_db = MinCrossfeedGainDb; }
			if(_crossfeed_gain_db > MaxCrossfeedGainDb) { _crossfeed_gain_db = MaxCrossfeedGainDb; }

			_depth = kdc.GetOptDouble("depth") ?? DefaultDepth;
			if(_depth < MinDepth) { _depth = MinDepth; }
			if(_depth > MaxDepth) { _depth = MaxDepth; }

			string presetkey = kdc.GetOptString("preset");
			string hrtfkey = kdc.GetOptString("hrtf");
			// FirstOrDefault yields null when the stored key is absent or unknown, and a preset
			// that is not yet downloaded is also dropped, so either case falls through to the
			// default selection below.
			_preset = _config.AudezePresets.AllSpatial.FirstOrDefault(x => x.PresetKey == presetkey);
			if(_preset != null && !_preset.IsDownloaded)
			{
				_preset = null;
			}
			_hrtf = _config.AudezePresets.AllHRTF.FirstOrDefault(x => x.PresetKey == hrtfkey);
			if(_hrtf != null && !_hrtf.IsDownloaded)
			{
				_hrtf = null;
			}
			// A missing selection goes through the setter with a no-op callback, so the default is
			// list-checked, downloaded and written to kdc like a user choice.
			if(_hrtf == null)
			{
				SetHRTF(_config.AudezePresets.AllHRTF.FirstOrDefault(x => x.PresetKey == "audeze_spatial_asymmetric"), _ => {});
			}
			if(_preset == null)
			{
				SetPreset(_config.AudezePresets.AllSpatial.FirstOrDefault(x => x.PresetKey == "audeze_spatial_lcd4"), _ => {});
			}
		}

		public override bool HasMQACompatibleDSP { get { return true; } }
		public override bool HasMQAIncompatibleDSP { get { return false; } }
		/// <summary>
		/// True because BuildImp always converts its input with EnsureFloatStream before filtering.
		/// </summary>
		public override bool RequiresFloatStream { get { return true; } }

		/* Preset */
		public bool SupportsPreset { get { return true; } }
		public Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AudezePreset> SupportedPresets
		{
			get
			{
				// Builds a new list on every call; SetPreset uses it to reject presets not in the
				// spatial set.
				return _config.AudezePresets.AllSpatial.Select(x => (Zalsabex.Broker.Api.AudezePreset)x).ToDataList();
			}
		}
		public Zalsabex.Broker.Api.AudezePreset Preset { get { return Read(self => self._preset); } }
		/// <summary>
		/// A null argument clears the selection and reports Success. A non-member preset gets
		/// InvalidArgument. Otherwise the preset is downloaded first, and only on success is it
		/// stored and the cache cleared. A failed download passes its result to the callback
		/// unchanged.
		/// </summary>
		public void SetPreset(Zalsabex.Broker.Api.AudezePreset apipreset, ResultCallback cb_result)
		{
			Post(delegate(ClientContext clientcx)
			{
				// The as cast turns any API object that is not this implementation's preset type
				// into null, which then takes the clearing branch.
				var preset = apipreset as AudezePreset;
				if(preset == null)
				{
					WriteBarrier();
					_preset = null;
					kdc.Remove ("preset");

					Update();
					clientcx.Post(() => cb_result (Status.Success));
					return;
				}

				if(!SupportedPresets.Contains(preset))
				{
					clientcx.Post(() => cb_result (Status.InvalidArgument));
					return;
				}

				preset.EnsureDownloaded(result =>
				{
					if(result.IsSuccess)
					{
						WriteBarrier();
						kdc["preset"] = preset.PresetKey;
						bool is_changed_from_null = (_preset == null) && (preset != null);
						_preset = preset;
						// Dropping the cached specs forces BuildImp to parse the new preset's
						// data.
						_lazyspecs_preset = null;

						// Going from no preset to one re-enables a disabled item through
						// SetEnabled; every other case just calls Update.
						if(!IsEnabled && is_changed_from_null) { SetEnabled(true); } else { Update(); }
						clientcx.Post(() => cb_result(Status.Success));
					}
					else
					{
						clientcx.Post(() => cb_result(result));
					}
				});
			});
		}

		/* HRTF */
		public bool SupportsHRTF { get { return true; } }
		public Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AudezePreset> SupportedHRTFs
		{
			get
			{
				return _config.AudezePresets.AllHRTF.Select(x => (Zalsabex.Broker.Api.AudezePreset)x).ToDataList();
			}
		}
		public Zalsabex.Broker.Api.AudezePreset HRTF { get { return Read(self => self._hrtf); } }
		/// <summary>
		/// Mirrors SetPreset, but validates against SupportedHRTFs and clears _lazyspecs_hrtf.
		/// </summary>
		public void SetHRTF(Zalsabex.Broker.Api.AudezePreset apihrtf, ResultCallback cb_result)
		{
			Post(delegate(ClientContext clientcx)
			{
				var hrtf = apihrtf as AudezePreset;
				if(hrtf == null)
				{
					WriteBarrier();
					_hrtf = null;
					kdc.Remove("hrtf");

					Update();
					clientcx.Post(() => cb_result(Status.Success));
					return;
				}

				if(!SupportedHRTFs.Contains(hrtf))
				{
					clientcx.Post(() => cb_result(Status.InvalidArgument));
					return;
				}

				hrtf.EnsureDownloaded(result =>
				{
					if(result.IsSuccess)
					{
						WriteBarrier();
						kdc["hrtf"] = hrtf.PresetKey;
						bool is_changed_from_null = (_hrtf == null) && (hrtf != null);
						_hrtf = hrtf;
						_lazyspecs_hrtf = null;

						if(!IsEnabled && is_changed_from_null) { SetEnabled(true); } else { Update(); }
						clientcx.Post(() => cb_result(Status.Success));
					}
					else
					{
						clientcx.Post(() => cb_result(result));
					}
				});
			});
		}

		/* BassGainDb */
		public bool SupportsBassGainDb { get { return true; } }
		public double DefaultBassGainDb { get { return 0; } }
		public double MaxBassGainDb { get { return 6; } }
		public double MinBassGainDb { get { return 0; } }
		public double BassGainDb { get { return Read(self => self._bass_gain_db); } }
		/// <summary>
		/// Values within 0.1 of a bound snap onto it, e.g. 0.05 becomes 0 and 5.95 or 7 becomes 6.
		/// A value equal to the current one reports Success without WriteBarrier or Update.
		/// </summary>
		public void SetBassGainDb(double value, ResultCallback cb_result)
		{
			Post(clientcx =>
			{
				if(value < MinBassGainDb + 0.1) { value = MinBassGainDb; }
				if(value > MaxBassGainDb - 0.1) { value = MaxBassGainDb; }

				if(value == _bass_gain_db) { clientcx.Post(() => cb_result(Status.Success)); return; }

				WriteBarrier();
				kdc["bass_gain_db"] = _bass_gain_db = value;

				Update();
				clientcx.Post(() => cb_result(Status.Success));
			});
		}

		/* ResonanceFrequency */
		public bool SupportsResonanceFrequency { get { return true; } }
		public double DefaultResonanceFrequency { get { return 4250; } }
		public double MaxResonanceFrequency { get { return 4750; } }
		public double MinResonanceFrequency { get { return 3570; } }
		public double ResonanceFrequency { get { return Read(self => self._resonance_frequency); } }
		public void SetResonanceFrequency(double value, ResultCallback cb_result)
		{
			Post(clientcx =>
			{
				// Same snapping as the other setters: 3570.05 becomes 3570 and 5000 becomes 4750.
				if (value < MinResonanceFrequency + 0.1) { value = MinResonanceFrequency; }
				if (value > MaxResonanceFrequency - 0.1) { value = MaxResonanceFrequency; }

				if (value == _resonance_frequency) { clientcx.Post(() => cb_result(Status.Success)); return; }

				WriteBarrier();
				kdc ["resonance_frequency"] = _resonance_frequency = value;

				Update();
				clientcx.Post(() => cb_result(Status.Success));
			});
		}

		/* ResonanceGainDb */
		public bool SupportsResonanceGainDb { get { return true; } }
		public double DefaultResonanceGainDb { get { return 0; } }
		public double MaxResonanceGainDb { get { return 6; } }
		public double MinResonanceGainDb { get { return -6; } }

		public double ResonanceGainDb { get { return Read(self => self._resonance_gain_db); } }
		public void SetResonanceGainDb(double value, ResultCallback cb_result)
		{
			Post(clientcx =>
			{
				// -5.95 snaps to -6, and anything above 5.9 becomes 6.
				if(value < (MinResonanceGainDb + 0.1)) { value = MinResonanceGainDb; }
				if(value > (MaxResonanceGainDb - 0.1)) { value = MaxResonanceGainDb; }

				if(value == _resonance_gain_db) { clientcx.Post(() => cb_result(Status.Success)); return; }

				WriteBarrier();
				kdc["resonance_gain_db"] = _resonance_gain_db = value;

				Update();
				clientcx.Post(() => cb_result(Status.Success));
			});
		}

		/* IntertemporalDistance */
		public bool SupportsIntertemporalDistance { get { return true; } }
		public double DefaultIntertemporalDistance { get { return 0; } }
		public double MaxIntertemporalDistance { get { return 5; } }
		public double MinIntertemporalDistance { get { return -5; } }
		public double IntertemporalDistance { get { return Read(self => self._intertemporal_distance); } }
		public void SetIntertemporalDistance(double value, ResultCallback cb_result)
		{
			Post(clientcx =>
			{
				// Snapped to [-5, 5]; BuildImp later rounds this value to a whole sample delay.
				if(value < MinIntertemporalDistance + 0.1) { value = MinIntertemporalDistance; }
				if(value > MaxIntertemporalDistance - 0.1) { value = MaxIntertemporalDistance; }

				if(value == _intertemporal_distance) { clientcx.Post(() => cb_result(Status.Success)); return; }

				WriteBarrier();
				kdc["intertemporal_distance"] = _intertemporal_distance = value;

				Update();
				clientcx.Post(() => cb_result(Status.Success));
			});
		}

		/* CrossfeedGainDb */
		public bool SupportsCrossfeedGainDb { get { return true; } }
		public double DefaultCrossfeedGainDb { get { return 0; } }
		public double MaxCrossfeedGainDb { get { return 0; } }
		public double MinCrossfeedGainDb { get { return -60; } }
		public double CrossfeedGainDb { get { return Read(self => self._crossfeed_gain_db); } }
		public void SetCrossfeedGainDb(double value, ResultCallback cb_result)
		{
			Post(clientcx =>
			{
				// Any value above -0.1 becomes 0, which BuildImp treats as leaving crossfeed
				// weights untouched.
				if(value < MinCrossfeedGainDb + 0.1) { value = MinCrossfeedGainDb; }
				if(value > MaxCrossfeedGainDb - 0.1) { value = MaxCrossfeedGainDb; }

				if(value == _crossfeed_gain_db) { clientcx.Post(() => cb_result(Status.Success)); return; }

				WriteBarrier();
				kdc["crossfeed_gain_db"] = _crossfeed_gain_db = value;

				Update();
				clientcx.Post(() => cb_result(Status.Success));
			});
		}

		/* Depth */
		public bool SupportsDepth { get { return true; } }
		public double DefaultDepth { get { return 100; } }
		public double MaxDepth { get { return 100; } }
		public double MinDepth { get { return 0; } }
		public double Depth { get { return Read(self => self._depth); } }
		public void SetDepth(double value, ResultCallback cb_result)
		{
			Post(clientcx =>
			{
				// 99.95 snaps to 100, the value at which BuildImp skips the windowing step
				// entirely.
				if(value < (MinDepth + 0.1)) { value = MinDepth; }
				if(value > (MaxDepth - 0.1)) { value = MaxDepth; }

				if(value == _depth) { clientcx.Post(() => cb_result(Status.Success)); return; }

				WriteBarrier();
				kdc["depth"] = _depth = value;

				Update();
				clientcx.Post(() => cb_result(Status.Success));
			});
		}

		/* Implementation */
		protected override AudioStream BuildImp(AudioEnv env, AudioStream stream, List<SignalPathElement> signal_path)
		{
			// We'll always want float streams
			stream = _config.EnsureFloatStream(env, stream, signal_path);

			// The chain order is float conversion, optional IIR, preset convolution, then HRTF
			// convolution, with crossfeed gain, depth windowing and delay applied to the HRTF
			// specs in that order.
			Debug.WriteDebug("[dsp/audeze] building spatial filter");

			// Spec the preset and hrtf filters
			if(_lazyspecs_preset == null)
			{
				// Parses once per cache reset and logs each parser error. result.Specs is cached
				// whatever IsSuccess says.
				var result = ConvolutionFilterParser.Parse(_preset.PresetKey + ".zip", _preset.PresetData);
				if(!result.IsSuccess)
				{
					Log.WriteWarning("[dspengine] failed to load convolution filter for preset {0}", _preset.PresetKey);
					foreach (var error in result.Errors) { Log.WriteWarning("[dspengine]     {0}", error); }
				}
				_lazyspecs_preset = result.Specs;
			}
			// Without preset specs the float-converted stream is returned with no spatial
			// filtering and no signal path entry.
			if(_lazyspecs_preset == null) { return stream; }

			if(_lazyspecs_hrtf == null)
			{
				var result = ConvolutionFilterParser.Parse(_hrtf.PresetKey + ".zip", _hrtf.PresetData);
				if(!result.IsSuccess)
				{
					Log.WriteWarning("[dspengine] failed to load convolution filter for hrtf {0}", _hrtf.PresetKey);
					foreach (var error in result.Errors) { Log.WriteWarning("[dspengine]     {0}", error); }
				}
				_lazyspecs_hrtf = result.Specs;
			}
			if(_lazyspecs_hrtf == null) { return stream; }

			// The IIR stage is added only when a gain is nonzero. The low shelf is fixed at 95 Hz,
			// and the resonance section uses _resonance_frequency. Both use the stream's sample
			// rate.
			if (_resonance_gain_db != 0.0 || _bass_gain_db != 0.0)
			{
				var first = new IIRStream(env, stream, null);
				var iir_spec = new IIRFilterSpec();
				if (_bass_gain_db != 0.0)
				{
					iir_spec.SecondOrderSections.Add(IIRFilter.LowShelf(95.0, stream.Format.SampleRate, 1.0, _bass_gain_db));
				}
				if (_resonance_gain_db != 0.0)
				{
					iir_spec.SecondOrderSections.Add(IIRFilter.EqualizeFrequency(_resonance_frequency, stream.Format.SampleRate, 2.5, _resonance_gain_db));
				}
				first.AddFilter(iir_spec);
				stream = first;
			}

			// First filter that applies the preset to build crossfeed headphone
			stream = new ConvolutionStream(env, stream, _lazyspecs_preset, 1.0, false);

			// Then apply the HRTF filters
			var specs = _lazyspecs_hrtf.Select(x => x.Clone()).ToList();
			// The HRTF specs were cloned just above, so the edits below never touch the cached
			// _lazyspecs_hrtf. A crossfeed path has exactly one input and one output on different
			// channels.
			bool IsCrossfeedPath(ConvolutionFilterPathSpec path) =>
				path.WeightedInputChannels.Count() == 1 &&
				path.WeightedOutputChannels.Count() == 1 &&
				path.WeightedInputChannels[0].Item1 != path.WeightedOutputChannels[0].Item1;

			// Squared sine that starts near 1 at n=0 and reaches sin²(π)=0 at n=N-1, giving a
			// fade-out over the kept samples.
			double HannRightSide(int N, int n) => Math.Pow(Math.Sin(Math.PI * (N + n) / (2.0 * N - 1.0)), 2);

			/* CrossfeedGainDb */
			if(_crossfeed_gain_db != 0.0)
			{
				// Replaces, rather than scales, the output weight of every crossfeed path with
				// this linear gain.
				var crossfeed_gain = AudioStreamUtil.DbGainToLinearGain(_crossfeed_gain_db);
				foreach(var spec in specs)
				{
					foreach(var path in spec.FilterPathSpecs)
					{
						if (IsCrossfeedPath(path))
						{
							Log.WriteDebug("[dsp/audeze] applying gain {0} to crossfeed path", crossfeed_gain);
							var fr = path.WeightedOutputChannels[0];
							path.WeightedOutputChannels[0] = Tuple.Create(fr.Item1, crossfeed_gain);
						}
					}
				}
			}

			/* Depth */
			if (_depth != 100.0)
			{
				// Depth maps linearly to a window of 512 to 24000 samples. Depth 50 gives 512 +
				// 23488*0.5 = 12256, and depth 0 gives 512. Every response is cut to that length
				// and faded, so it must hold at least window_size samples.
				double scaled = _depth / 100.0;
				int window_size = (int)(512 + (24000 - 512) * scaled);
				Log.WriteDebug("[dsp/audeze] applying depth/ambience adjustment window_size={0}", window_size);

				foreach(var spec in specs)
				{
					foreach(var path in spec.FilterPathSpecs)
					{
						var new_filter = new double[window_size];
						for(int i = 0; i < window_size; i++)
						{
							new_filter[i] = HannRightSide(window_size, i) * path.ImpulseResponse[i];
						}
						Log.WriteDebug("[dsp/audeze]     applied window to filter for {0}=>{1}", path.WeightedInputChannels[0].Item1, path.WeightedOutputChannels[0].Item1);
						path.ImpulseResponse = new_filter;
					}
				}
			}

			/* IntertemporalDistance */
			if (_intertemporal_distance != 0.0)
			{
				// Rounded to whole samples: 2.6 becomes 3 and -2.4 becomes -2.
				int delay = (int)Math.Round(_intertemporal_distance);
				Log.WriteDebug("[dsp/audeze] ITD sample delay {0}", delay);

				// For a positive delay, crossfeed responses are shifted later by delay samples and
				// direct paths are zero-padded at the end. With length 1000 and delay 3, both end
				// up 1003 samples long.
				if (delay > 0)
				{
					foreach(var spec in specs)
					{
						foreach(var path in spec.FilterPathSpecs)
						{
							if(IsCrossfeedPath(path))
							{
								var new_response = new double[path.ImpulseResponse.Length + delay];
								for(int i = 0; i < path.ImpulseResponse.Length; i++)
								{
									new_response[i + delay] = path.ImpulseResponse[i];
								}
								path.ImpulseResponse = new_response;
							}
							else
							{
								var new_response = new double[path.ImpulseResponse.Length + delay];
								for(int i = 0; i < path.ImpulseResponse.Length; i++)
								{
									new_response[i] = path.ImpulseResponse[i];
								}
								path.ImpulseResponse = new_response;
							}
						}
					}
				}
				else
				{
					// For a negative delay, only crossfeed responses change. With delay -2, new[0]
					// takes IR[2], the first two samples are dropped and the last two become zero,
					// keeping the length unchanged.
					foreach(var spec in specs)
					{
						foreach(var path in spec.FilterPathSpecs)
						{
							if(IsCrossfeedPath(path))
							{
								var new_response = new double[path.ImpulseResponse.Length];
								for(int i = 0; i < path.ImpulseResponse.Length + delay; i++)
								{
									new_response[i] = path.ImpulseResponse[i - delay];
								}
								path.ImpulseResponse = new_response;
							}
						}
					}
				}
			}

			// At last apply the HRTF filter
			stream = new ConvolutionStream(env, stream, specs, 1.0, false);

			// Recorded only when both convolutions were added.
			signal_path.Add(new DspSignalPathElement(Zalsabex.Broker.Api.SignalPathQuality.HighQuality, "audeze_spatializer", null));

			return stream;
		}

		/// <summary>
		/// Explicit interface event that stores handlers on the shared static ChangedEvent.
		/// </summary>
		event Action<Zalsabex.Broker.Api.AudezeSpatializerItem> Zalsabex.Broker.Api.AudezeSpatializerItem.Changed
		{
			add { AddHandler(ChangedEvent, value); }
			remove { RemoveHandler(ChangedEvent, value); }
		}
		/// <summary>
		/// Notifies this item's Changed subscribers before the base class handling runs.
		/// </summary>
		protected override void OnChanged()
		{
			FireEvent(ChangedEvent, h => h(this));
			base.OnChanged();
		}
	}
}
