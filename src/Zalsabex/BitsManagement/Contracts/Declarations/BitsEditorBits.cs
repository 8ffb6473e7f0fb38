/*
 * Declares one boolean permission setting, false unless the runtime supplies another value, and
 * registers that same key when a caller subscribes for changes.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using Zalsabex.BitsManagement;

namespace Zalsabex.BitsManagement.Contracts.Declarations;

internal sealed class BitsEditorBits : IBitsEditorBits, ITypedBitGroup
{
    /// <summary>
    /// This path is nested under "zalsabex.base" and has its own group.
    /// </summary>
    public string Path => "zalsabex.base.bits_editor";

    public bool Allowed => BitsRuntime.GetBool("zalsabex.base.bits_editor.allowed", false);

    public IDisposable Subscribe(SynchronizationContext? context, Action onAnyChanged)
    {
        if (onAnyChanged is null) throw new ArgumentNullException(nameof(onAnyChanged));

        // The key is repeated here rather than taken from the property, so renaming one copy
        // without the other stops notifications.
        return new CompositeSubscription(new List<IDisposable>
        {
            BitsRuntime.SubscribeRaw("zalsabex.base.bits_editor.allowed", context, onAnyChanged),
        });
    }
}
