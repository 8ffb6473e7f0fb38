/*
 * Message types for the broker API, each a property bag marked with the remoting ByVal attribute:
 * descriptions of albums, works and performances, play options, now-playing data, backup
 * schedules, restore entries, radio and channel queries, channel records, audio device settings
 * and edits, DSP filter data, and TuneIn browse trees. Where a constructor is shown it presets
 * some list properties to empty lists; lists not set there start as null. Only a few types add
 * behavior: an implicit conversion from PlayPriority, RadioBrowseCriteria.Copy,
 * ChannelQueryOrdering.Clone, and the fresh id that ChannelData makes for itself.
 */
using System.Collections.Generic;
using Eldelin.Msg.Metadata;
using Zalsabex.Broker.Remoting;
using System.Linq;
using System;

namespace Eldelin.Broker.Api
{
    [ByVal]
    public sealed class SwimAlbumDescription
    {
        /// <summary>
        /// MainPerformers starts empty so names can be added at once; Title and PerformedBy start
        /// as null.
        /// </summary>
        public SwimAlbumDescription()
        {
            MainPerformers = new List<string>();
        }

        public string Title { get; set; }
        public string PerformedBy { get; set; }
        public IList<string> MainPerformers { get; set; }
    }

    [ByVal]
    public sealed class SwimWorkDescription
    {
        /// <summary>
        /// Composers starts empty; Title starts as null.
        /// </summary>
        public SwimWorkDescription()
        {
            Composers = new List<string>();
        }

        public string Title { get; set; }
        public IList<string> Composers { get; set; }
    }

    [ByVal]
    public sealed class SwimPerformanceDescription
    {
        /// <summary>
        /// Work starts as null; only MainPerformers is preset to an empty list.
        /// </summary>
        public SwimPerformanceDescription()
        {
            MainPerformers = new List<string>();
        }

        public SwimWorkDescription Work { get; set; }

        public IList<string> MainPerformers { get; set; }
    }

    [ByVal]
    public sealed class PlayParameters
    {
        public PlayParameters()
        {
        }

        /// <summary>
        /// Lets a bare PlayPriority be passed wherever PlayParameters is expected. Only Priority is
        /// set; Shuffle and IsFromHere stay false, and LanguagePreferences and ClickSource stay
        /// null.
        /// </summary>
        public static implicit operator PlayParameters(PlayPriority priority)
        {
            return new PlayParameters { Priority = priority };
        }

        public PlayPriority Priority { get; set; }
        public bool Shuffle { get; set; }
        public bool IsFromHere { get; set; }
        /// <summary>
        /// Not created by the constructor, so it is null unless a caller sets it.
        /// </summary>
        public IList<string> LanguagePreferences { get; set; }
        public string ClickSource { get; set; }
    }

    [ByVal]
    public sealed class PlaySooidOptionalParameters
    {
        public PlaySooidOptionalParameters()
        {
        }

        public bool AlbumFavoritesOnly { get; set; }
        public bool PerformancesIncludeAll { get; set; }
        public PlaylistItem FromPlaylistItem { get; set; }

        /// <summary>
        /// An int with no initializer, so it is 0 unless set.
        /// </summary>
        public int MixFromIndex { get; set; }

        public bool IncludeHidden { get; set; }
    }

    [ByVal]
    public sealed class ChannelNowPlaying
    {
        public Image Image { get; set; }
        public int? LengthSeconds { get; set; }
        public string Title { get; set; }
        public string Subtitle { get; set; }
        public string MainPerformerName { get; set; }
        public string AlbumTitle { get; set; }
        public string TrackTitle { get; set; }
        public TrackLite Track { get; set; }
    }

    [ByVal]
    public sealed class AutomaticBackupDestinationEditConfig
    {
        /// <summary>
        /// Edit form of the backup schedule: each number is nullable, unlike the int fields of
        /// AutomaticBackupDestinationConfig, and Location comes with a separate HasLocation flag.
        /// </summary>
        public int? SecondsAfterMidnightUtc { get; set; }
        public int? SecondsBetweenBackups { get; set; }

