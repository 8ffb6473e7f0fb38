/*
 * Exposes one JSON-backed setting whose default is built from the JSON text null, fetched from
 * BitsRuntime on each get, and a Subscribe for that one key.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Zalsabex.BitsManagement;

namespace Zalsabex.BitsManagement.Contracts.Declarations
{
    internal sealed class DropboxBits : IDropboxBits, ITypedBitGroup
    {
        public string Path => "zalsabex.broker.core.dropbox";

        /// <summary>
        /// The property type is nullable to match that JSON null default, unlike the non-nullable
        /// Object list settings in CoreBits.
        /// </summary>
        public Object? TokenRefreshSeconds => BitsRuntime.GetObject("zalsabex.broker.core.dropbox.token_refresh_seconds", BitsRuntime.JsonDefault("null"));

        public IDisposable Subscribe(SynchronizationContext? context, Action onAnyChanged)
        {
            if (onAnyChanged == null) throw new ArgumentNullException(nameof(onAnyChanged));
            return new CompositeSubscription(new List<IDisposable>
            {
                BitsRuntime.SubscribeRaw("zalsabex.broker.core.dropbox.token_refresh_seconds", context, onAnyChanged)
            });
        }
    }
}
