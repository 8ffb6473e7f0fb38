namespace Zalsabex.Broker.Api
{
public enum VolumeControlType
{
    // none
    None,
    // decibels
    DigitalAttenuationDb,
    // valbedor
    Valbedor,
    // some other style of volume structure (e.g. squeezebox)
    Other,
    Fixed,
    Incremental,
    TemporarilyUnavailable,
    // decibels, but not shown to users
    HiddenNumber
};

public enum VolumeLeveling
{
    Off,
    Track,
    Album,
    Auto
};

public enum VolumeNormalizationDataSource
{
    /// <summary>
    /// The data source chooses both whether to normalize and which rules set the displayed level.
    /// </summary>
    None,           // no data                       => no normalization
    ReplayGainTags, // traditional Replay Gain files => apply traditional rules for level display and normalization
    ZalsabexReplayGain, // Zalsabex Replay Gain files         => apply traditional rules for level display and normalization
    ZalsabexR128        // Zalsabex R128 files                => apply EBU rules for level display and normalization
};

}
