/*
 * Opens playable audio signals from URLs and holds transport helpers. AudioSignalFactory.Create
 * matches the URL scheme to a signal type on a thread-pool worker and may wrap it in a format
 * detector. It normalizes the reported format name and posts either the result or a status back
 * through the caller's CallingThread. TransportUtil holds gain conversions, display-name and
 * analytics checks, and SmartShuffle. SmartShuffle splits items into fresh and recently played by
 * latest play time, spread-shuffles each group by artist and album, puts fresh items first, and
 * logs how the order came out.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using Zalsabex.Audio.Valbedor;
using Zalsabex.Broker.Api;
using Zalsabex;
using Zalsabex;
using Zalsabex.BitsManagement;
using Zalsabex.Logging;
using Zalsabex.Media;
using Eldelin;
using System.Runtime.CompilerServices;
using Zalsabex.Audio;
using Base;
using Debug = Eldelin.Debug;
using Status = Base.Status;

namespace Zalsabex.Broker.Transport
{
	public static class AudioSignalFactory
	{
		/// <summary>
		/// Returns at once; the signal is built on a thread-pool worker and cb_result is invoked
		/// through cx.Post with either the created result or a status. A signal is only disposed
		/// here when a failure follows its creation; on success it passes to the receiver.
		/// </summary>
		public static void Create(string url, ResultCallback<AudioSignalCreateResult> cb_result, CacheHints cachehints = null)
		{
			url = url.Trim();
			// match it and create the correct signal.
			CallingThread.Current.DoThreadPoolWork(delegate(CallingThread cx)
			{
				AudioSignalCreateResult audioSignalCreateResult = new AudioSignalCreateResult();
				try
				{
					try
					{
						IAudioSignal audioSignal;
						bool useFormatDetector;
						if (url.StartsWith("channel://", StringComparison.Ordinal))
						{
							url = UrlEncoding.Decode(url.Substring("channel://".Length));
							useFormatDetector = false;
							if (url.StartsWith("icy://", StringComparison.Ordinal))
							{
								// Format and Subtitle are read from the ICY signal right after it
								// opens, so Subtitle is only the metadata seen at creation time.
								IcyAudioSignal icyAudioSignal = new IcyAudioSignal(ClientUserAgent.Instance, url, true);
								audioSignalCreateResult.Format = icyAudioSignal.StreamFormat.ToString();
								useFormatDetector = useFormatDetector || FileFormatAllowsDetector(icyAudioSignal.StreamFormat);
								// Format names are compared lowercased and container variants are
								// reported as their codec: AdtsAac becomes Aac and OggFlac becomes
								// Flac, while every other format keeps its ToString name. The same
								// mapping repeats in the hls and .m3u8 branches.
								if (audioSignalCreateResult.Format.ToLowerInvariant() == "adtsaac")
								{
									audioSignalCreateResult.Format = "Aac";
								}
								if (audioSignalCreateResult.Format.ToLowerInvariant() == "oggflac")
								{
									audioSignalCreateResult.Format = "Flac";
								}
								// The buffered wrapper, not the raw ICY signal, is what gets
								// returned or detector-wrapped.
								audioSignal = new BufferedAudioSignal(icyAudioSignal, 4000, 30000);
								audioSignalCreateResult.Subtitle = icyAudioSignal.LastIcyMetadata;
							}
							else
							{
								if (!url.StartsWith("hls://", StringComparison.Ordinal))
								{
									throw new Exception("unrecognized channel url: " + LogRedaction.UrlForLog(url));
								}
								HLSAudioSignal hlsaudioSignal = new HLSAudioSignal(UrlEncoding.Decode(url.Substring("hls://".Length)));
								audioSignalCreateResult.Format = hlsaudioSignal.StreamFormat.ToString();
								useFormatDetector = FileFormatAllowsDetector(hlsaudioSignal.StreamFormat);
								if (audioSignalCreateResult.Format.ToLowerInvariant() == "adtsaac")
								{
									audioSignalCreateResult.Format = "Aac";
								}
								if (audioSignalCreateResult.Format.ToLowerInvariant() == "oggflac")
								{
									audioSignalCreateResult.Format = "Flac";
								}
								audioSignal = new BufferedAudioSignal(hlsaudioSignal, 4000, 30000);
							}
							// Wrapping happens only for formats FileFormatAllowsDetector accepts.
							// If the FormatDetectAudioSignal constructor throws, the inner signal
							// is disposed before rethrowing so it does not stay open, and the
							// catches below map the exception to a status.
							if (useFormatDetector)
							{
								FormatDetectAudioSignal signal;
								try
								{
									signal = new FormatDetectAudioSignal(audioSignal, 2.0);
								}
								catch
								{
									((IDisposable)audioSignal).Dispose();
									throw;
								}
								audioSignalCreateResult.Signal = signal;
							}
							else
							{
								audioSignalCreateResult.Signal = audioSignal;
							}
						}
						else if (url.StartsWith("silence://", StringComparison.Ordinal))
						{
							audioSignalCreateResult.Signal = new SilenceAudioSignal(url);
							audioSignalCreateResult.Format = "Pcm";
						}
						else if (url.StartsWith("test://", StringComparison.Ordinal))
						{
							audioSignalCreateResult.Signal = new TestAudioSignal(url);
							audioSignalCreateResult.Format = "Pcm";
						}
						else if (url.Contains(".m3u8"))
						{
							// .m3u8 anywhere in a non-channel URL selects the AES HLS signal,
							// which is returned without buffering or detector wrapping.
							AESHLSAudioSignal aeshlsaudioSignal = new AESHLSAudioSignal(url);
							audioSignalCreateResult.Format = aeshlsaudioSignal.StreamFormat.ToString();
							if (aeshlsaudioSignal.StreamFormat.ToString().ToLowerInvariant() == "adtsaac")
							{
								audioSignalCreateResult.Format = "Aac";
							}
							if (aeshlsaudioSignal.StreamFormat.ToString().ToLowerInvariant() == "oggflac")
							{
								audioSignalCreateResult.Format = "Flac";
							}
							audioSignalCreateResult.Signal = aeshlsaudioSignal;
						}
						else
						{
							// Any other URL goes to the media decoder together with the caller's
							// cachehints, which may be null.
							MediaDecoderAudioSignal mediaDecoderAudioSignal = new MediaDecoderAudioSignal(url, cachehints);
							audioSignalCreateResult.Format = mediaDecoderAudioSignal.FileFormat.ToString();
							// Same detector wrapping and dispose-on-failure rule as the channel
							// branch, applied to the decoded file's format.
							if (FileFormatAllowsDetector(mediaDecoderAudioSignal.FileFormat))
							{
								FormatDetectAudioSignal signal2;
								try
								{
									signal2 = new FormatDetectAudioSignal(mediaDecoderAudioSignal, 2.0);
								}
								catch
								{
									((IDisposable)mediaDecoderAudioSignal).Dispose();
									throw;
								}
								audioSignalCreateResult.Signal = signal2;
							}
							else
							{
								audioSignalCreateResult.Signal = mediaDecoderAudioSignal;
							}
						}
					}
					catch (RemoteLoadTimeoutException e)
					{
						// Catch order matters: timeouts map to MediaTooSlow, corrupt media to
						// CorruptMedia, I/O, socket and HLS fetch failures to IOError, and logout
						// to NotLoggedIn. Only what none of these match reaches the general catch
						// as UnexpectedError. Each handler returns after posting, so the success
						// post is skipped.
						Debug.WriteWarning("[zoneplayer] Remote Load Failure While Opening Sound: " + LogRedaction.UrlForLog(url) + ": " + e.Message);
						cx.Post(delegate ()
						{
							cb_result(AudioSignalStatus.MediaTooSlow);
						}, null, null);
						return;
					}
					catch (CorruptMediaException)
					{
						Debug.WriteWarning("[zoneplayer] Corrupt Media Detected");
						cx.Post(delegate ()
						{
							cb_result(AudioSignalStatus.CorruptMedia);
						}, null, null);
						return;
					}
					catch (IOException e2)
					{
						Debug.WriteWarning("[zoneplayer] I/O Failure While Opening Sound: " + LogRedaction.UrlForLog(url) + ": " + e2.Message);
						cx.Post(delegate ()
						{
							cb_result(AudioSignalStatus.IOError);
						}, null, null);
						return;
					}
					catch (SocketException e3)
					{
						Debug.WriteWarning("[zoneplayer] Socket Failure While Opening Sound: " + LogRedaction.UrlForLog(url) + ": " + e3.Message);
						cx.Post(delegate ()
						{
							cb_result(AudioSignalStatus.IOError);
						}, null, null);
						return;
					}
					catch (HLSFetchException e4)
					{
						Debug.WriteWarning("[zoneplayer] Shoutcast HTTP Failure While Opening Sound: " + LogRedaction.UrlForLog(url) + ": " + e4.Message);
						cx.Post(delegate ()
						{
							cb_result(AudioSignalStatus.IOError);
						}, null, null);
						return;
					}
					catch (LoggedOutException)
					{
						Debug.WriteWarning("[zoneplayer] Logged out While Opening Sound: " + LogRedaction.UrlForLog(url));
						cx.Post(delegate ()
						{
							cb_result(AudioSignalStatus.NotLoggedIn);
						}, null, null);
						return;
					}
					catch (Exception e5)
					{
						Debug.WriteError("[zoneplayer] Unexpected Failure While Opening Sound: " + LogRedaction.UrlForLog(url) + ": " + e5);
						cx.Post(delegate ()
						{
							cb_result(Status.UnexpectedError);
						}, null, null);
						return;
					}
					// Reached only when no inner catch fired; the result carries Signal and
					// Format, plus Subtitle for ICY streams.
					cx.Post(delegate ()
					{
						cb_result(new Result<AudioSignalCreateResult>(audioSignalCreateResult));
					}, null, null);
				}
				catch (Exception e6)
				{
					// Handles what escapes the inner try, such as a failure in the success post or
					// in a handler's logging or post. Any signal already stored in the result is
					// disposed, with disposal errors swallowed so UnexpectedError is still posted.
					Debug.WriteWarning("[zoneplayer] Error Opening Sound: " + LogRedaction.UrlForLog(url) + ": " + e6.Message + "\n" + e6);
					try
					{
						if (audioSignalCreateResult.Signal != null)
						{
							((IDisposable)audioSignalCreateResult.Signal).Dispose();
						}
					}
					catch
					{
					}
					cx.Post(delegate ()
					{
						cb_result(Status.UnexpectedError);
					}, null, null);
				}
			});
		}

        /// <summary>
        /// Only Smvl, OggFlac, Mkv and Wma get a FormatDetectAudioSignal wrapper; every other value
        /// returns false.
        /// </summary>
        internal static bool FileFormatAllowsDetector(Zalsabex.Media.FileFormat format)
        {
			switch (format)
			{
				case Zalsabex.Media.FileFormat.Smvl:
				case Zalsabex.Media.FileFormat.OggFlac:
				case Zalsabex.Media.FileFormat.Mkv:
				case Zalsabex.Media.FileFormat.Wma:
					return true;
			}
			return false;
		}
    }

	public static class TransportUtil
	{
        /// <summary>
        /// Ascending list where each rate is a multiple of 44100 or 48000, from 44100 up to
        /// 22579200 (512 × 44100).
        /// </summary>
        public static readonly int[] ValidSampleRates = new[]
        {
            44100,
            48000,
            88200,
            96000,
            176400,
            192000,
            352800,
            384000,
            705600,
            768000,
            2822400,
            5644800,
            11289600,
            22579200
        };

		/// <summary>
		/// Decibels to amplitude ratio via 10^(gain/20): 0 dB gives 1.0, -20 dB gives 0.1 and +6 dB
		/// about 1.995.
		/// </summary>
		public static double DbGainToLinearGain(double gain)
		{
			return Math.Pow(10.0, gain / 20.0);
		}

		/// <summary>
		/// Inverse of DbGainToLinearGain, so 0.1 gives -20 dB; as with Math.Log10, a gain of 0
		/// yields negative infinity and a negative gain NaN.
		/// </summary>
		public static double LinearGainToDbGain(double gain)
		{
			return Math.Log10(gain) * 20.0;
		}

		/// <summary>
		/// productname wins over modelname for the bracketed part, so ("Kitchen", null, "M2") gives
		/// "Kitchen (M2)". Without a zone name the product or model is returned alone, and with all
		/// three null the result is an empty string.
		/// </summary>
		public static string MakeDisplayName(string zonename, string productname, string modelname)
		{
			string text = productname ?? modelname;
			if (zonename != null && text != null)
			{
				return string.Format("{0} ({1})", zonename, text);
			}
			if (zonename == null)
			{
				return text ?? "";
			}
			return zonename;
		}

		/// <summary>
		/// True when the analytics item_type is shuffle or radio; a null dictionary or a missing
		/// key gives false.
		/// </summary>
		public static bool IsFromSwim(this Dictionary<string, string> dict)
		{
			string item;
			if (dict != null && dict.TryGetValue("item_type", out item))
			{
				if (!(item == "shuffle"))
				{
					return item == "radio";
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// True only when item_type is exactly mix, compared case-sensitively; null or missing
		/// gives false.
		/// </summary>
		public static bool IsFromMix(this Dictionary<string, string> dict)
		{
			string item;
			if (dict != null && dict.TryGetValue("item_type", out item))
			{
				return item == "mix";
			}
			return false;
		}

		/// <summary>
		/// Reads the window in minutes from the bits setting, defaulting to 10080 (7 days). NaN or
		/// negative values fall back to that default. Larger values, infinity included, are capped
		/// at 52,560,000 minutes (36,500 days) so TimeSpan.FromMinutes stays in range.
		/// </summary>
		private static TimeSpan _RecencyWindow()
		{
			double windowMinutes = Bits.Get("zalsabex.broker.transport.smart_shuffle_window_minutes").GetDouble(10080.0);
			if (double.IsNaN(windowMinutes) || windowMinutes < 0.0)
			{
				windowMinutes = 10080.0;
			}
			return TimeSpan.FromMinutes(Math.Min(windowMinutes, 52560000.0));
		}

		/// <summary>
		/// Reorders items in place. Items and the parallel key arrays are indexed by original
		/// position until the final Replace.
		/// </summary>
		internal static void SmartShuffle(this List<TransportItem> items, Logger log)
		{
			// Lists of fewer than 3 items, or a disabled smart shuffle bit, fall back to a plain
			// shuffle with no grouping or logging.
			if (items.Count < 3 || !Bits.Get("zalsabex.broker.transport.enable_smart_shuffle.prod").GetBool(true))
			{
				items.Shuffle<TransportItem>();
				return;
			}
			Stopwatch stopwatch = Stopwatch.StartNew();
			Random shared = Random.Shared;
			TimeSpan recencyspan = _RecencyWindow();
			DateTime recencycutoff = RealTime.UtcNow - recencyspan;
			long[] artistKeys = new long[items.Count];
			long[] albumKeys = new long[items.Count];
			Dictionary<string, long> ids = new Dictionary<string, long>();
			List<int> freshIndices = new List<int>(items.Count);
			List<int> recentIndices = new List<int>();
			int multiTrackCount = 0;
			for (int i = 0; i < items.Count; i++)
			{
				TransportItem transportItem = items[i];
				// Only an item's first track supplies its artist and album keys; items with
				// several tracks are just counted for the log.
				TransportTrack transportTrack = ((transportItem.Tracks.Count > 0) ? transportItem.Tracks[0] : null);
				AlbumLite albumLite = transportTrack?.Track?.Album;
				if (transportItem.Tracks.Count > 1)
				{
					multiTrackCount++;
				}
				// Artist sort keys become small integers through _ArtistKey. Items without an
				// album get 0 for both keys, so all of them share a key.
				artistKeys[i] = ((albumLite == null) ? 0L : _ArtistKey(albumLite.PerformedBySortKey, ids));
				albumKeys[i] = ((albumLite != null) ? albumLite.AlbumId : 0);
				// An item is recent when its latest play time is at or after the cutoff; items
				// with no play time at all count as fresh.
				DateTime? dateTime = _LastPlayed(transportItem);
				if (dateTime.HasValue && dateTime.Value >= recencycutoff)
				{
					recentIndices.Add(i);
				}
				else
				{
					freshIndices.Add(i);
				}
			}
			List<int> spreadOrder = new List<int>(items.Count);
			// Fresh indices are appended before recent ones, so in the final order every fresh
			// item precedes every recent item.
			_AppendSpread(freshIndices, artistKeys, albumKeys, shared, spreadOrder);
			_AppendSpread(recentIndices, artistKeys, albumKeys, shared, spreadOrder);
			List<TransportItem> reordered = new List<TransportItem>(items.Count);
			foreach (int index in spreadOrder)
			{
				reordered.Add(items[index]);
			}
			// The loop above reads items by original index, so items can be rewritten only after
			// reordered is complete.
			items.Replace(reordered);
			(int, int, int) tuple = _PartitionPositions(recentIndices, spreadOrder);
			// These figures check the fresh-then-recent split: with f fresh items and at least one
			// recent item, recentfirst should be f, freshlast f - 1 and stragglers 0.
			int recentFirst = tuple.Item1;
			int freshLast = tuple.Item2;
			int stragglers = tuple.Item3;
			// Actual equal-neighbour pairs are logged beside the count a uniformly random order
			// would give, for artists and albums. ids.Count is the number of distinct non-empty
			// artist sort keys.
			log.WriteTrace("[transport/shuffle] n={0} fresh={1} recent={2} artists={3} albums={4} artistpairs={5} artistexpected={6} albumpairs={7} albumexpected={8} recentfirst={9} freshlast={10} stragglers={11} multitrack={12} windowmin={13} ms={14}", items.Count, freshIndices.Count, recentIndices.Count, ids.Count, _DistinctCount(albumKeys), _AdjacentPairs(artistKeys, spreadOrder), _Fixed2(_ExpectedAdjacentPairs(artistKeys, spreadOrder)), _AdjacentPairs(albumKeys, spreadOrder), _Fixed2(_ExpectedAdjacentPairs(albumKeys, spreadOrder)), recentFirst, freshLast, stragglers, multiTrackCount, _Fixed2(recencyspan.TotalMinutes), stopwatch.ElapsedMilliseconds);
		}

		/// <summary>
		/// Walks the final order once. first is the earliest recent position, last the latest fresh
		/// position, and stragglers the number of fresh items after a recent one. The order fresh,
		/// recent, fresh gives (1, 2, 1). With no recent items it returns (-1, order.Count - 1, 0).
		/// </summary>
		private static (int first, int last, int stragglers) _PartitionPositions(List<int> recent, List<int> order)
		{
			if (recent.Count == 0)
			{
				return (-1, order.Count - 1, 0);
			}
			HashSet<int> recentSet = new HashSet<int>(recent);
			int firstRecent = -1;
			int lastFresh = -1;
			int stragglerCount = 0;
			for (int i = 0; i < order.Count; i++)
			{
				if (recentSet.Contains(order[i]))
				{
					if (firstRecent < 0)
					{
						firstRecent = i;
					}
				}
				else
				{
					lastFresh = i;
					if (firstRecent >= 0)
					{
						stragglerCount++;
					}
				}
			}
			return (firstRecent, lastFresh, stragglerCount);
		}

		/// <summary>
		/// Counts neighbouring positions whose keys match, and key 0 matches other 0s too; keys 5,
		/// 5, 7, 5 in order give 1.
		/// </summary>
		private static int _AdjacentPairs(long[] keys, List<int> order)
		{
			int pairs = 0;
			for (int i = 1; i < order.Count; i++)
			{
				if (keys[order[i]] == keys[order[i - 1]])
				{
					pairs++;
				}
			}
			return pairs;
		}

		/// <summary>
		/// Expected equal-neighbour pairs under a uniformly random order is the sum of c(c-1) over
		/// each key's count c, divided by n. Counts 2 and 1 over n = 3 give 2/3, logged as 0.67.
		/// </summary>
		private static double _ExpectedAdjacentPairs(long[] keys, List<int> order)
		{
			if (order.Count == 0)
			{
				return 0.0;
			}
			Dictionary<long, int> keyCounts = new Dictionary<long, int>();
			foreach (int item in order)
			{
				keyCounts.TryGetValue(keys[item], out var count);
				keyCounts[keys[item]] = count + 1;
			}
			double sum = 0.0;
			foreach (int value in keyCounts.Values)
			{
				sum += (double)value * (double)(value - 1);
			}
			return sum / (double)order.Count;
		}

		/// <summary>
		/// Key 0 is counted like any other, so items without an album add one to the total.
		/// </summary>
		private static int _DistinctCount(long[] keys)
		{
			HashSet<long> hashSet = new HashSet<long>();
			foreach (long item in keys)
			{
				hashSet.Add(item);
			}
			return hashSet.Count;
		}

		/// <summary>
		/// The invariant culture keeps the decimal separator a period in log output regardless of
		/// locale.
		/// </summary>
		private static string _Fixed2(double value)
		{
			return value.ToString("F2", System.Globalization.CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Spread-shuffles one group. SpreadShuffleOrder sees positions 0 to members.Count - 1 and
		/// reads keys through members. Each value it returns is mapped back to an original index
		/// before being appended to dst. An empty group appends nothing.
		/// </summary>
		private static void _AppendSpread(List<int> members, long[] artistkeys, long[] albumkeys, Random rng, List<int> dst)
		{
			if (members.Count == 0)
			{
				return;
			}
			int[] array = Eldelin.Broker.BrokerUtils.SpreadShuffleOrder(members.Count, (int i) => artistkeys[members[i]], (int i) => albumkeys[members[i]], rng);
			foreach (int index in array)
			{
				dst.Add(members[index]);
			}
		}

		/// <summary>
		/// Assigns ids 1, 2, 3 in first-seen order and leaves 0 for null or empty sort keys. Keys
		/// compare exactly, so the sequence B, A, B gives 1, 2, 1 and case variants get separate
		/// ids.
		/// </summary>
		private static long _ArtistKey(string sortkey, Dictionary<string, long> ids)
		{
			if (string.IsNullOrEmpty(sortkey))
			{
				return 0L;
			}
			if (!ids.TryGetValue(sortkey, out var value))
			{
				value = (ids[sortkey] = ids.Count + 1);
			}
			return value;
		}

		/// <summary>
		/// Latest play time over all of the item's tracks; null when no track has one or the item
		/// has no tracks.
		/// </summary>
		private static DateTime? _LastPlayed(TransportItem item)
		{
			DateTime? result = null;
			foreach (TransportTrack track in item.Tracks)
			{
				DateTime? dateTime = _LastPlayed(track);
				if (dateTime.HasValue && (!result.HasValue || dateTime.Value > result.Value))
				{
					result = dateTime;
				}
			}
			return result;
		}

		/// <summary>
		/// Combines the transport track's own play time with the track's record for that track's
		/// profile. It returns the later of the two, whichever one exists, or null when neither
		/// does.
		/// </summary>
		private static DateTime? _LastPlayed(TransportTrack track)
		{
			DateTime? lastPlayed = ((Zalsabex.Broker.Api.TransportTrack)track).LastPlayed;
			TrackLite trackLite = track.Track;
			DateTime? dateTime = trackLite?.TryGetLastPlayed(track.ProfileId.ToProfileGuid());
			if (!lastPlayed.HasValue)
			{
				return dateTime;
			}
			if (!dateTime.HasValue)
			{
				return lastPlayed;
			}
			if (!(lastPlayed.Value > dateTime.Value))
			{
				return dateTime;
			}
			return lastPlayed;
		}
	}
}