        public int? NumberOfBackupsKept { get; set; }

        public bool HasLocation { get; set; }
        public FileSystemEntry Location { get; set; }
    }

    [ByVal]
    public sealed class AutomaticBackupDestinationConfig
    {
        /// <summary>
        /// Plain ints here, so every one is 0 unless set.
        /// </summary>
        public int SecondsAfterMidnightUtc { get; set; }
        public int SecondsBetweenBackups { get; set; }

        public int NumberOfBackupsKept { get; set; }

        public FileSystemEntry Location { get; set; }
    }

    [ByVal]
    public sealed class RestoreItem
    {
        public string MachineName { get; set; }
        public string MachineId { get; set; }
        public string BackupName { get; set; }

        /// <summary>
        /// Date and DateUtc are two separate properties; nothing here derives one from the other.
        /// </summary>
        public DateTime Date { get; set; }
        public DateTime DateUtc { get; set; }
        public string Description { get; set; }
    }

    [ByVal]
    public sealed class RadioBrowseCriteria
    {
        /// <summary>
        /// RequireLanguages starts empty; MaxDistance, Category and Genre keep their defaults.
        /// </summary>
        public RadioBrowseCriteria()
        {
            RequireLanguages = new List<string>();
        }
        public RadioBrowseOrdering Ordering { get; set; }

        public bool RequireIsExplicit { get; set; }
        public bool ExcludeIsExplicit { get; set; }
        public bool RequireHasAdvertising { get; set; }
        public bool ExcludeHasAdvertising { get; set; }
        public IList<string> RequireLanguages { get; set; }

        public int? MaxDistance { get; set; }

        public RadioCategory Category { get; set; }
        public string Genre { get; set; }
        
        /// <summary>
        /// Gives the copy its own RequireLanguages list built with ToList, so adding a language to
        /// one criteria does not change the other. Category and the other members are plain
        /// assignments. If RequireLanguages was set to null, ToList throws ArgumentNullException.
        /// </summary>
        public RadioBrowseCriteria Copy()
        {
            return new RadioBrowseCriteria
            {
                Ordering = Ordering,

                RequireIsExplicit = RequireIsExplicit,
                ExcludeIsExplicit = ExcludeIsExplicit,
                RequireHasAdvertising = RequireHasAdvertising,
                ExcludeHasAdvertising = ExcludeHasAdvertising,
                RequireLanguages = RequireLanguages.ToList(),

                MaxDistance = MaxDistance,

                Category = Category,
                Genre = Genre
            };
        }
    }

    [ByVal]
    public sealed class ChannelQueryOrdering
    {
        public ChannelOrdering Ordering { get; set; }
        public OrderingDirection Direction { get; set; }

        /// <summary>
        /// MemberwiseClone makes a shallow copy: both properties keep the values they hold in the
        /// source.
        /// </summary>
        public ChannelQueryOrdering Clone()
        {
            return (ChannelQueryOrdering) MemberwiseClone();
        }
    }

    [ByVal]
    public sealed class ChannelQueryCriteria
    {
        /// <summary>
        /// Presets Ordering to a new ChannelQueryOrdering, so Ordering.Ordering and
        /// Ordering.Direction can be read or set without a null check.
        /// </summary>
        public ChannelQueryCriteria()
        {
            Ordering = new ChannelQueryOrdering();
        }

        public ChannelQueryOrdering Ordering { get; set; }

        public string TextFilter { get; set; }
        public bool RequireIsPlayed { get; set; }
        public bool RequireInLibrary { get; set; }
    }

