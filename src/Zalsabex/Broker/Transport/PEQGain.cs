/*
 * Applies one dB gain to a chosen set of channels. The gain comes from "gain_db" in the filter
 * data and defaults to 0. SetGainDb changes it on the owning thread, writing both the field and
 * the data before calling Update. BuildImp takes the enabled channels from the snapshot array,
 * converts the gain to linear form, and builds a per-channel gain array with PeqChannelGain for a
 * ChannelGainStream.
 */
using Zalsabex.Audio;
using Base;
using Zalsabex.Concurrency;
using Zalsabex.JSONExtensions;
using Zalsabex.Media;
using Zalsabex.Broker.Api;
using System;
using System.Collections.Generic;
using System.Linq;
using Status = Base.Status;

namespace Zalsabex.Broker.Transport
{
	public class PEQGain : PEQFilterImpBase<PEQGain>, Zalsabex.Broker.Api.PEQGain
	{
		private double _gain_db;
		private Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PEQChannel> _channels;
		private PEQChannel[] _channels_threadsafe;

		public PEQGain(PEQItem item, JDictionary data) : base(item, data)
		{
			_gain_db = data.GetOptDouble("gain_db") ?? 0;
			// GetPEQChannels returns the API list and fills the snapshot array that BuildImp and
			// ChannelsUsed read.
			_channels = GetPEQChannels(out _channels_threadsafe);
		}

		public double GainDb => Read(self => self._gain_db);

		public void SetGainDb(double gain_db, ResultCallback cb_result)
		{
			Post(clientcx =>
			{
				// An equal gain skips the write and Update, but Success is still reported.
				if (gain_db != _gain_db)
				{
					WriteBarrier();
					_data["gain_db"] = _gain_db = gain_db;
					Update();
				}

				clientcx.Post(() =>
				{
					cb_result(Status.Success);
				});
			});
		}

		public override bool HasMQACompatibleDSP => true;
		public override bool HasMQAIncompatibleDSP => false;

		public override void Compute()
		{
			UpdatePEQChannels(_channels);
		}

		public override int ChannelsUsed => GetChannelsUsed(_channels_threadsafe);

		public DataList<Zalsabex.Broker.Api.PEQChannel> Channels => _channels;

		public override AudioStream BuildImp(AudioEnv env, AudioStream stream, List<SignalPathElement> signal_path)
		{
			// At 0 dB, or below when no channel is enabled, the input stream is returned with no
			// gain stage added.
			if (_gain_db == 0) return stream;

			var selected = new HashSet<int>(_channels_threadsafe
				.Where(x => x.IsEnabled)
				.Select(x => x.Channel.Channel));

			if (selected.Count == 0) return stream;

			var gains = PeqChannelGain.PerChannelLinearGain(
				stream.Format.Channels,
				selected,
				AudioStreamUtil.DbGainToLinearGain(_gain_db));

			return new ChannelGainStream(env, stream, gains);
		}

		private static Event<Action<Zalsabex.Broker.Api.PEQGain>> ChangedEvent = new Event<Action<Zalsabex.Broker.Api.PEQGain>>();

		event Action<Zalsabex.Broker.Api.PEQGain> Zalsabex.Broker.Api.PEQGain.Changed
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

	// Per-channel gain array: selected channels get linear_gain, all other
	// channels get unity (1.0). Length = channel_count.
	internal static class PeqChannelGain
	{
		/// <summary>
		/// Example: channel_count 4, selected {1, 3} and gain 0.5 give [1.0, 0.5, 1.0, 0.5].
		/// Selected indices at or above channel_count are ignored.
		/// </summary>
		public static double[] PerChannelLinearGain(
			int channel_count,
			System.Collections.Generic.IReadOnlySet<int> selected_channels,
			double linear_gain)
		{
			var gains = new double[channel_count];
			for (int ch = 0; ch < channel_count; ++ch)
			{
				gains[ch] = selected_channels.Contains(ch) ? linear_gain : 1.0;
			}
			return gains;
		}
	}
}
