/*
 * Exposes two radio settings as read-through properties over BitsRuntime and lets a caller watch
 * both keys with one callback. Each getter queries BitsRuntime on every access and keeps no local
 * copy.
 */
#pragma warning disable 1591

using System;
using System.Collections.Generic;
using System.Threading;

namespace Zalsabex.BitsManagement.Contracts.Declarations
{
    internal sealed class RadioV2Bits : IRadioV2Bits, ITypedBitGroup
    {
        public string Path => "zalsabex.broker.radio_v2";

        public double Randomness
        {
            get { return BitsRuntime.GetDouble("zalsabex.broker.radio_v2.randomness", 0.5); }
        }

        /// <summary>
        /// Typed as object, and its fallback comes from BitsRuntime.JsonDefault applied to the JSON
        /// literal null rather than from a C# null.
        /// </summary>
        public object GenreRulesCsvUrl
        {
            get { return BitsRuntime.GetObject("zalsabex.broker.radio_v2.genre_rules_csv_url", BitsRuntime.JsonDefault("null")); }
        }

        public IDisposable Subscribe(SynchronizationContext context, Action onAnyChanged)
        {
            // Checked before any SubscribeRaw call, so a null callback throws without registering
            // anything.
            if (onAnyChanged == null) throw new ArgumentNullException(nameof(onAnyChanged));
            return new CompositeSubscription(new List<IDisposable>
            {
                BitsRuntime.SubscribeRaw("zalsabex.broker.radio_v2.randomness", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.radio_v2.genre_rules_csv_url", context, onAnyChanged),
            });
        }
    }
}
