/*
 * Extension helpers for the transport layer. They convert MQA capabilities to and from API
 * strings, pick the weakest capability in a set and cut a claimed capability down to what a
 * device's formats allow. They also mark which input-play feedback ends a play, map audio devices
 * or endpoints to analytics labels, and replace a collection's contents.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Zalsabex.Audio;
using Zalsabex.Broker.Api;

namespace Zalsabex.Broker.Transport
{
	public static class Extensions
	{
		/// <summary>
		/// Makes the collection hold exactly the given items. The items are read first, so they may
		/// be computed from the collection itself.
		/// </summary>
		public static void Replace<T>(this ICollection<T> collection, IEnumerable<T> items)
		{
			// The items are materialized before Clear, so an exception while enumerating them
			// leaves the collection untouched.
			var list = items.ToList();
			collection.Clear();
			foreach (var item in list)
				collection.Add(item);
		}

		/// <summary>
		/// Only these six feedback types end a play; every other value is treated as non-final.
		/// </summary>
		public static bool IsFinal(this AudioInputPlayFeedbackType type)
		{
			switch (type)
			{
				case AudioInputPlayFeedbackType.StoppedUser:
				case AudioInputPlayFeedbackType.EndedNaturally:
				case AudioInputPlayFeedbackType.OnToNext:
				case AudioInputPlayFeedbackType.ZoneLost:
				case AudioInputPlayFeedbackType.MediaError:
				case AudioInputPlayFeedbackType.Cleared:
					return true;
				default:
					return false;
			}
		}

		/// <summary>
		/// Null and None both give false, so a device counts as MQA-capable only when a real
		/// capability is set.
		/// </summary>
		public static bool IsMQADevice(this IAudioDevice device)
		{
			var caps = device.MQACapabilities;
			return caps != null && caps != MQACapabilities.None;
		}

		/// <summary>
		/// Null, None and any value outside the three named ones all give "none"; FromApiString
		/// maps the three named strings back, and anything else, including "none" and null, back to
		/// None.
		/// </summary>
		public static string ToApiString(this MQACapabilities? c)
		{
			if (c == null)
			{
				return "none";
			}
			switch (c.Value)
			{
				case MQACapabilities.CoreDecoder:
					return "core_decoder";
				case MQACapabilities.Renderer:
					return "renderer";
				case MQACapabilities.CoreDecoderAndRenderer:
					return "core_decoder_and_renderer";
				default:
					return "none";
			}
		}

		/// <summary>
		/// Returns the weakest capability present, ranked None below Renderer below CoreDecoder
		/// below CoreDecoderAndRenderer; for example {CoreDecoderAndRenderer, Renderer} gives
		/// Renderer. An empty sequence, or one holding only unnamed values, throws
		/// InvalidOperationException.
		/// </summary>
		public static MQACapabilities MinCapabilities(this IEnumerable<MQACapabilities> caps)
		{
			if (caps.Any(x => x == MQACapabilities.None)) {
				return MQACapabilities.None;
			} else if (caps.Any(x => x == MQACapabilities.Renderer)) {
				return MQACapabilities.Renderer;
			} else if (caps.Any(x => x == MQACapabilities.CoreDecoder)) {
				return MQACapabilities.CoreDecoder;
			} else if (caps.Any(x => x == MQACapabilities.CoreDecoderAndRenderer)) {
				return MQACapabilities.CoreDecoderAndRenderer;
			} else {
				throw new InvalidOperationException ();
			}
		}

		public static MQACapabilities FromApiString(this string s)
		{
			switch (s)
			{
				case "renderer":
					return MQACapabilities.Renderer;
				case "core_decoder":
					return MQACapabilities.CoreDecoder;
				case "core_decoder_and_renderer":
					return MQACapabilities.CoreDecoderAndRenderer;
				default:
					return MQACapabilities.None;
			}
		}

		/// <summary>
		/// Decoding needs 24-bit or deeper support at both 44.1 and 48 kHz, and rendering needs the
		/// same at both 88.2 and 96 kHz.
		/// </summary>
		public static MQACapabilities GetEffectiveCapabilities(this MQACapabilities caps, IAudioDevice d){
			if (caps == MQACapabilities.None) {
				return MQACapabilities.None;
			}
			var supports44 = d.SupportedFormats.Any (x => x.SampleRate == 44100 && x.BitsPerSample >= 24) 
				&& d.SupportedFormats.Any (x => x.SampleRate == 48000 && x.BitsPerSample >= 24);
			var supports88 = d.SupportedFormats.Any (x => x.SampleRate == 88200 && x.BitsPerSample >= 24)
				&& d.SupportedFormats.Any (x => x.SampleRate == 96000 && x.BitsPerSample >= 24);
			if (caps == MQACapabilities.CoreDecoder && !supports44) {
				return MQACapabilities.None;
			} else if (caps == MQACapabilities.Renderer && !supports88) {
				return MQACapabilities.None;
			} else if (caps == MQACapabilities.CoreDecoderAndRenderer && !supports44 && !supports88) {
				return MQACapabilities.None;
			} else if (caps == MQACapabilities.CoreDecoderAndRenderer && !supports88) {
				return MQACapabilities.CoreDecoder;
			} else if (caps == MQACapabilities.CoreDecoderAndRenderer && !supports44) {
				return MQACapabilities.Renderer;
			} else {
				return caps;
			}
		}

		public static string ToAnalyticsString(this Api.Endpoint ep)
		{
			// The cast requires this module's Endpoint type; a null Device gives "unknown".
			var coreep = ((Endpoint)ep);
			return ToAnalyticsString(coreep.Device);
		}

		public static string ToAnalyticsString(this IList<Api.Endpoint> eps)
		{
			// Uses the first endpoint that has a device; an empty list, or one where no endpoint
			// has a device, gives "unknown".
			var coreep = eps.Select(ep => ((Endpoint)ep)).Where(ep => ep.Device != null).FirstOrDefault();
			return ToAnalyticsString(coreep?.Device);
		}

		public static string ToAnalyticsString(this IAudioDevice dev)
		{
			if (dev == null)
			{
				return "unknown";
			}
			if (dev is RaatServerAudioDevice) // not an RaatAudioDevice because the issue this check handles is for core-based LegacyDevices
			{
				return "local";
			}
			if (dev is RaatAudioDevice)
			{
				return "roonready";
			}
			if (dev is ValbedorAudioDevice)
			{
				return "valbedor";
			}
			if (dev is Api.AirPlayAudioDevice)
			{
				return "airplay";
			}
			if (dev is SqueezeboxDevice)
			{
				return "squeezebox";
			}
			if (dev is HQPlayerDevice)
			{
				return "hqplayer";
			}
			if (dev is WelratraDevice)
			{
				return "welratra";
			}
			if (dev is TelnorexDevice)
			{
				return "telnorex";
			}
			if (dev is GalvelinDevice)
			{
				return "galvelin";
			}
			if (dev is SongcastDirectDevice)
			{
				return "linn";
			}
			if (dev is CastDevice)
			{
				return "case";
			}
			// A device type not listed above makes all three overloads throw instead of returning
			// a label.
			throw new InvalidOperationException();
		}
	}
}
