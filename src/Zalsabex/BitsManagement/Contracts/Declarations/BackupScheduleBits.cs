/*
 * Exposes a backup setting read from BitsRuntime on every access and lets a caller register one
 * callback that fires when that setting's key changes.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using Zalsabex.BitsManagement;

namespace Zalsabex.BitsManagement.Contracts.Declarations;

/// <summary>
/// Holds a single flag on the "zalsabex.broker.backup" path, and it defaults to false.
/// </summary>
internal sealed class BackupScheduleBits : IBackupScheduleBits, ITypedBitGroup
{
    public string Path => "zalsabex.broker.backup";

    public bool SetInMinutes => BitsRuntime.GetBool("zalsabex.broker.backup.set_in_minutes", false);

    public IDisposable Subscribe(SynchronizationContext? context, Action onAnyChanged)
    {
        if (onAnyChanged is null) throw new ArgumentNullException(nameof(onAnyChanged));

        // The list holds a single raw subscription, wrapped in a composite so the return type
        // matches the other groups.
        return new CompositeSubscription(new List<IDisposable>
        {
            BitsRuntime.SubscribeRaw("zalsabex.broker.backup.set_in_minutes", context, onAnyChanged),
        });
    }
}