    [ByVal]
    public sealed class ChannelData
    {
        /// <summary>
        /// Each new instance builds a ChannelId from the Channel SooidType byte and a fresh Guid,
        /// so two ChannelData objects made this way get different ids unless one is overwritten.
        /// MediaUrls, SourceIds and Languages start empty.
        /// </summary>
        public ChannelData()
        {
            ChannelId = new System.Sooid((byte)SooidType.Channel, Guid.NewGuid());
            MediaUrls = new List<string>();
            SourceIds = new List<System.Sooid>();
            Languages = new List<string>();
        }

        public System.Sooid ChannelId { get; set; }
        
        public string Name { get; set; }
        public DateTime? ImportDate { get; set; }
        public string Description { get; set; }
        
        public Image Image { get; set; }
        public string Website { get; set; }

        public IList<string> Languages { get; set; }
        public string Location { get; set; }
        public string Frequency { get; set; }
        public string Band { get; set; }

        public IList<string> MediaUrls { get; set; }
        public IList<System.Sooid> SourceIds { get; set; } 
    }

    [ByVal]
    public sealed class BeginSetupParameters
    {
        public bool AvoidDisruption { get; set; }
        /// <summary>
        /// One shared instance with AvoidDisruption false; a change made through Default is seen by
        /// everything else that reads Default.
        /// </summary>
        public static readonly BeginSetupParameters Default = new BeginSetupParameters();
    }

    [ByVal]
    public sealed class RaatServerAudioDeviceConfigInfo
    {
        public string DeviceInfo { get; set; }

        public string ConfigInfo { get; set; }

        public string Config { get; set; }
    }

    [ByVal]
    public sealed class AudioDeviceCommonConfigInfo
    {
        /// <summary>
        /// Only ExternalSourceControls is preset to an empty list; the other lists here
        /// (SupportedOutputChannels, SupportedOutputMixing, SupportedMQACapabilities,
        /// SupportedAutoSleepSecondsValues) stay null unless set.
        /// </summary>
        public AudioDeviceCommonConfigInfo()
        {
            ExternalSourceControls = new List<ExternalSourceControl>();
        }

        /// <summary>
        /// Most settings below come as a Supports flag followed by the current value and, for some,
        /// a list of allowed values.
        /// </summary>
        public bool SupportsExternalVolumeControl { get; set; }
        public ExternalVolumeControl ExternalVolumeControl { get; set; }

        public bool SupportsExternalSourceControl { get; set; }
        public IList<ExternalSourceControl> ExternalSourceControls { get; set; }

        public bool SupportsOutputChannels { get; set; }
        public IList<string> SupportedOutputChannels { get; set; }
        public string OutputChannels { get; set; }

        public bool SupportsSwapRearAndSurroundChannels { get; set; }
        public bool SwapRearAndSurroundChannels { get; set; }

        public bool SupportsEnableStereoChannelMapping { get; set; }
        public bool EnableStereoChannelMapping { get; set; }

        public bool SupportsOutputMixing { get; set; }
        public IList<string> SupportedOutputMixing { get; set; }
        public string OutputMixing { get; set; }


        public bool SupportsMQACapabilities { get; set; }
        public string MQACapabilities { get; set; }
        public IList<string> SupportedMQACapabilities { get; set; }

        public bool SupportsEnableMQACoreDecoder { get; set; }
        public bool EnableMQACoreDecoder { get; set; }

        public bool SupportsAutoSleepSeconds { get; set; }
        public IList<int> SupportedAutoSleepSecondsValues { get; set; }
        public int? AutoSleepSeconds { get; set; }
    }

    [ByVal]
    public sealed class AudioDeviceCommonConfigEdit
    {
        /// <summary>
        /// Both the add and remove lists start empty. Nullable bools and strings come with no clear
        /// flag, while volume control, source controls and auto-sleep each have a Clear flag next
        /// to the value.
        /// </summary>
        public AudioDeviceCommonConfigEdit()
        {
            AddExternalSourceControls = new List<ExternalSourceControl>();
            RemoveExternalSourceControls = new List<ExternalSourceControl>();
        }

