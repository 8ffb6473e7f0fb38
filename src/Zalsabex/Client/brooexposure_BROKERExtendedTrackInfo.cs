/*
 * Exposes a track's extended file and audio details. It adds derived values: cleaned file tags, a
 * path usable on this machine, and file times shifted to local time.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

using Base;
using Zendazo;
using Meltelio;
using Zalsabex.Broker.Api;

namespace Zalsabex.Client {
[ExposeProperty("track", "Track")]
[ExposeProperty("content_source", "ContentSource")]
[ExposeProperty("view_on_service_url", "ViewOnServiceUrl")]
[ExposeProperty("format", "Format")]
[ExposeProperty("sample_rate", "SampleRate")]
[ExposeProperty("bits_per_sample", "BitsPerSample")]
[ExposeProperty("channels", "Channels")]
[ExposeProperty("bitrate", "Bitrate")]
[ExposeProperty("is_corrupt", "IsCorrupt")]
[ExposeProperty("user_visible_path", "UserVisiblePath")]
[ExposeProperty("is_lossless", "IsLossless")]
[ExposeProperty("mqa_sample_rate", "MQASampleRate")]
[ExposeProperty("import_date", "ImportDate")]
[ExposeProperty("loudness_range", "LoudnessRange")]
[ExposeProperty("volume_normalization_data", "VolumeNormalizationData")]
[Extension(typeof(Zalsabex.Broker.Api.ExtendedTrackInfo))]
public static class brooexposure_BROKERExtendedTrackInfo {
	/// <summary>
	/// Null tags stay null rather than reaching the cleanup helper.
	/// </summary>
	public static IList<Tuple<string,string>> property_get_file_tags(Zalsabex.Broker.Api.ExtendedTrackInfo eti) { return eti.FileTagsMulti != null ? Zalsabex.Extensions.CleanFileTagsForDisplay(eti.FileTagsMulti) : null; }
	/// <summary>
	/// A path is given only when the connected broker has the local broker's MachineId. The path is
	/// then PathInfo.LocalPath, or UserVisiblePath when PathInfo is null. For any other broker the
	/// result is null.
	/// </summary>
	public static string property_get_navigable_path(Zalsabex.Broker.Api.ExtendedTrackInfo eti) { return (RootBase.Instance.Broker.MachineId == RootBase.Instance.LocalBroker.MachineId) ? eti.PathInfo == null ? eti.UserVisiblePath : eti.PathInfo.LocalPath : null; }
	/// <summary>
	/// A null time stays null; any other value goes through ToLocalTime.
	/// </summary>
	public static DateTime? property_get_modification_time(Zalsabex.Broker.Api.ExtendedTrackInfo eti) { return eti.ModificationTime?.ToLocalTime(); }
	public static DateTime? property_get_creation_time(Zalsabex.Broker.Api.ExtendedTrackInfo eti) { return eti.CreationTime?.ToLocalTime(); }
} // static class

} // namespace
