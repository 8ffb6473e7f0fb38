/*
 * Mutes the enabled channels by remapping them. BuildImp starts from an identity channel map,
 * blanks the entries of enabled channels, and wraps the stream in a ChannelMappingStream that
 * keeps the input layout. Compute refreshes the channel list through UpdatePEQChannels.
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
	public class PEQMute : PEQFilterImpBase<Zalsabex.Broker.Transport.PEQMute>, Zalsabex.Broker.Api.PEQMute
	{
		private readonly Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PEQChannel> _channels;
		private PEQChannel[] _channels_threadsafe;

		public PEQMute(PEQItem item, JDictionary data) : base(item, data)
		{
			_channels = GetPEQChannels(out _channels_threadsafe);
		}

		public override bool HasMQACompatibleDSP => true;
		public override bool HasMQAIncompatibleDSP => false;

		public override int ChannelsUsed => GetChannelsUsed(_channels_threadsafe);

		public override AudioStream BuildImp(AudioEnv env, AudioStream stream, List<SignalPathElement> signal_path)
		{
			// With no enabled channel, the stream is returned unchanged and no mapping stage is
			// built.
			if (!_channels_threadsafe.Any(x => x.IsEnabled)) return stream;

			int?[] maps = new int?[stream.Format.Channels];

			for (int ch = 0; ch < stream.Format.Channels; ch++)
			{
				// Each entry starts as its own index, and an enabled channel's entry becomes null.
				// For example, 4 channels with channel 2 enabled give [0, 1, null, 3].
				maps[ch] = ch;

				var pch = _channels_threadsafe.Where(x => x.Channel.Channel == ch).FirstOrDefault();
				if (pch != null && pch.IsEnabled)
				{
					maps[ch] = null;
				}
			}

			return new ChannelMappingStream(env, stream, maps, stream.Format.ChannelLayout);
		}

		public override void Compute()
		{
			UpdatePEQChannels(_channels);
		}

		public Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PEQChannel> Channels => _channels;

		private static Event<Action<Zalsabex.Broker.Api.PEQMute>> ChangedEvent = new Event<Action<Zalsabex.Broker.Api.PEQMute>>();

		event Action<Zalsabex.Broker.Api.PEQMute> Zalsabex.Broker.Api.PEQMute.Changed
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
