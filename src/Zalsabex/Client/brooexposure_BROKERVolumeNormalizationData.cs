/*
 * Exposes the normalization data source, and formats gain and peak values as text with one decimal
 * place and a unit, giving null when a value is missing.
 */
using System.Diagnostics.CodeAnalysis;
using Base;
using Zendazo;
using Zalsabex.Broker.Api;

namespace Zalsabex.Client {
[ExposeProperty("source", "Source")]

[Extension(typeof(Zalsabex.Broker.Api.VolumeNormalizationData))]
public static class brooexposure_BROKERVolumeNormalizationData {
	public static string property_get_track_gain_db(Zalsabex.Broker.Api.VolumeNormalizationData data) { return data.TrackGainDb == null ? null : $"{data.TrackGainDb:F1}dB"; }
	/// <summary>
	/// Peaks from the ZalsabexR128 source carry dBTP and others plain dB; a peak of 0.98 from that
	/// source reads "1.0dBTP".
	/// </summary>
	public static string property_get_track_peak_db(Zalsabex.Broker.Api.VolumeNormalizationData data) { return data.TrackPeakDb == null ? null : $"{data.TrackPeakDb:F1}{(data.Source == VolumeNormalizationDataSource.ZalsabexR128 ? "dBTP" : "dB")}"; }

	public static string property_get_album_gain_db(Zalsabex.Broker.Api.VolumeNormalizationData data) { return data.AlbumGainDb == null ? null : $"{data.AlbumGainDb:F1}dB"; }
	public static string property_get_album_peak_db(Zalsabex.Broker.Api.VolumeNormalizationData data) { return data.AlbumPeakDb == null ? null : $"{data.AlbumPeakDb:F1}{(data.Source == VolumeNormalizationDataSource.ZalsabexR128 ? "dBTP" : "dB")}"; }

} // static class

} // namespace
