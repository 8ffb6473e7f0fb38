using Base;
using Eldelin;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Zalsabex.Broker.Music
{
	/// <summary>
	/// Production storage for the Phase 0 completion marker.
	///
	/// The marker is the registry value Product="Core", Key="phase0_census_completed",
	/// holding a one-line JSON document with the latest completed epoch and the
	/// history of completions.
	///
	/// What Write does with a newer epoch over an older one is not "replace": the
	/// existing history is kept and the new completion appended to it. The history
	/// is never trimmed.
	/// </summary>
	internal sealed class RegistryPhase0CensusMarkerStore : IPhase0CensusMarkerStore
	{
		public const string RegistryProduct = "Core";
		public const string RegistryKey = "phase0_census_completed";

		private const string LatestEpochField = "latest_epoch";
		private const string HistoryField = "history";
		private const string EpochField = "epoch";
		private const string CompletedAtField = "completed_at";

		// An overridden root: when set, the marker is read and written under this
		// root instead of the default one.
		private readonly string _root;

		public RegistryPhase0CensusMarkerStore()
			: this(root: null)
		{
		}

		public RegistryPhase0CensusMarkerStore(string root)
		{
			_root = root;
		}

		// One access goes through this rather than a cached instance, so an override
		// and the normal resolution share no state between calls.
		private EldelinRegistry _Registry()
		{
			// A null root picks the default location; an empty string still counts as an override.
			if (_root != null)
				return new EldelinRegistry(_root, RegistryProduct, RegistryKey);
			return new EldelinRegistry(RegistryProduct, RegistryKey);
		}

		public Phase0CensusMarker Read()
		{
			var reg = _Registry();
			if (! reg.Exists)
				return Phase0CensusMarker.Absent();

			string raw = reg.String;
			// An empty value counts as Absent rather than Unreadable, so it logs nothing, though
			// either way the epoch stays due.
			if (string.IsNullOrEmpty(raw))
				return Phase0CensusMarker.Absent();	// an empty value

			var d = JSON.JsonDecode(raw) as JDictionary;
			if (d == null)
			{
				Log.WriteWarning("[phase0census] marker did not parse as JSON, treating as still due: " + RegistryKey);
				return Phase0CensusMarker.Unreadable();
			}

			int latest;
			if (! _TryReadInt(d, LatestEpochField, out latest))
			{
				Log.WriteWarning("[phase0census] marker has no usable latest_epoch, treating as still due");
				return Phase0CensusMarker.Unreadable();
			}

			object history_raw;
			// The pattern match binds history only when the value is a JList; any other JSON type
			// takes the Unreadable path.
			if (! d.TryGetValue(HistoryField, out history_raw) || ! (history_raw is JList history))
			{
				// Not "no completions": a marker with a latest_epoch but no
				// usable history is treated as damaged, so the epoch stays due.
				Log.WriteWarning("[phase0census] marker has no usable history, treating as still due");
				return Phase0CensusMarker.Unreadable();
			}

			var completions = new List<Phase0CensusCompletion>(history.Count);
			foreach (object entry in history)
			{
				var e = entry as JDictionary;
				int epoch;
				// Dropping a malformed entry keeps the rest, so the next Write rewrites history
				// without it.
				if (e == null || ! _TryReadInt(e, EpochField, out epoch))
					continue;	// skip a malformed line
				completions.Add(new Phase0CensusCompletion
				{
					Epoch = epoch,
					CompletedUtc = _ReadTime(e)
				});
			}
			// latest is taken from latest_epoch as written and is not checked against the history
			// entries.
			return Phase0CensusMarker.Present(latest, completions);
		}

		public void Write(int epoch, DateTime completed_utc)
		{
			// Read, then write, is not atomic: two writers at once can each append to the same old
			// history and one completion is lost.
			Phase0CensusMarker current = Read();
			var history = new JList();
			// A Present marker keeps its history; an Absent or Unreadable one
			// starts ours fresh rather than preserving something unreadable.
			if (current.State == Phase0CensusMarkerState.Present)
				foreach (Phase0CensusCompletion c in current.History)
					history.Add(_Encode(c.Epoch, c.CompletedUtc));
			// Appended rather than replacing what is there: an older epoch's
			// completion stays in the history.
			history.Add(_Encode(epoch, completed_utc));

			var doc = new JDictionary();
			// latest_epoch becomes whatever epoch is passed in, even one older than the current
			// value; the history still keeps both.
			doc[LatestEpochField] = epoch;
			doc[HistoryField] = history;
			_Registry().String = doc.ToOneLine();
		}

		private static JDictionary _Encode(int epoch, DateTime completed_utc)
		{
			var e = new JDictionary();
			e[EpochField] = epoch;
			// The round-trip "o" format keeps the DateTimeKind, which _ReadTime restores with
			// RoundtripKind.
			e[CompletedAtField] = completed_utc.ToString("o", CultureInfo.InvariantCulture);
			return e;
		}

		// A value holding the wrong JSON type is the same thing as holding garbage.
		// Convert rather than cast, because the decoded number type may vary.
		private static bool _TryReadInt(JDictionary d, string field, out int value)
		{
			value = 0;
			object v;
			if (! d.TryGetValue(field, out v) || v == null)
				return false;
			try
			{
				// Convert accepts numeric strings and fractional numbers, e.g. "7" gives 7 and 7.6
				// rounds to 8; overflow or non-numeric values land in the catch.
				value = Convert.ToInt32(v, CultureInfo.InvariantCulture);
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		private static DateTime _ReadTime(JDictionary e)
		{
			object v;
			if (e.TryGetValue(CompletedAtField, out v) && v is string s)
			{
				try
				{
					return DateTime.Parse(s, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
				}
				catch (Exception)
				{
					// An unparsable timestamp must not make an otherwise-valid
					// entry unreadable: the suppression decision reads only the
					// epoch, which is intact.
				}
			}
			// A missing or unparsable time yields DateTime.MinValue, and the next Write encodes
			// that back.
			return default;
		}
	}
}
