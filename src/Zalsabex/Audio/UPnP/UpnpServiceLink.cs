/*
 * Keeps one event subscription for a service in a single slot that threads update with
 * compare-and-swap. A subscription enters the slot through Adopt, SubscribeAsync or the renewal
 * helper; candidates that Adopt or SubscribeAsync reject are cancelled. Dispose swaps in a shared
 * TorndownMarker so that later publish attempts fail, while Subscription reports the marker as
 * null.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Base;

namespace Zalsabex.Audio.UPnP
{

  public sealed class UpnpServiceLink : IDisposable
  {
    /// <summary>
    /// Sentinel held in the slot after Dispose; reference comparison tells it apart from a real
    /// subscription.
    /// </summary>
    private static readonly IUpnpSubscription Torndown = new TorndownMarker();

    private readonly IUpnpEventSource _service;
    private readonly EventPropertyValueDelegate _on_properties;
    private IUpnpSubscription _subscription;

    public UpnpServiceLink(IUpnpEventSource service, EventPropertyValueDelegate on_properties)
    {
      _service = service ?? throw new ArgumentNullException(nameof(service));
      _on_properties = on_properties ?? throw new ArgumentNullException(nameof(on_properties));
    }

    public string ServiceId => _service.ServiceId;

    public IUpnpSubscription Subscription => Live(Volatile.Read(ref _subscription));

    public bool IsSubscribed => Subscription != null;

    private static IUpnpSubscription Live(IUpnpSubscription held)
    {
      return ReferenceEquals(held, Torndown) ? null : held;
    }

    /// <summary>
    /// Returns true only when the slot was empty. Offering the subscription already held returns
    /// false without cancelling it; any other loser is cancelled, including a subscription offered
    /// after Dispose.
    /// </summary>
    public bool Adopt(IUpnpSubscription subscription)
    {
      var winner = Interlocked.CompareExchange(ref _subscription, subscription, null);
      if (winner == null)
      {
        return true;
      }

      if (ReferenceEquals(winner, subscription))
      {
        return false;
      }

      try { subscription.Cancel(); } catch { }
      return false;
    }

    public async Task SubscribeAsync(Func<Func<IUpnpSubscription>, Task<IUpnpSubscription>> send)
    {
      // Any held value, including the torndown marker, means there is nothing to do.
      if (Volatile.Read(ref _subscription) != null)
      {
        return;
      }

      var fresh = await send(_service.Subscribe);
      if (fresh == null)
      {
        return;
      }

      // The handler is attached before publishing. If publishing loses to another subscription or
      // to Dispose, the handler is detached and the new subscription is cancelled.
      fresh.PropertyValuesUpdated += _on_properties;

      if (TryPublish(null, fresh))
      {
        return;
      }

      try { fresh.PropertyValuesUpdated -= _on_properties; } catch { }
      try { fresh.Cancel(); } catch { }
    }

    public Task<ActionResult> TryRenewAsync(
      Func<Func<ActionResult>, Task<ActionResult>> send,
      Func<Func<IUpnpSubscription>, Task<IUpnpSubscription>> send_sub,
      bool resubscribe = true,
      Action<string> log = null)
    {
      // Passes the current live subscription and TryPublish, which installs a value only if the
      // slot still holds the expected one.
      return SubscriptionRenewal.RenewAsync(
        _service,
        Subscription,
        _on_properties,
        TryPublish,
        send,
        () => send_sub(_service.Subscribe),
        resubscribe,
        log);
    }

    private bool TryPublish(IUpnpSubscription expected, IUpnpSubscription fresh)
    {
      return ReferenceEquals(Interlocked.CompareExchange(ref _subscription, fresh, expected), expected);
    }

    public void Dispose()
    {
      // The exchange makes disposal happen once, because a second call finds the marker and
      // returns.
      var held = Interlocked.Exchange(ref _subscription, Torndown);
      if (held == null || ReferenceEquals(held, Torndown))
      {
        return;
      }

      try { held.PropertyValuesUpdated -= _on_properties; } catch { }
      try { held.Dispose(); } catch { }
    }

    private sealed class TorndownMarker : IUpnpSubscription
    {
      public ActionResult TryRenew()
      {
        return new ActionResult(true, "link disposed");
      }

      public void Cancel()
      {
      }

      public void Dispose()
      {
      }

      public event EventPropertyValueDelegate PropertyValuesUpdated
      {
        add { }
        remove { }
      }

      public event SubscriptionStatusDelegate SubscriptionStatusChanged
      {
        add { }
        remove { }
      }
    }
  }
}
