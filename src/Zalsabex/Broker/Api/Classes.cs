/*
 * Declares part of the broker's client-facing API as interfaces and enums, with almost every
 * interface marked ByRef and exposing its state through read-only properties. Changes go through
 * methods that hand their outcome to a ResultCallback instead of returning it. Many interfaces
 * also raise a Changed event that passes the changed object itself. Optional settings repeat one
 * pattern: a Supports flag, often a list of supported values or Min, Max and Default bounds, then
 * the current value and a Set method. AudioDevice.BeginSetup delivers an AudioDeviceSetup whose
 * settings sit beside HasUnsavedChanges, Commit, Abort and RestoreDefaults.
 */
using System;
using System.Collections.Generic;
using Base;
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api {
/// <summary>
/// Combines AlbumBase, FavoriteLite and ListenLaterLite with the album's own read-only fields.
/// Per-profile values such as IsFavorite, IsBanned, IsListenLater, ProfileRating and PlayInfo come
/// wrapped in ProfileData, while IsPick and Rating are plain values.
/// </summary>
[ByRef]
public interface AlbumLite : AlbumBase , FavoriteLite , ListenLaterLite {
	/// <summary>
	/// The property numbers a remoting proxy reads: the ids of AlbumLite's type descriptor (the
	/// TypeDirectory in src/EldelinApiRemoting), where AlbumBase's follow these.
	/// </summary>
	public new enum Property
	{
		/// <summary>
		/// The numbers run from 1 without gaps and follow the order of the properties declared
		/// below, from Discs = 1 to Version = 58. The new modifier hides an inherited member named
		/// Property, so inside AlbumLite the name Property means this enum.
		/// </summary>
		Discs = 1,
		ZalsabexAlbumId = 2,
		ZalsabexReleaseId = 3,
		ContentSource = 4,
		ShowPerformanceDate = 5,
		ShowVenueName = 6,
		ShowVenueCity = 7,
		ShowVenueState = 8,
		ShowVenueCountry = 9,
		ShowNotes = 10,
		HasShowData = 11,
		HasVenueData = 12,
		IsDownloadSupported = 13,
		IsIdentified = 14,
		Title = 15,
		LocalizedTitle = 16,
		FilterKey = 17,
		SortKey = 18,
		Type = 19,
		Rating = 20,
		ProfileRating = 21,
		Image = 22,
		Tags = 23,
		PerformedBy = 24,
		LocalizedPerformedBy = 25,
		PerformedByFilterKey = 26,
		PerformedBySortKey = 27,
		LastFirstPerformedBySortKey = 28,
		LibraryAlbumId = 29,
		MainPerformers = 30,
		IsVariousArtists = 31,
		LoudnessRange = 32,
		Popularity = 33,
		Genres = 34,
		GenreObjects = 35,
		Labels = 36,
		IsPick = 37,
		IsFavorite = 38,
		IsBanned = 39,
		IsListenLater = 40,
		OriginalReleaseDate = 41,
		ReleaseDate = 42,
		RecordingStartDate = 43,
		RecordingEndDate = 44,
		ImportDate = 45,
		MaxMediaNumber = 46,
		MediaCount = 47,
		ContainsExplicitContent = 48,
		IsExportSupported = 49,
		IsDuplicate = 50,
		IsHidden = 51,
		IsLive = 52,
		IsCompilation = 53,
		IsBootleg = 54,
		PlayInfo = 55,
		PlayInfoAggregated = 56,
		AlbumFormat = 57,
		Version = 58,
	}
	DataList<Disc> Discs { get; }
	long? ZalsabexAlbumId { get; }
	long? ZalsabexReleaseId { get; }
	MediaSource ContentSource { get; }
	/// <summary>
	/// The show, release and recording dates are NullDate, while ImportDate further down is a
	/// DateTime?. The two kinds of date therefore have different types and are checked for absence
	/// in different ways.
	/// </summary>
	NullDate ShowPerformanceDate { get; }
	string ShowVenueName { get; }
	string ShowVenueCity { get; }
	string ShowVenueState { get; }
	string ShowVenueCountry { get; }
	IList<string> ShowNotes { get; }
	bool HasShowData { get; }
	bool HasVenueData { get; }
	bool IsDownloadSupported { get; }
	bool IsIdentified { get; }
	string Title { get; }
	LocalizedTextLookup LocalizedTitle { get; }
	string FilterKey { get; }
	string SortKey { get; }
	AlbumType Type { get; }
	/// <summary>
	/// Rating is a plain int? and ProfileRating wraps an int? in ProfileData. They are separate
	/// members, and neither is derived from the other here.
	/// </summary>
	int? Rating { get; }
	ProfileData<int?> ProfileRating { get; }
	Image Image { get; }
	DataList<TagLite> Tags { get; }
	string PerformedBy { get; }
	LocalizedTextLookup LocalizedPerformedBy { get; }
	string PerformedByFilterKey { get; }
	string PerformedBySortKey { get; }
	string LastFirstPerformedBySortKey { get; }
	long? LibraryAlbumId { get; }
	DataList<PerformerLite> MainPerformers { get; }
	bool IsVariousArtists { get; }
	double? LoudnessRange { get; }
	double? Popularity { get; }
	/// <summary>
	/// Genres and Labels are the only members in this file marked Inline. Genres carries plain
	/// strings, while GenreObjects carries GenreLite objects.
	/// </summary>
	[Inline] DataList<string> Genres { get; }
	DataList<GenreLite> GenreObjects { get; }
	[Inline] DataList<string> Labels { get; }
	bool IsPick { get; }
	ProfileData<bool> IsFavorite { get; }
	ProfileData<bool> IsBanned { get; }
	ProfileData<bool> IsListenLater { get; }
	NullDate OriginalReleaseDate { get; }
	NullDate ReleaseDate { get; }
	NullDate RecordingStartDate { get; }
	NullDate RecordingEndDate { get; }
	DateTime? ImportDate { get; }
	int? MaxMediaNumber { get; }
	int? MediaCount { get; }
	bool ContainsExplicitContent { get; }
	bool IsExportSupported { get; }
	bool IsDuplicate { get; }
	bool IsHidden { get; }
	bool IsLive { get; }
	bool IsCompilation { get; }
	bool IsBootleg { get; }
	ProfileData<PlayInfo> PlayInfo { get; }
	ProfileData<PlayInfo> PlayInfoAggregated { get; }
	AlbumFormat AlbumFormat { get; }
	string Version { get; }
	event Action<AlbumLite> Changed;
}
[ByRef]
public interface AlbumLiteVersions {
	DataList<AlbumLite> Albums { get; }
}
/// <summary>
/// The values are explicit and start at 0, so an AlbumOrdering left at its default is
/// MainPerformerName.
/// </summary>
public enum AlbumOrdering {
	MainPerformerName = 0,
	ImportDate = 1,
	Date = 2,
	MostPlayed = 3,
	Title = 4,
	MostPopular = 5,
	Relevance = 6,
	Random = 7
}
[ByRef]
public interface AlbumQueryInfo : IDisposable , IChanged<AlbumQueryInfo> {
	int IsPickCount { get; }
	int NotIsPickCount { get; }
	int FilteredTotalCount { get; }
	int IsLiveCount { get; }
	int NotIsLiveCount { get; }
	int IsCompilationCount { get; }
	int NotIsCompilationCount { get; }
	int IsBootlegCount { get; }
	int NotIsBootlegCount { get; }
	int IsMQACount { get; }
	int NotIsMQACount { get; }
	int HasBackCoverCount { get; }
	int NotHasBackCoverCount { get; }
	int HasAdditionalImagesCount { get; }
	int NotHasAdditionalImagesCount { get; }
	int HasLinerNotesCount { get; }
	int NotHasLinerNotesCount { get; }
	int HasPdfCount { get; }
	int NotHasPdfCount { get; }
	DataList<HistogramItem<double>> LoudnessRange { get; }
	DataList<HistogramItem<int>> Ratings { get; }
	DataList<HistogramItem<AlbumType>> Types { get; }
	DataList<HistogramItem<Location>> Locations { get; }
	DataList<HistogramItem<ImageSize>> MainImageSizes { get; }
	DataList<HistogramItem<GenreLite>> AllGenres { get; }
	DataList<HistogramItem<GenreLite>> ToplevelGenres { get; }
	DataList<HistogramItem<int>> MediaCount { get; }
	DataList<HistogramItem<int>> TrackCount { get; }
	DataList<HistogramItem<int>> Years { get; }
	DataList<HistogramItem<NullDate>> ImportDate { get; }
	DataList<HistogramItem<NullDate>> PlayDate { get; }
	DataList<HistogramItem<FileFormat>> FileFormat { get; }
	DataList<HistogramItem<int>> SampleRate { get; }
	DataList<HistogramItem<int>> LossyBitRate { get; }
	DataList<HistogramItem<int>> BitsPerSample { get; }
	DataList<HistogramItem<string>> ChannelLayout { get; }
	/// <summary>
	/// Composers, Performers, Production, Tags and Labels each have a Get method here and a
	/// DataList property below. The Get method takes a text filter and passes the histogram list to
	/// its callback. GetGenres has no matching Genres property; genres are read through AllGenres
	/// and ToplevelGenres instead.
	/// </summary>
	void GetComposers(string textfilter, ResultCallback<IList<HistogramItem<PerformerLite>>> cb_result);
	void GetPerformers(string textfilter, ResultCallback<IList<HistogramItem<PerformerLite>>> cb_result);
	void GetProduction(string textfilter, ResultCallback<IList<HistogramItem<PerformerLite>>> cb_result);
	void GetTags(string textfilter, ResultCallback<IList<HistogramItem<TagLite>>> cb_result);
	void GetLabels(string textfilter, ResultCallback<IList<HistogramItem<string>>> cb_result);
	void GetGenres(string textfilter, ResultCallback<IList<HistogramItem<GenreLite>>> cb_result);
	DataList<HistogramItem<PerformerLite>> Composers { get; }
	DataList<HistogramItem<PerformerLite>> Performers { get; }
	DataList<HistogramItem<PerformerLite>> Production { get; }
	DataList<HistogramItem<TagLite>> Tags { get; }
	DataList<HistogramItem<string>> Labels { get; }
}
/// <summary>
/// SeeAlso is 0, so it is the default value of an unset AlbumRelationshipType.
/// </summary>
public enum AlbumRelationshipType {
	SeeAlso = 0,
	SimilarAlbum = 1,
	WasInfluencedby = 2,
	SoundsSimilar = 3,
	WasInspiredBy = 4,
	IsSequelTo = 5,
	IsParodyOf = 6
}
/// <summary>
/// Week is 0, so an unset AlbumReleaseInThePastPeriod means Week.
/// </summary>
public enum AlbumReleaseInThePastPeriod {
	Week = 0,
	Month = 1
}
/// <summary>
/// Each member has an explicit value, so the order of declaration does not decide the number.
/// Compilation is listed last but is 2, between Single and Other. Keep the existing numbers when
/// adding a member, and take an unused one such as 15.
/// </summary>
public enum AlbumType {
	Main = 0,
	Single = 1,
	Other = 3,
	Unknown = 4,
	ExtendedPlay = 5,
	Soundtrack = 6,
	Show = 7,
	Compilation = 2,
	Live = 8,
	Bootleg = 9,
	Production = 10,
	Radio = 11,
	Classical = 12,
	TvSeason = 13,
	/// <summary>
	/// Together the members cover every number from 0 to 14 exactly once, so default(AlbumType) is
	/// Main.
	/// </summary>
	Streaming = 14
}
/// <summary>
/// Info is 0, so an unset AlertType reads as Info rather than Error.
/// </summary>
public enum AlertType {
	Info = 0,
	Error = 1
}
/// <summary>
/// FirstGreaterThanOrEqual is 0 and is the default mode when none is set.
/// </summary>
public enum AlphaIndexOfMode {
	FirstGreaterThanOrEqual = 0,
	FirstPrefixMatch = 1
}
[ByRef]
public interface AmplifierSignalPathElement {
	string Method { get; }
	string StringValue { get; }
}
[ByRef]
public interface AnalogVolumeSignalPathElement {
	double GainDb { get; }
}
/// <summary>
/// Off is 0, so an AnalysisSpeed left at its default is Off.
/// </summary>
public enum AnalysisSpeed {
	Off = 0,
	Normal = 1,
	Fast = 2,
	Scheduled = 3
}
[ByRef]
public interface AudezePreset {
	string PresetKey { get; }
	event Action<AudezePreset> Changed;
}
/// <summary>
/// Each of the three settings has its own Supports flag. The preset is an AudezePreset object taken
/// from SupportedPresets, while Mix and FilterType are plain values.
/// </summary>
[ByRef]
public interface AudezePresetsItem {
	bool SupportsPreset { get; }
	DataList<AudezePreset> SupportedPresets { get; }
	AudezePreset Preset { get; }
	void SetPreset(AudezePreset preset, ResultCallback cb_result);
	bool SupportsMix { get; }
	double Mix { get; }
	void SetMix(double value, ResultCallback cb_result);
	bool SupportsFilterType { get; }
	string FilterType { get; }
	void SetFilterType(string value, ResultCallback cb_result);
	event Action<AudezePresetsItem> Changed;
}
/// <summary>
/// Preset and HRTF are both AudezePreset objects, each with its own supported list. Every numeric
/// setting after them comes as a group of six: Supports flag, Default, Max, Min, current value and
/// Set method. A caller can compare a value with the bounds before setting it; for example, a bass
/// gain must fall between MinBassGainDb and MaxBassGainDb to be inside the advertised range.
/// </summary>
[ByRef]
public interface AudezeSpatializerItem {
	bool SupportsPreset { get; }
	DataList<AudezePreset> SupportedPresets { get; }
	AudezePreset Preset { get; }
	void SetPreset(AudezePreset val, ResultCallback cb_result);
	bool SupportsHRTF { get; }
	DataList<AudezePreset> SupportedHRTFs { get; }
	AudezePreset HRTF { get; }
	void SetHRTF(AudezePreset val, ResultCallback cb_result);
	bool SupportsBassGainDb { get; }
	double DefaultBassGainDb { get; }
	double MaxBassGainDb { get; }
	double MinBassGainDb { get; }
	double BassGainDb { get; }
	void SetBassGainDb(double value, ResultCallback cb_result);
	bool SupportsResonanceFrequency { get; }
	double DefaultResonanceFrequency { get; }
	double MaxResonanceFrequency { get; }
	double MinResonanceFrequency { get; }
	double ResonanceFrequency { get; }
	void SetResonanceFrequency(double value, ResultCallback cb_result);
	bool SupportsResonanceGainDb { get; }
	double DefaultResonanceGainDb { get; }
	double MaxResonanceGainDb { get; }
	double MinResonanceGainDb { get; }
	double ResonanceGainDb { get; }
	void SetResonanceGainDb(double value, ResultCallback cb_result);
	bool SupportsIntertemporalDistance { get; }
	double DefaultIntertemporalDistance { get; }
	double MaxIntertemporalDistance { get; }
	double MinIntertemporalDistance { get; }
	double IntertemporalDistance { get; }
	void SetIntertemporalDistance(double value, ResultCallback cb_result);
	bool SupportsCrossfeedGainDb { get; }
	double DefaultCrossfeedGainDb { get; }
	double MaxCrossfeedGainDb { get; }
	double MinCrossfeedGainDb { get; }
	double CrossfeedGainDb { get; }
	void SetCrossfeedGainDb(double value, ResultCallback cb_result);
	bool SupportsDepth { get; }
	double DefaultDepth { get; }
	double MaxDepth { get; }
	double MinDepth { get; }
	double Depth { get; }
	void SetDepth(double value, ResultCallback cb_result);
	event Action<AudezeSpatializerItem> Changed;
}
/// <summary>
/// BeginSetup has two overloads, one taking BeginSetupParameters, and both hand the
/// AudioDeviceSetup to the callback instead of returning it. Product and BridgedProduct each have a
/// matching state string.
/// </summary>
[ByRef]
public interface AudioDevice {
	Product Product { get; }
	string ProductState { get; }
	Product BridgedProduct { get; }
	string BridgedProductState { get; }
	string Name { get; }
	string BridgedDeviceName { get; }
	EndpointType EndpointType { get; }
	void BeginSetup(ResultCallback<AudioDeviceSetup> cb_result);
	void BeginSetup(BeginSetupParameters ps, ResultCallback<AudioDeviceSetup> cb_result);
}
/// <summary>
/// Reading and editing are separate calls. GetConfigInfo delivers an AudioDeviceCommonConfigInfo
/// and EditConfig takes an AudioDeviceCommonConfigEdit, while GetDspConfig sits beside the
/// SupportsDspConfig flag.
/// </summary>
[ByRef]
public interface AudioDeviceCommonConfig {
	void GetConfigInfo(ResultCallback<AudioDeviceCommonConfigInfo> cb_result);
	void EditConfig(AudioDeviceCommonConfigEdit edit, ResultCallback cb_result);
	bool SupportsDspConfig { get; }
	void GetDspConfig(ResultCallback<DspConfig> conf);
}
[ByRef]
public interface AudioDeviceSetup {
	AudioDevice Device { get; }
	bool HasUnsavedChanges { get; }
	bool SupportsProduct { get; }
	Product Product { get; }
	void SetProduct(Product product, ResultCallback cb_result);
	bool SupportsBridgedProduct { get; }
	Product BridgedProduct { get; }
	void SetBridgedProduct(Product bridged_product, ResultCallback cb_result);
	bool SupportsIsPrivate { get; }
	bool IsPrivate { get; }
	void SetIsPrivate(bool value, ResultCallback cb_result);
	bool SupportsExclusiveMode { get; }
	bool AlwaysExclusiveMode { get; }
	bool ExclusiveMode { get; }
	void SetExclusiveMode(bool value, ResultCallback cb_result);
	bool SupportsDsdStrategy { get; }
	DataList<DsdStrategy> SupportedDsdStrategies { get; }
	DsdStrategy DsdStrategy { get; }
	void SetDsdStrategy(DsdStrategy value, ResultCallback cb_result);
	bool SupportsVolumeControl { get; }
	DataList<AudioDeviceVolumeControl> SupportedVolumeControls { get; }
	AudioDeviceVolumeControl VolumeControl { get; }
	void SetVolumeControl(AudioDeviceVolumeControl value, ResultCallback cb_result);
	bool SupportsMaxSampleRateMultiplier { get; }
	/// <summary>
	/// The supported list holds plain ints, but the current value and the Set argument are int?.
	/// Null is therefore a possible value that can never appear in
	/// SupportedMaxSampleRateMultipliers. The DSD and bits-per-sample settings below have the same
	/// shape.
	/// </summary>
	DataList<int> SupportedMaxSampleRateMultipliers { get; }
	int? MaxSampleRateMultiplier { get; }
	void SetMaxSampleRateMultiplier(int? value, ResultCallback cb_result);
	bool SupportsMaxDsdSampleRateMultiplier { get; }
	DataList<int> SupportedMaxDsdSampleRateMultipliers { get; }
	int? MaxDsdSampleRateMultiplier { get; }
	void SetMaxDsdSampleRateMultiplier(int? value, ResultCallback cb_result);
	bool SupportsMaxBitsPerSample { get; }
	DataList<int> SupportedMaxBitsPerSample { get; }
	int? MaxBitsPerSample { get; }
	void SetMaxBitsPerSample(int? value, ResultCallback cb_result);
	bool SupportsResyncDelay { get; }
	double ResyncDelay { get; }
	void SetResyncDelay(double value, ResultCallback cb_result);
	/// <summary>
	/// Settings with a prefix such as AirPlay_, Squeezebox_, Telnorex_ or RAAT_ belong to that kind
	/// of endpoint, and each still has its own Supports flag.
	/// </summary>
	bool AirPlay_SupportsCompatMode { get; }
	bool AirPlay_IsCompatMode { get; }
	void AirPlay_SetIsCompatMode(bool value, ResultCallback cb_result);
	bool Squeezebox_SupportsNowPlayingDisplay { get; }
	DataList<string> Squeezebox_SupportedNowPlayingDisplayValues { get; }
	string Squeezebox_NowPlayingDisplay { get; }
	void Squeezebox_SetNowPlayingDisplay(string value, ResultCallback cb_result);
	bool Squeezebox_SupportsNowPlayingDisplay2 { get; }
	DataList<string> Squeezebox_SupportedNowPlayingDisplay2Values { get; }
	string Squeezebox_NowPlayingDisplay2 { get; }
	void Squeezebox_SetNowPlayingDisplay2(string value, ResultCallback cb_result);
	bool Squeezebox_SupportsInactiveDisplay { get; }
	DataList<string> Squeezebox_SupportedInactiveDisplayValues { get; }
	string Squeezebox_InactiveDisplay { get; }
	void Squeezebox_SetInactiveDisplay(string value, ResultCallback cb_result);
	bool Squeezebox_SupportsTimeZone { get; }
	DataList<string> Squeezebox_SupportedTimeZoneValues { get; }
	string Squeezebox_TimeZone { get; }
	void Squeezebox_SetTimeZone(string value, ResultCallback cb_result);
	bool Squeezebox_SupportsUse24HourClock { get; }
	bool Squeezebox_Use24HourClock { get; }
	void Squeezebox_SetUse24HourClock(bool value, ResultCallback cb_result);
	bool Squeezebox_SupportsUseFlacCompression { get; }
	bool Squeezebox_UseFlacCompression { get; }
	void Squeezebox_SetUseFlacCompression(bool value, ResultCallback cb_result);
	bool Squeezebox_SupportsBrightness { get; }
	int Squeezebox_Brightness { get; }
	void Squeezebox_SetBrightness(int value, ResultCallback cb_result);
	bool Telnorex_SupportsBufferSize { get; }
	/// <summary>
	/// As with the sample-rate multipliers, the buffer size can be null, while
	/// Telnorex_SupportedBufferSizes holds only non-null ints.
	/// </summary>
	DataList<int> Telnorex_SupportedBufferSizes { get; }
	int? Telnorex_BufferSize { get; }
	void Telnorex_SetBufferSize(int? value, ResultCallback cb_result);
	bool RAAT_SupportsClockMasterPriority { get; }
	/// <summary>
	/// The clock master priority is a nullable int with no list of supported values, unlike the
	/// buffer-size settings.
	/// </summary>
	int? RAAT_ClockMasterPriority { get; }
	void RAAT_SetClockMasterPriority(int? value, ResultCallback cb_result);
	bool RAAT_SupportsSyncAdjustment { get; }
	double? RAAT_SyncAdjustment { get; }
	void RAAT_SetSyncAdjustment(double? value, ResultCallback cb_result);
	bool RAAT_SupportsForceMaxVolume { get; }
	bool RAAT_ForceMaxVolume { get; }
	void RAAT_SetForceMaxVolume(bool value, ResultCallback cb_result);
	bool RAAT_SupportsDisableMQADeviceSupport { get; }
	bool RAAT_DisableMQADeviceSupport { get; }
	void RAAT_SetDisableMQADeviceSupport(bool value, ResultCallback cb_result);
	bool RAAT_SupportsIntegerMode { get; }
	bool RAAT_IntegerMode { get; }
	void RAAT_SetIntegerMode(bool value, ResultCallback cb_result);
	bool RAAT_SupportsNastyFormatProbe { get; }
	bool RAAT_NastyFormatProbe { get; }
	void RAAT_SetNastyFormatProbe(bool value, ResultCallback cb_result);
	bool RAAT_SupportsEventDrivenMode { get; }
	bool RAAT_EventDrivenMode { get; }
	void RAAT_SetEventDrivenMode(bool value, ResultCallback cb_result);
	bool RAAT_SupportsBufferSize { get; }
	/// <summary>
	/// RAAT_BufferSize can be null, while RAAT_SupportedBufferSizes holds only non-null doubles.
	/// RAAT_UseMaxBufferSize and RAAT_UsePowerOfTwoBufferSize are separate flags, each set by its
	/// own call.
	/// </summary>
	DataList<double> RAAT_SupportedBufferSizes { get; }
	double? RAAT_BufferSize { get; }
	void RAAT_SetBufferSize(double? value, ResultCallback cb_result);
	bool RAAT_SupportsUseMaxBufferSize { get; }
	bool RAAT_UseMaxBufferSize { get; }
	void RAAT_SetUseMaxBufferSize(bool value, ResultCallback cb_result);
	bool RAAT_SupportsUsePowerOfTwoBufferSize { get; }
	bool RAAT_UsePowerOfTwoBufferSize { get; }
	void RAAT_SetUsePowerOfTwoBufferSize(bool value, ResultCallback cb_result);
	bool SupportsExternalSourceControls { get; }
	DataList<ExternalSourceControl> ExternalSourceControls { get; }
	/// <summary>
	/// The setter takes the whole set of controls as one IList rather than a single control, while
	/// the getter returns a DataList.
	/// </summary>
	void SetExternalSourceControls(IList<ExternalSourceControl> value, ResultCallback cb_result);
	bool SupportsOutputChannels { get; }
	DataList<string> SupportedOutputChannels { get; }
	string OutputChannels { get; }
	void SetOutputChannels(string value, ResultCallback cb_result);
	bool SupportsSwapRearAndSurroundChannels { get; }
	bool SwapRearAndSurroundChannels { get; }
	void SetSwapRearAndSurroundChannels(bool value, ResultCallback cb_result);
	bool SupportsEnableStereoChannelMapping { get; }
	bool EnableStereoChannelMapping { get; }
	void SetEnableStereoChannelMapping(bool value, ResultCallback cb_result);
	bool SupportsOutputMixing { get; }
	DataList<string> SupportedOutputMixing { get; }
	string OutputMixing { get; }
	void SetOutputMixing(string value, ResultCallback cb_result);
	bool SupportsMQACapabilities { get; }
	string MQACapabilities { get; }
	DataList<string> SupportedMQACapabilities { get; }
	void SetMQACapabilities(string value, ResultCallback cb_result);
	bool SupportsEnableMQACoreDecoder { get; }
	bool EnableMQACoreDecoder { get; }
	void SetEnableMQACoreDecoder(bool value, ResultCallback cb_result);
	bool SupportsAutoSleepSeconds { get; }
	DataList<int> SupportedAutoSleepSecondsValues { get; }
	/// <summary>
	/// Auto-sleep follows the same nullable shape: SupportedAutoSleepSecondsValues holds plain ints
	/// and the setting itself is an int?.
	/// </summary>
	int? AutoSleepSeconds { get; }
	void SetAutoSleepSeconds(int? value, ResultCallback cb_result);
	bool SupportsVolumeLimits { get; }
	double VolumeHardLimitMin { get; }
	double VolumeHardLimitMax { get; }
	double VolumeSoftLimit { get; }
	/// <summary>
	/// All three limits go through one call whose parameters are nullable, even though
	/// VolumeHardLimitMin, VolumeHardLimitMax and VolumeSoftLimit return plain doubles.
	/// </summary>
	void SetVolumeLimits(double? hard_limit_min, double? hard_limit_max, double? soft_limit, ResultCallback cb_result);
	/// <summary>
	/// RestoreDefaults, Commit and Abort take no setting value and report their outcome only
	/// through their callbacks.
	/// </summary>
	void RestoreDefaults(ResultCallback cb_result);
	void Commit(ResultCallback cb_result);
	void Abort(ResultCallback cb_result);
	event Action<AudioDeviceSetup> Changed;
}
/// <summary>
/// AudioDeviceSetup lists these in SupportedVolumeControls, holds the current one in VolumeControl
/// and takes one in SetVolumeControl. Every member of this interface is a string.
/// </summary>
[ByRef]
public interface AudioDeviceVolumeControl {
	string Type { get; }
	string DeviceType { get; }
	string DeviceUniqueId { get; }
	string DisplayName { get; }
	string ExtensionDisplayName { get; }
	string ExtensionPublisher { get; }
}
[ByRef]
public interface AudioDistributionSignalPathElement {
	string Method { get; }
}
/// <summary>
/// OneLine1, TwoLine1 to TwoLine2 and ThreeLine1 to ThreeLine3 are separate groups of one, two and
/// three strings. Icon and Image are distinct Image members, and LengthSeconds is nullable.
/// </summary>
[ByRef]
public interface AudioInputMedia {
	string DisplayName { get; }
	Image Icon { get; }
	string OneLine1 { get; }
	string TwoLine1 { get; }
	string TwoLine2 { get; }
	string ThreeLine1 { get; }
	string ThreeLine2 { get; }
	string ThreeLine3 { get; }
	Image Image { get; }
	int? LengthSeconds { get; }
	event Action<AudioInputMedia> Changed;
}
/// <summary>
/// Extends BackupDestination, so it also has a Status and a Changed event typed on
/// BackupDestination. The start time is given twice, in UTC and local seconds after midnight.
/// </summary>
[ByRef]
public interface AutomaticBackupDestination : BackupDestination {
	int SecondsAfterMidnightUtc { get; }
	int SecondsAfterMidnightLocal { get; }
	int SecondsBetweenBackups { get; }
	int NumberOfBackupsKept { get; }
	FileSystemEntry Location { get; }
}
/// <summary>
/// Combines AuxFileBase, which supplies AuxFileId, Broker and Source, with FolderItem. FileKey and
/// CreationTime are nullable, and image and document properties are separate members.
/// </summary>
[ByRef]
public interface AuxFile : AuxFileBase , FolderItem {
	string Type { get; }
	long? FileKey { get; }
	DateTime? CreationTime { get; }
	AuxFileImageProperties ImageProperties { get; }
	AuxFileDocumentProperties DocumentProperties { get; }
	string Url { get; }
	string Title { get; }
	string Subtitle { get; }
	event Action<AuxFile> Changed;
}
[ByRef]
public interface AuxFileBase {
	long AuxFileId { get; }
	Broker Broker { get; }
	MediaSource Source { get; }
}
/// <summary>
/// CutFrequency is an int bounded by MinCutFrequency and MaxCutFrequency, while FeedLevelDb is a
/// double with double bounds. The preset is a string taken from SupportedPresets.
/// </summary>
[ByRef]
public interface BS2BItem {
	bool SupportsPreset { get; }
	DataList<string> SupportedPresets { get; }
	string Preset { get; }
	void SetPreset(string value, ResultCallback cb_result);
	bool SupportsCutFrequency { get; }
	int MinCutFrequency { get; }
	int MaxCutFrequency { get; }
	int CutFrequency { get; }
	void SetCutFrequency(int value, ResultCallback cb_result);
	bool SupportsFeedLevelDb { get; }
	double MinFeedLevelDb { get; }
	double MaxFeedLevelDb { get; }
	double FeedLevelDb { get; }
	void SetFeedLevelDb(double value, ResultCallback cb_result);
	event Action<BS2BItem> Changed;
}
/// <summary>
/// Both item counts are nullable and come with CanDisplayItemCounts. This differs from
/// BackgroundStatusWithProgress, whose counts are plain ints.
/// </summary>
[ByRef]
public interface BackgroundOperation {
	string KeyName { get; }
	int? CompletedItems { get; }
	int? TotalItems { get; }
	bool CanDisplayItemCounts { get; }
	event Action<BackgroundOperation> Changed;
}
/// <summary>
/// BackgroundStatus and BackgroundStatusWithProgress are the only interfaces in this file that are
/// not marked ByRef.
/// </summary>
public interface BackgroundStatus {
	bool IsInitializing { get; }
	bool IsWorking { get; }
	event Action<BackgroundStatus> Changed;
}
/// <summary>
/// Changed is inherited with the type Action&lt;BackgroundStatus&gt;. A handler therefore receives
/// the base type and must cast it to read TotalItems and CompletedItems.
/// </summary>
public interface BackgroundStatusWithProgress : BackgroundStatus {
	int TotalItems { get; }
	int CompletedItems { get; }
}
/// <summary>
/// Gathers the status of each kind of background job; the Tidal, Qobuz and KKBox syncs share the
/// type ServiceLibrarySyncStatus. Maintenance times come as local and Utc pairs. SnoozeAlert
/// returns nothing and takes no callback, so its effect is read from IsAlertSnoozed and
/// SnoozeUntil.
/// </summary>
[ByRef]
public interface BackgroundWork {
	ImportStatus Import { get; }
	MetadataImprovementStatus MetadataImprovement { get; }
	MetadataUpdateStatus MetadataUpdate { get; }
	AdditionalImageRetrievalStatus AdditionalImageRetrieval { get; }
	AudioAnalysisStatus AudioAnalysis { get; }
	ReTagExtractStatus ReTagExtract { get; }
	ReIdentifyStatus ReIdentify { get; }
	ServiceLibrarySyncStatus TidalLibrarySync { get; }
	ServiceLibrarySyncStatus QobuzLibrarySync { get; }
	ServiceLibrarySyncStatus KKBoxLibrarySync { get; }
	DataList<BackgroundOperation> BackgroundOperations { get; }
	bool BackgroundWorkSchedulingEnabled { get; }
	bool IsWithinMaintenanceWindow { get; }
	DateTime? LastSuccessfulMaintenanceRun { get; }
	DateTime? LastSuccessfulMaintenanceRunUtc { get; }
	bool IsAlertSnoozed { get; }
	DateTime? SnoozeUntil { get; }
	void SnoozeAlert();
	event Action<BackgroundWork> Changed;
}
[ByRef]
public interface BackupDestination {
	BackupStatus Status { get; }
	event Action<BackupDestination> Changed;
}
/// <summary>
/// Each backup time comes as a local and a Utc pair. Done carries a string alongside the status.
/// Cancel and BreakDelay return nothing and take no callback.
/// </summary>
[ByRef]
public interface BackupStatus {
	string ProgressState { get; }
	int? ProgressPercent { get; }
	DateTime? LastSuccessfulBackupTime { get; }
	DateTime? LastSuccessfulAutoBackupTime { get; }
	DateTime? LastFailedBackupTime { get; }
	DateTime? LastSuccessfulBackupTimeUtc { get; }
	DateTime? LastSuccessfulAutoBackupTimeUtc { get; }
	DateTime? LastFailedBackupTimeUtc { get; }
	string LastFailedBackupError { get; }
	bool RetentionStalled { get; }
	void Cancel();
	void BreakDelay();
	event Action<BackupStatus, string> Done;
	event Action<BackupStatus> Changed;
}
/// <summary>
/// RestoreBackup and RemoveBackup pass a BackupStatus to their callbacks. RestoreBackup2 takes no
/// callback and has its own IsRestoreBackup2Supported flag, with RestoreProgress and
/// ClearRestoreProgress beside it. Each of these three calls names a backup by location, machine id
/// and backup name.
/// </summary>
[ByRef]
public interface Backups {
	DataList<AutomaticBackupDestination> AutomaticBackups { get; }
	ImmediateBackupDestination ImmediateBackup { get; }
	RestoreStatus RestoreProgress { get; }
	bool IsRestoreBackup2Supported { get; }
	/// <summary>
	/// Adding hands the new AutomaticBackupDestination to the callback. Editing takes the existing
	/// destination together with a separate edit config.
	/// </summary>
	void AddAutomaticBackupDestination(AutomaticBackupDestinationConfig config, ResultCallback<AutomaticBackupDestination> cb_result);
	void RemoveAutomaticBackupDestination(AutomaticBackupDestination destination, ResultCallback cb_result);
	void EditAutomaticBackupDestination(AutomaticBackupDestination destination, AutomaticBackupDestinationEditConfig config, ResultCallback cb_result);
	void StartAutomaticBackupNow(AutomaticBackupDestination dest);
	void StartImmediateBackupNow(FileSystemEntry Location);
	void GetRestoreItems(FileSystemEntry location, ResultCallback<IList<RestoreItem>> cb_result);
	void RestoreBackup(FileSystemEntry location, string machineid, string backupname, ResultCallback<BackupStatus> cb_result);
	void RestoreBackup2(FileSystemEntry location, string machineid, string backupname);
	void ClearRestoreProgress();
	void RemoveBackup(FileSystemEntry location, string machineid, string backupname, ResultCallback<BackupStatus> cb_result);
	event Action<Backups> Changed;
}
/// <summary>
/// Value is nullable and comes with a StringValue, just as AmplifierSignalPathElement pairs its
/// Method with a StringValue.
/// </summary>
[ByRef]
public interface BalanceSignalPathElement {
	double? Value { get; }
	string StringValue { get; }
}
}
