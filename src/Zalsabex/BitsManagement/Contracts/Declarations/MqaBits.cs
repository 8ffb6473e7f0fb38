/*
 * Exposes three MQA settings read from BitsRuntime on each access: two switches and an untyped
 * list value. Subscribe hooks one callback to all three keys and returns them as one
 * CompositeSubscription.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Zalsabex.BitsManagement.Contracts.Declarations;

internal sealed class MqaBits : IMqaBits, ITypedBitGroup
{
    public string Path => "zalsabex.broker.mqa";

    /// <summary>
    /// Only this key carries the ".prod" suffix; it defaults to true.
    /// </summary>
    public bool Decoder => BitsRuntime.GetBool("zalsabex.broker.mqa.decoder.prod", true);

    /// <summary>
    /// Untyped value whose default comes from BitsRuntime.JsonDefault with the JSON text "[]", so
    /// callers cast or inspect the object themselves.
    /// </summary>
    public object? HidBlacklist => BitsRuntime.GetObject("zalsabex.broker.mqa.hid_blacklist", BitsRuntime.JsonDefault("[]"));

    public bool SettingForMqaUsbSupport => BitsRuntime.GetBool("zalsabex.broker.mqa.setting_for_mqa_usb_support", false);

    public IDisposable Subscribe(SynchronizationContext? context, Action onAnyChanged)
    {
        if (onAnyChanged == null) throw new ArgumentNullException(nameof(onAnyChanged));
        return new CompositeSubscription(new List<IDisposable>
        {
            BitsRuntime.SubscribeRaw("zalsabex.broker.mqa.decoder.prod", context, onAnyChanged),
            BitsRuntime.SubscribeRaw("zalsabex.broker.mqa.hid_blacklist", context, onAnyChanged),
            BitsRuntime.SubscribeRaw("zalsabex.broker.mqa.setting_for_mqa_usb_support", context, onAnyChanged)
        });
    }
}
