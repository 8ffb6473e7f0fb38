namespace Zalsabex.Audio
{
    /// <summary>
    /// Which kind of device the raw manufacturer/model/name text passed to AudioDeviceMunge comes
    /// from; None leaves the text as the device reports it.
    /// </summary>
    public enum AudioDeviceMungeType
    {
        None,
        Normal,
        Local,
        AirPlay,
        Cast,
        Galvelin,
        Welratra,
        Valbedor,
        Squeezebox,
        SongcastDirect,
    }
}
