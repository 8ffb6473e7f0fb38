/*
 * Runs one audio transcode into HLS segments on a background task and exposes its playlist and
 * segment files. The constructor makes a per-operation directory, starts Transcode, and hands out
 * InitTask, which completes once the encoder's playlist and segment list are published, or faults
 * if setup throws. TranscodeStream builds the decoding chain (DSD to PCM, downmix to stereo,
 * resampling, bit-depth reduction) and records each step in the shared SignalPath list. Lossy
 * qualities are encoded as Opus from 48 kHz 24-bit audio, and other qualities as FLAC at no more
 * than 48 kHz and 16 bits. Dispose deletes the directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Base;
using Zalsabex.Audio;
using Zalsabex.Broker.Mobile;
using Zalsabex.Logging;
using Eldelin.Broker.Mobile;

namespace Zalsabex.Broker.Mobile
{
	internal class TranscodeOperation : IDisposable
	{
		private readonly Logger Log;
		private readonly State _state;
		private readonly string _dir;

		/// <summary>
		/// A 32-hex-digit id without hyphens, used as the directory name, in segment URIs and for
		/// lookup by id.
		/// </summary>
		public string TranscodeId { get; } = Guid.NewGuid().ToString("n");
		public long TrackId { get; }
		public string FilePath { get; }
		public Quality Quality { get; }
		/// <summary>
		/// Starts 30 minutes after construction; the manager disposes the operation once this
		/// passes unless UpdateExpiration has pushed it forward.
		/// </summary>
		public DateTime Expiration { get; private set; } = DateTime.UtcNow + ExpirationPeriod;

		public string HlsPlaylist { get; private set; }
		public Task InitTask { get; }

		public JList SignalPath { get; } = new JList();
		private readonly object _lock = new object();
		/// <summary>
		/// Empty until Transcode publishes the encoder's list, so GetSegmentPath throws
		/// KeyNotFoundException for every name before then.
		/// </summary>
		private IList<HlsSegment> _segments = Array.Empty<HlsSegment>();

		public TranscodeOperation(State state, string datadir, long trackid, Quality quality, string filePath, JDictionary sourceElement)
		{
			Log = new Logger("mobile/transcodemanager/" + TranscodeId, "roonmobiledebug");
			Log.WriteTrace($"Starting transcode for trackid={trackid} quality={quality} filePath={filePath}");
			_state = state;
			TrackId = trackid;
			Quality = quality;
			FilePath = filePath;
			_dir = Path.Combine(datadir, TranscodeId);
			Directory.CreateDirectory(_dir);
			SignalPath.Add(sourceElement);
			var tcs = new TaskCompletionSource<bool>();
			InitTask = tcs.Task;
			// The background task is discarded, so its errors reach callers only through InitTask.
			_ = Task.Run(() => Transcode(tcs, sourceElement));
		}

		public async Task<string> GetSegmentPath(string filename)
		{
			var segment = _segments.Where(x => x.Filename == filename).FirstOrDefault();
			if (segment == null) throw new KeyNotFoundException("segment " + filename + " not found");
			// A segment can be listed before it is usable, so the path is returned only after the
			// awaited EnsureReady completes.
			await segment.EnsureReady();
			return segment.Path;
		}

		private void Transcode(TaskCompletionSource<bool> initTcs, JDictionary originalSourceElement)
		{
			try
			{
				// Lossy tiers are forced to 48000 Hz; null lets TranscodeStream keep the rate
				// unless it exceeds 48 kHz.
				int? outputSampleRate = Quality switch
				{
					Quality.Lossy or Quality.LossyHigh => 48000,
					_ => null,
				};
				int outputBitsPerSample = Quality switch
				{
					Quality.Lossy =>     24,
					Quality.LossyHigh => 24,
					_ =>  16,
				};
				// With enforcement, lossy input is converted to exactly 24 bits even when
				// shallower, e.g. 16 becomes 24; lossless tiers only reduce depth above 16.
				bool enforceBitsPerSample = Quality == Quality.Lossy || Quality == Quality.LossyHigh;
				using var roonaudio = new AudioEnv();
				using var ts = new TranscodeStream(roonaudio, FilePath, SignalPath, outputSampleRate, outputBitsPerSample, enforceBitsPerSample);
				using var segmentizer = CreateSegmentizer(ts);
				using var encoder = new HlsEncoder(Log, "__PLAYBACK_URI__/" + TranscodeId + "/", segmentizer);
				Log.WriteTrace("transcode signal path: " + SignalPath.ToOneLine());
				_segments = encoder.Segments;
				HlsPlaylist = encoder.Playlist;
				// InitTask completes here, before Encode runs, so callers receive the playlist
				// while segments are still being produced.
				initTcs.SetResult(true);
				// Adds the encoding entry after TranscodeStream's own entries: Opus at 96 kbps for
				// Lossy or 256 kbps for LossyHigh, otherwise FLAC.
				HlsSegmentizer CreateSegmentizer(AudioStream stream)
				{
					if (Quality == Quality.Lossy || Quality == Quality.LossyHigh)
					{
						var bitrate = Quality == Quality.Lossy ? 96000 : 256000;
						SignalPath.Add(new JDictionary { ["type"] = "encoding", ["quality"]="low", ["description"]=$"Opus 48kHz 2ch {bitrate/1000}kbps" });
						return new HlsOpusSegmentizer(Log, stream, _dir, 10, bitrate);
					}
					else
					{
						var s = stream.Format.SampleRate == 44100 ? "44.1" : "48"; 
						SignalPath.Add(new JDictionary { ["type"] = "encoding", ["quality"]="lossless", ["description"]=$"FLAC {s}kHz {stream.Format.BitsPerSample}bit 2ch" });
						return new HlsFlacSegmentizer(Log, stream, _dir, 10);
					}
				}

				encoder.Encode();
			}
			catch (Exception ex)
			{
				Log.WriteWarning($"transcoding failed: {ex}");
				lock (_lock)
				{
				}
				// TrySetException because the failure may come from Encode after InitTask has
				// already succeeded; in that case the error is only logged.
				initTcs.TrySetException(ex);
			}
		}

		public void UpdateExpiration()
		{
			lock (_lock) Expiration = DateTime.UtcNow + ExpirationPeriod;
		}

		public void Dispose()
		{
			Log.WriteTrace("disposed");
			Directory.Delete(_dir, true);
		}

		private static readonly TimeSpan ExpirationPeriod = TimeSpan.FromMinutes(30);
	}

}

namespace Zalsabex.Broker.Mobile
{
	public class TranscodeStream : ProxyStream
	{
		public TranscodeStream(AudioEnv env, string filepath, JList signalPath, int? sampleRate = null, int? bitsPerSample = null, bool enforceBitsPerSample = false) : base(env)
		{
			AudioStream stream = new MediaDecoderStream(env, filepath);
			var originalStream = stream;
			// One bit per sample marks DSD input, which is converted to PCM first so that every
			// later stage sees PCM.
			if (stream.Format.BitsPerSample == 1)
			{
				var originalSampleRate = stream.Format.SampleRate;
				stream = new DsdToDxdStream(env, stream);
				signalPath.Add(new JDictionary
				{
					["type"] = "dsd_to_pcm",
					["quality"] = "high",
					["from_sample_rate"] = originalSampleRate,
					["to_sample_rate"] = stream.Format.SampleRate
				});
			}

			if (stream.Format.Channels > 2)
			{
				if (stream.Format.ChannelLayout == StreamChannelLayout.CH_5_0)
				{
					// Each entry sends an input channel to output 0 or 1 with a gain: channels 0
					// and 3 go left and 1 and 4 right at -6 dB, and channel 2 goes to both sides
					// at -9 dB.
					var recipe = new List<RemixSpec>();
					var dbPad = -6.0;
					recipe.Add(new(0, 0, AudioStreamUtil.DbGainToLinearGain(dbPad - 0)));
					recipe.Add(new(1, 1, AudioStreamUtil.DbGainToLinearGain(dbPad - 0)));
					recipe.Add(new(2, 0, AudioStreamUtil.DbGainToLinearGain(dbPad - 3)));
					recipe.Add(new(2, 1, AudioStreamUtil.DbGainToLinearGain(dbPad - 3)));
					recipe.Add(new(3, 0, AudioStreamUtil.DbGainToLinearGain(dbPad - 0)));
					recipe.Add(new(4, 1, AudioStreamUtil.DbGainToLinearGain(dbPad - 0)));
					// Mixing and resampling run on a float stream; EnhanceConvertBitDepth does
					// nothing if the stream is already float.
					EnhanceConvertBitDepth(ref stream);
					stream = new RemixStream(env, stream, 2, recipe.ToArray());
					signalPath.Add(new JDictionary { ["type"] = "channel_mixing", ["quality"] = "enhanced", ["description"] = "5.0 → 2.0" });
				}
				else if (stream.Format.ChannelLayout == StreamChannelLayout.CH_5_1)
				{
					var recipe = new List<RemixSpec>();
					var dbPad = -6.0;
					recipe.Add(new(0, 0, AudioStreamUtil.DbGainToLinearGain(dbPad - 0)));
					recipe.Add(new(1, 1, AudioStreamUtil.DbGainToLinearGain(dbPad - 0)));
					recipe.Add(new(2, 0, AudioStreamUtil.DbGainToLinearGain(dbPad - 3)));
					recipe.Add(new(2, 1, AudioStreamUtil.DbGainToLinearGain(dbPad - 3)));
					// Channel 3 has no entry here, so it is left out of the stereo mix.
					recipe.Add(new(4, 0, AudioStreamUtil.DbGainToLinearGain(dbPad - 0)));
					recipe.Add(new(5, 1, AudioStreamUtil.DbGainToLinearGain(dbPad - 0)));
					EnhanceConvertBitDepth(ref stream);
					stream = new RemixStream(env, stream, 2, recipe.ToArray());
					signalPath.Add(new JDictionary { ["type"] = "channel_mixing", ["quality"] = "enhanced", ["description"] = "5.1 → 2.0" });
				}
				else if (stream.Format.ChannelLayout == StreamChannelLayout.CH_7_1)
				{
					var recipe = new List<RemixSpec>();
					// A deeper pad of -6.8 dB, so the front and outer pairs go in at -6.8 dB and
					// channel 2 at -9.8 dB, with channel 3 again dropped.
					var dbPad = -6.8;
					recipe.Add(new(0, 0, AudioStreamUtil.DbGainToLinearGain(dbPad - 0)));
					recipe.Add(new(1, 1, AudioStreamUtil.DbGainToLinearGain(dbPad - 0)));
					recipe.Add(new(2, 0, AudioStreamUtil.DbGainToLinearGain(dbPad - 3)));
					recipe.Add(new(2, 1, AudioStreamUtil.DbGainToLinearGain(dbPad - 3)));
					recipe.Add(new(4, 0, AudioStreamUtil.DbGainToLinearGain(dbPad - 0)));
					recipe.Add(new(5, 1, AudioStreamUtil.DbGainToLinearGain(dbPad - 0)));
					recipe.Add(new(6, 0, AudioStreamUtil.DbGainToLinearGain(dbPad - 0)));
					recipe.Add(new(7, 1, AudioStreamUtil.DbGainToLinearGain(dbPad - 0)));
					EnhanceConvertBitDepth(ref stream);
					stream = new RemixStream(env, stream, 2, recipe.ToArray());
					signalPath.Add(new JDictionary { ["type"] = "channel_mixing", ["quality"] = "enhanced", ["description"] = "7.1 → 2.0" });
				}
				else
				{
					var name = stream.Format.ChannelLayout.ToDisplayString();
					if (name == "Other") name = $"{stream.Format.ChannelLayout}";
					// Any other layout with more than two channels keeps only channels 0 and 1, as
					// stereo.
					stream = new ChannelMappingStream(env, stream, new int?[] { 0, 1 }, StreamChannelLayout.Stereo);
					signalPath.Add(new JDictionary { ["type"] = "channel_mapping", ["quality"] = "enhanced", ["description"] = name + " → 2.0" });
				}
			}
			// Resamples when the rate is above 48 kHz or differs from the requested rate; with no
			// request, 88200 % 44100 == 0 gives 44100, while 96000 gives 48000.
			if (stream.Format.SampleRate > 48000 || stream.Format.SampleRate != (sampleRate ?? stream.Format.SampleRate))
			{
				EnhanceConvertBitDepth(ref stream);
				var newSampleRate = sampleRate ?? (stream.Format.SampleRate % 44100 == 0 ? 44100 : 48000);
				var originalSampleRate = stream.Format.SampleRate;
				stream = new AutoPolyphaseResamplerStream(env, stream, newSampleRate, "minimum_phase");
				signalPath.Add(new JDictionary
				{
					["type"] = "pcm_sample_rate_conversion",
					["quality"] = "high",
					["from_sample_rate"] = originalSampleRate,
					["to_sample_rate"] = stream.Format.SampleRate
				});
			}

			// With no requested depth, 16 bits is the ceiling.
			bitsPerSample ??= 16;
			if (stream.Format.BitsPerSample > bitsPerSample || (enforceBitsPerSample && stream.Format.BitsPerSample != bitsPerSample.Value))
			{
				var originalBitsPerSample = stream.Format.BitsPerSample;
				// No dither is applied; the step is labelled lossless only for 64-bit input
				// reduced to 24 bits or more, e.g. 64 to 24, while 24 to 16 is labelled high.
				stream = new ConvertBitDepthStream(env, stream, bitsPerSample.Value, Dither.None);
				signalPath.Add(new JDictionary
				{
					["type"] = "truncate",
					["quality"] = (originalBitsPerSample == 64 && stream.Format.BitsPerSample >= 24) ? "lossless" : "high",
					["from_bits_per_sample"] = originalBitsPerSample,
					["to_bits_per_sample"] = stream.Format.BitsPerSample
				});
			}

			// DurationNs is in nanoseconds, so dividing by 1,000,000 logs milliseconds.
			Log.WriteInfo($"[transcodestream] transcoding {filepath} from {originalStream.Format} to {stream.Format} ({stream.DurationNs.Value / 1000000:n0}ms)");
			Log.WriteInfo($"[transcodestream] signal path {signalPath.ToOneLine()}");
			// The finished chain becomes the stream that this ProxyStream reads from.
			SetStream(stream);

			// Switches integer PCM to float and records the step as lossless; the ref parameter
			// replaces the caller's stream variable in place.
			void EnhanceConvertBitDepth(ref AudioStream stream)
			{
				if (!stream.Format.IsFloat)
				{
					var originalBitsPerSample = stream.Format.BitsPerSample;
					stream = stream.ToFloatStream();
					signalPath.Add(new JDictionary
					{
						["type"] = "upgrade_bit_depth",
						["quality"] = "lossless",
						["from_bits_per_sample"] = originalBitsPerSample,
						["to_bits_per_sample"] = stream.Format.BitsPerSample
					});
				}
			}
		}
	}
}
