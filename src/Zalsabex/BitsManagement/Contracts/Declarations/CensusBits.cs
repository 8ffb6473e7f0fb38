/*
 * Exposes six census settings, each under a key ending in ".prod", as properties read through
 * BitsRuntime at every access. Subscribe hooks a single callback to all six keys. Path is
 * "zalsabex.broker.music", the same path MusicLogBits reports, though the two groups read
 * different keys.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Zalsabex.BitsManagement.Contracts.Declarations;

internal sealed class CensusBits : ICensusBits, ITypedBitGroup
{
    public string Path => "zalsabex.broker.music";

    /// <summary>
    /// Untyped value whose default is built by BitsRuntime.JsonDefault from the JSON text "null",
    /// so callers receive an object? and must cast or inspect it themselves.
    /// </summary>
    public object? CensusTarget => BitsRuntime.GetObject("zalsabex.broker.music.census_target.prod", BitsRuntime.JsonDefault("null"));

    public bool Phase0AudioSignatureCensusBytesEnabled => BitsRuntime.GetBool("zalsabex.broker.music.phase0_audio_signature_census_bytes_enabled.prod", true);

    public bool Phase0StorageBackupSizeCensusEnabled => BitsRuntime.GetBool("zalsabex.broker.music.phase0_storage_backup_size_census_enabled.prod", true);

    /// <summary>
    /// Plain GetInt with default 10 and no bounds passed, unlike the clamped getters in other
    /// groups.
    /// </summary>
    public int Phase0CensusEpoch => BitsRuntime.GetInt("zalsabex.broker.music.phase0_census_epoch.prod", 10);

    public bool Phase2AudioSignatureCensusEnabled => BitsRuntime.GetBool("zalsabex.broker.music.phase2_audio_signature_census_enabled.prod", true);

    public int Phase2AudioSignatureCensusEpoch => BitsRuntime.GetInt("zalsabex.broker.music.phase2_audio_signature_census_epoch.prod", 10);

    public IDisposable Subscribe(SynchronizationContext? context, Action onAnyChanged)
    {
        // A null callback throws before any subscription is made.
        if (onAnyChanged == null) throw new ArgumentNullException(nameof(onAnyChanged));
        // Mirrors the six property keys, including their ".prod" suffix; a key spelled differently
        // here would leave that property's changes unreported.
        return new CompositeSubscription(new List<IDisposable>
        {
            BitsRuntime.SubscribeRaw("zalsabex.broker.music.census_target.prod", context, onAnyChanged),
            BitsRuntime.SubscribeRaw("zalsabex.broker.music.phase0_audio_signature_census_bytes_enabled.prod", context, onAnyChanged),
            BitsRuntime.SubscribeRaw("zalsabex.broker.music.phase0_storage_backup_size_census_enabled.prod", context, onAnyChanged),
            BitsRuntime.SubscribeRaw("zalsabex.broker.music.phase0_census_epoch.prod", context, onAnyChanged),
            BitsRuntime.SubscribeRaw("zalsabex.broker.music.phase2_audio_signature_census_enabled.prod", context, onAnyChanged),
            BitsRuntime.SubscribeRaw("zalsabex.broker.music.phase2_audio_signature_census_epoch.prod", context, onAnyChanged)
        });
    }
}
