/*
 * Declares the zalsabex.broker.core debug switches as interface members, each with a compiled-in
 * default and a Bit description. CoreLogBits reads keys made of the group path plus each member
 * name in snake case, such as core.multicastreceiver_debug, and spells them as literals. Renaming
 * or adding a member here therefore needs the matching getter and SubscribeRaw key changed there.
 */
using Zalsabex.BitsManagement;

namespace Zalsabex.BitsManagement.Contracts.Declarations;

/// <summary>
/// Debug switches for core modules.
/// </summary>
[BitGroup("zalsabex.broker.core")]
public interface ICoreLogBits : ITypedBitGroup
{
    [Bit("enables extra debug logging for the multicastreceiver")]
    public bool MulticastreceiverDebug => false;

    /// <summary>
    /// CoreLogBits reads this under roonmobile_debug, so the member name and that literal must
    /// change together.
    /// </summary>
    [Bit("debug trace bit for the broker ARC/ZalsabexMobile module")]
    public bool RoonmobileDebug => false;

    /// <summary>
    /// The poll loop logs on every poll, so output grows with the length of the radio session.
    /// </summary>
    [Bit("[INFERRED] Log live internet radio now-playing handling: whether a channel that starts playing has station metadata, the start of the metadata poll loop, and the result, track title and metadata from each poll.")]
    public bool LiveradioDebug => false;

    /// <summary>
    /// The sync dumps hold library content and can be large.
    /// </summary>
    [Bit("[INFERRED] Log the Zalsabex ARC library sync: a full JSON dump of each sync request from ARC and each response sent back, plus the count of missing tracks fetched from streaming services and the items added to playlists created from ARC. The dumps contain the user's library content and can be large, so turn this on only while you investigate.")]
    public bool MobilesyncDebug => false;

    /// <summary>
    /// No underscore before debug here, matching the key kkboxdebug that CoreLogBits reads.
    /// </summary>
    [Bit("[INFERRED] Log KKBOX playlist ingestion: the raw and usable artwork counts and sample artwork URLs for each ingested playlist, and the ids of tracks that were missing when a playlist's tracks were fetched. These are the only lines this bit controls. Other KKBOX logging uses other bits.")]
    public bool Kkboxdebug => false;

    /// <summary>
    /// Like Kkboxdebug, the key is qobuzdebug with no underscore.
    /// </summary>
    [Bit("turns on additional trace in the Qobuz broker module.")]
    public bool Qobuzdebug => false;

    /// <summary>
    /// Tokens and username are logged only as present or absent, but the user id and roles are
    /// logged as values.
    /// </summary>
    [Bit("[INFERRED] Log zenvenex.net module activity: the parsed account data (tokens and username as present or absent only, but the user id and roles as values), token refreshes skipped because one is already in progress, the show count for each artist, and each telemetry event sent to zenvenex.net.")]
    public bool Nugsdebug => false;

    /// <summary>
    /// Last of eight members; CoreLogBits subscribes to exactly these eight keys.
    /// </summary>
    [Bit("enables extra debug logging for the backup/restore subsystem")]
    public bool BackupDebug => false;
}
