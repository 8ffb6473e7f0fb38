/*
 * Inverts the polarity of enabled channels. GetPEQChannels supplies the channel list and its
 * snapshot array, and Compute refreshes the list through UpdatePEQChannels. BuildImp turns the
 * snapshot into one flag per stream channel for an InvertPhaseStream.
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

namespace Zalsabex.Broker.Transport
{
	public class PEQInvertPhase : PEQFilterImpBase<PEQInvertPhase>, Zalsabex.Broker.Api.PEQInvertPhase
	{
		private readonly Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PEQChannel> _channels;
		private PEQChannel[] _channels_threadsafe;

		public PEQInvertPhase(PEQItem item, JDictionary data) : base(item, data)
		{
			_channels = GetPEQChannels(out _channels_threadsafe);
		}

		public override int ChannelsUsed => GetChannelsUsed(_channels_threadsafe);

		public override AudioStream BuildImp(AudioEnv env, AudioStream stream, List<SignalPathElement> signal_path)
		{
			// With no enabled channel, the stream passes through with no extra stage.
			if (!_channels_threadsafe.Any(x => x.IsEnabled)) return stream;

			bool[] invert = new bool[stream.Format.Channels];

			// For each stream channel, the first entry with that index is used. A channel with no
			// entry, or a disabled one, stays false, and entries beyond the stream's channel count
			// are never looked at.
			for (int ch = 0; ch < stream.Format.Channels; ch++)
			{
				PEQChannel pch = _channels_threadsafe.Where(x => x.Channel.Channel == ch).FirstOrDefault();
				if (pch != null && pch.IsEnabled)
				{
					invert[ch] = true;
				}
			}

			return new InvertPhaseStream(env, stream, invert);
		}

		public override bool HasMQACompatibleDSP => true;
		public override bool HasMQAIncompatibleDSP => false;

		public override void Compute()
		{
			UpdatePEQChannels(_channels);
		}

		public DataList<Zalsabex.Broker.Api.PEQChannel> Channels => _channels;

		private static Event<Action<Zalsabex.Broker.Api.PEQInvertPhase>> ChangedEvent = new Event<Action<Zalsabex.Broker.Api.PEQInvertPhase>>();

		event Action<Zalsabex.Broker.Api.PEQInvertPhase> Zalsabex.Broker.Api.PEQInvertPhase.Changed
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