        public bool ClearExternalVolumeControl { get; set; }
        public ExternalVolumeControl ExternalVolumeControl { get; set; }

        public bool ClearExternalSourceControls { get; set; }
        public IList<ExternalSourceControl> AddExternalSourceControls { get; set; }
        public IList<ExternalSourceControl> RemoveExternalSourceControls { get; set; }

        public string OutputChannels { get; set; }

        public bool? SwapRearAndSurroundChannels { get; set; }

        public bool? EnableStereoChannelMapping { get; set; }

        public string OutputMixing { get; set; }

        public string MQACapabilities { get; set; }

        public bool? EnableMQACoreDecoder { get; set; }

        public bool ClearAutoSleepSeconds { get; set; }
        public int? AutoSleepSeconds { get; set; }
    }

    [ByVal]
    public sealed class ConvolutionFilterParseResult
    {
        /// <summary>
        /// Errors starts empty, so a caller can walk it without a null check even when IsSuccess is
        /// true.
        /// </summary>
        public ConvolutionFilterParseResult()
        {
            Errors = new List<ConvolutionFilterParseError>();
        }

        public bool IsSuccess { get; set; }

        public IList<ConvolutionFilterParseError> Errors { get; set; }
    }

    [ByVal]
    public sealed class ConvolutionFilterParseError
    {
        public string FileName { get; set; }
        /// <summary>
        /// Nullable, so an error may carry no line number.
        /// </summary>
        public int? LineNumber { get; set; }

        public string ErrorKey { get; set; }
        public string Value { get; set; }
    }

    [ByVal]
    public sealed class ParametricEqualizerSpec
    {
        public ParametricEqualizerSpec()
        {
            // Bands starts empty; the Y-axis limits are nullable and GainDb is 0 unless set.
            Bands = new List<ParametricEqualizerBand>();
        }

        public double? YAxisMinDb { get; set; }
        public double? YAxisMaxDb { get; set; }

        public double GainDb { get; set; }

        public IList<ParametricEqualizerBand> Bands { get; set; }
    }

    [ByVal]
    public sealed class ParametricEqualizerBand
    {
        public string Type { get; set; }

        /// <summary>
        /// All numeric band values are nullable, so a band may leave any of them unset; IsEnabled
        /// is false by default.
        /// </summary>
        public double? Q { get; set; }
        public double? GainDb { get; set; }
        public double? Frequency { get; set; }
        public int? Order { get; set; }

        public bool IsEnabled { get; set; }
    }

    [ByVal]
    public sealed class DspChannel
    {
        public string Name { get; set; }

        public int Channel { get; set; }
    }

    [ByVal]
    public sealed class PEQRemixRuleCreate
    {
        public DspChannel InputChannel { get; set; }

        public DspChannel OutputChannel { get; set; }

        public double GainDb { get; set; }

        public bool InvertPhase { get; set; }
    }

    [ByVal]
    public sealed class TuneInBrowse
    {
        public string Title { get; set; }
        /// <summary>
        /// Items is a DataList of TuneInOutline and is null unless set.
        /// </summary>
        public DataList<TuneInOutline> Items { get; set; }
    }

    [ByVal]
    public sealed class TuneInOutline
    {
        public TuneInOutlineType Type { get; set; }

        public string Title { get; set; }
        public string Subtitle { get; set; }

        public string Url { get; set; }
        public System.Sooid? ChannelId { get; set; }

        public string ImageUrl { get; set; }

        public string Key { get; set; }

        /// <summary>
        /// Items has the same type as the parent's, so an outline can nest others and form a tree
        /// of any depth.
        /// </summary>
        public DataList<TuneInOutline> Items { get; set; }
    }

    [ByVal]
    public sealed class TuneInCountry
    {
        public string Name { get; set; }

        public string CountryId { get; set; }

        public string ISO { get; set; }

        public bool IsPostalCountry { get; set; }
    }
}
