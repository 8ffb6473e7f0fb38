/*
 * Holds a Radiance filter choice, a mix value and a target curve, each stored in kdc. The
 * constructor reads "filter", "mix" (default 1.0) and "target_curve" (default "flat"), and
 * resolves the filter id against AvailableFilters. Each setter runs on the item's thread: an equal
 * value just reports Success, otherwise it calls WriteBarrier, writes the field and kdc, and calls
 * Update(null, false). BuildImp returns the input stream as is, so these settings do not change
 * the audio built here.
 */
using Zalsabex.Audio;
using Base;
using Zalsabex.Concurrency;
using Zalsabex.JSONExtensions;
using Zalsabex.Broker.Api;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zalsabex.Broker.Transport
{
	public class RadianceItem : DspConfigItemImpBase<RadianceItem>, Zalsabex.Broker.Api.RadianceItem
	{
		public RadianceItem(DspConfig config, JDictionary data) : base(config, data, true)
		{
			_filterid = kdc.GetOptString("filter");
			// If the id is unknown, or matches an object that is not a RadianceFilter, _filter is
			// null while _filterid keeps the stored id.
			_filter = AvailableFilters.FirstOrDefault(x => x.FilterId == _filterid) as RadianceFilter;
			_mix = kdc.GetOptDouble("mix") ?? 1.0;
			_target_curve = kdc.GetOptString("target_curve") ?? TargetCurveFlat;
		}

		public DataList<Zalsabex.Broker.Api.RadianceFilter> AvailableFilters => _config._module.RadianceFilters.All;

		public bool IsLicensed { get; }

		public bool SupportsMix => true;

		public double Mix => _mix;

		public void SetMix(double value, ResultCallback cb_result)
		{
			Post(clientcx =>
			{
				if (_mix == value)
				{
					clientcx.Post(() =>
					{
						cb_result(Status.Success);
					});
					return;
				}

				WriteBarrier();
				kdc["mix"] = _mix = value;
				Update(null, false);

				clientcx.Post(() =>
				{
					cb_result(Status.Success);
				});
			});
		}

		public bool SupportsTargetCurve => true;

		/// <summary>
		/// A new two-entry list is built on every access.
		/// </summary>
		public DataList<string> SupportedTargetCurves => new string[] { TargetCurveFlat, TargetCurveHarman }.ToDataList();

		private string _target_curve;

		public string TargetCurve => Read(self => self._target_curve);

		public void SetTargetCurve(string value, ResultCallback cb_result)
		{
			Post(clientcx =>
			{
				if (_target_curve == value)
				{
					clientcx.Post(() =>
					{
						cb_result(Status.Success);
					});
					return;
				}

				WriteBarrier();
				kdc["target_curve"] = _target_curve = value;
				Update(null, false);

				clientcx.Post(() =>
				{
					cb_result(Status.Success);
				});
			});
		}

		private string _filterid;
		private RadianceFilter _filter;
		private double _mix;
		private const string TargetCurveFlat = "flat";
		private const string TargetCurveHarman = "harman";

		public Zalsabex.Broker.Api.RadianceFilter Filter => Read(self => self._filter);

		public void SetFilter(Zalsabex.Broker.Api.RadianceFilter filter, ResultCallback cb_result)
		{
			Post(clientcx =>
			{
				// The comparison is by id, so another object with the same FilterId counts as
				// unchanged, and null against a null id does too.
				string filterid = filter?.FilterId;
				if (filterid == _filterid)
				{
					clientcx.Post(() =>
					{
						cb_result(Status.Success);
					});
					return;
				}

				// A null filter clears both the ID and the reference. These filter changes are
				// written to kdc.
				WriteBarrier();
				if (filterid == null)
				{
					kdc["filter"] = _filterid = null;
					_filter = null;
					Update(null, false);
				}
				else
				{
					kdc["filter"] = _filterid = filterid;
					// If the given object is not this layer's RadianceFilter, _filter becomes null
					// while the id is still written to kdc.
					_filter = filter as RadianceFilter;
					Update(null, false);
				}

				clientcx.Post(() =>
				{
					cb_result(Status.Success);
				});
			});
		}

		public override bool HasMQACompatibleDSP => true;
		public override bool HasMQAIncompatibleDSP => false;
		/// <summary>
		/// RequiresFloatStream is true even though BuildImp adds no stage here.
		/// </summary>
		public override bool RequiresFloatStream => true;

		protected override AudioStream BuildImp(AudioEnv env, AudioStream stream, List<SignalPathElement> signal_path)
		{
			return stream;
		}

		//-------------------------------
		// Events

		private static Event<Action<Zalsabex.Broker.Api.RadianceItem>> ChangedEvent = new Event<Action<Zalsabex.Broker.Api.RadianceItem>>();

		event Action<Zalsabex.Broker.Api.RadianceItem> Zalsabex.Broker.Api.RadianceItem.Changed
		{
			add
			{
				AddHandler(ChangedEvent, value);
			}
			remove
			{
				RemoveHandler(ChangedEvent, value);
			}
		}

		protected override void OnChanged()
		{
			FireEvent(ChangedEvent, h => h(this));
			base.OnChanged();
		}
	}
}
