/*
 * Per-channel delay filter for a PEQ item. The constructor reads the "rules" list from the filter
 * data and creates one PEQDelayRule for each channel in DspConfig.DspChannels_GlobalAll. A channel
 * with no stored entry gets 0 ms. Rules sit in a shared list tied to the transport thread and are
 * copied into a plain array, which ChannelsUsed and BuildImp read. A client changes a delay
 * through PEQDelayRule.SetDelayMs, which writes the value on the owning thread and then calls
 * UpdateRules to rewrite the stored list, refresh the array and call Update. BuildImp turns each
 * rule into a sample count and wraps the stream in a ChannelDelayStream.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zalsabex.Audio;
using Base;
using Zalsabex.Concurrency;
using Zalsabex.JSONExtensions;
using Zalsabex.Logging;
using Zalsabex;
using Zalsabex.Broker.Api;

namespace Zalsabex.Broker.Transport
{
	public class PEQDelay : PEQFilterImpBase<PEQDelay>, Zalsabex.Broker.Api.PEQDelay
	{
		/// <summary>
		/// Snapshot of _rules, rebuilt in the constructor and after every UpdateRules, so readers
		/// never walk the shared list.
		/// </summary>
		private PEQDelayRule[] _rules_threadsafe;

		private SharedList<Zalsabex.Broker.Api.PEQDelayRule, TransportThread> _rules = new SharedList<Zalsabex.Broker.Api.PEQDelayRule, TransportThread>();

		public PEQDelay(PEQItem item, JDictionary data) : base(item, data)
		{
			var list = _data.GetOptList("rules") ?? new JList();

			foreach (var ch in DspConfig.DspChannels_GlobalAll)
			{
				// Stored entries are matched by their "channel" integer, and if several share a
				// channel the first one wins.
				var obj = list.Where((object x) => x.GetInt("channel") == ch.Channel).FirstOrDefault();
				var rule = new PEQDelayRule(this, ch);
				if (obj != null) rule.DelayMs = obj.GetOptDouble("delay_ms") ?? 0;
				_rules.Add(rule);
			}

			_rules_threadsafe = _rules.Select(x => (PEQDelayRule)x).ToArray();
		}

		public override bool HasMQACompatibleDSP => true;
		public override bool HasMQAIncompatibleDSP => true;

		/// <summary>
		/// Gives one past the highest channel index with a non-zero delay. For example, delays on
		/// channels 1 and 4 give 5, and all-zero delays give 0.
		/// </summary>
		public override int ChannelsUsed
		{
			get
			{
				int max_channel = 0;
				foreach (var rule in _rules_threadsafe)
				{
					if (rule.DelayMs != 0)
					{
						max_channel = Math.Max(rule.Channel.Channel + 1, max_channel);
					}
				}
				return max_channel;
			}
		}

		/// <summary>
		/// A rule is hidden when its channel index is at or above max(8, MaxChannelCount), unless
		/// ShowAllChannels is set. For a 2-channel item, channels 0–7 stay visible and channel 8 is
		/// hidden.
		/// </summary>
		public override void Compute()
		{
			int maxch = _item.MaxChannelCount;
			foreach (PEQDelayRule rule in _rules)
			{
				if (_item.ShowAllChannels)
				{
					rule.SetIsHidden(false);
				}
				else
				{
					rule.SetIsHidden(rule.Channel.Channel >= Math.Max(8, maxch));
				}
			}
		}

		private static Event<Action<Zalsabex.Broker.Api.PEQDelay>> ChangedEvent = new Event<Action<Zalsabex.Broker.Api.PEQDelay>>();

		event Action<Zalsabex.Broker.Api.PEQDelay> Zalsabex.Broker.Api.PEQDelay.Changed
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

		public DataList<Zalsabex.Broker.Api.PEQDelayRule> Rules => _rules;

		internal void UpdateRules()
		{
			// The existing list object, or a new one if none is stored, is cleared and refilled in
			// _rules order, so every rule is written out with its current DelayMs.
			var list = _data.GetOptList("rules") ?? new JList();

			list.Clear();

			foreach (var rule in this._rules)
			{
				list.Add(new JDictionary() {
						{ "channel", rule.Channel.Channel },
						{ "delay_ms", rule.DelayMs },
					});
			}

			// Assigning back is what stores a newly created list in the data.
			_data["rules"] = list;

			// Update cached threadsafe array after modifying _rules
			_rules_threadsafe = _rules.Select(x => (PEQDelayRule)x).ToArray();
			// Update runs last, after both the data and the snapshot array hold the new delays.
			Update();
		}

		public override AudioStream BuildImp(AudioEnv env, AudioStream stream, List<SignalPathElement> signal_path)
		{
			// Build the per-channel delay array
			// NOTE: Not blindly using only non-zero delays, as they can also be used to explicitly assign speakers to channels
			int[] delays = new int[stream.Format.Channels];
			// The array length follows the stream's channel count. Rules for channels beyond it
			// are skipped, and channels without a rule stay at 0.
			foreach (var rule in _rules_threadsafe)
			{
				if (rule.Channel.Channel < delays.Length)
				{
					// Milliseconds times 1e6 gives nanoseconds (1.5 ms → 1,500,000 ns), which
					// NsToSamples converts for the stream format before the value is truncated to
					// int.
					delays[rule.Channel.Channel] = (int)stream.Format.NsToSamples((long)(rule.DelayMs * 1e6));
				}
			}

			return new ChannelDelayStream(env, stream, delays);
		}

		protected override void OnChanged()
		{
			FireEvent(ChangedEvent, h => h(this));
			base.OnChanged();
		}
	}

	/// <summary>
	/// Holds one channel's delay and hidden flag for its owning PEQDelay. Writes happen inside
	/// posted callbacks, and API reads go through Read.
	/// </summary>
	public class PEQDelayRule : SharedObject<PEQDelayRule, TransportThread>, Zalsabex.Broker.Api.PEQDelayRule
	{
		private readonly PEQDelay _filter;
		private readonly DspChannel _channel;
		private double _delay_ms = 0;
		private bool _ishidden = false;

		public PEQDelayRule(PEQDelay filter, DspChannel channel)
		{
			_filter = filter;
			_channel = channel;
		}

		public DspChannel Channel => _channel;

		bool Zalsabex.Broker.Api.PEQDelayRule.IsHidden => Read(self => self._ishidden);

		internal bool IsHidden => _ishidden;

		/// <summary>
		/// Raises Changed only when the flag actually flips, with WriteBarrier before the write.
		/// </summary>
		internal void SetIsHidden(bool hidden)
		{
			if (hidden != _ishidden)
			{
				WriteBarrier();
				_ishidden = hidden;
				OnChanged();
			}
		}

		/// <summary>
		/// Internal accessor with no barrier and no event, used while loading rules and when the
		/// owning filter builds its array and data.
		/// </summary>
		internal double DelayMs
		{
			get
			{
				return _delay_ms;
			}
			set
			{
				_delay_ms = value;
			}
		}

		double Zalsabex.Broker.Api.PEQDelayRule.DelayMs => Read(self => self._delay_ms);

		/// <summary>
		/// Runs the change on the rule's thread. An equal delay skips the write, UpdateRules and
		/// Changed, but Success is still posted back to the client context.
		/// </summary>
		public void SetDelayMs(double delay, ResultCallback cb_result)
		{
			Post(clientcx =>
			{
				if (_delay_ms != delay)
				{
                    WriteBarrier();
					_delay_ms = delay;
					// Must follow the write to _delay_ms, because UpdateRules serialises each
					// rule's current DelayMs.
					_filter.UpdateRules();
					OnChanged();
				}

				clientcx.Post(() =>
				{
					cb_result(Status.Success);
				});
			});
		}

		private static Event<Action<Zalsabex.Broker.Api.PEQDelayRule>> ChangedEvent = new Event<Action<Zalsabex.Broker.Api.PEQDelayRule>>();

		public event Action<Zalsabex.Broker.Api.PEQDelayRule> Changed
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

		private void OnChanged()
		{
			FireEvent(ChangedEvent, h => h(this));
		}
	}
}
