/*
 * Defines a service that can open an event subscription, and the subscription contract: renewal,
 * cancellation, disposal, and events for property changes and subscription status.
 */
using System;
using System.Collections.Generic;

namespace Zalsabex.Audio.UPnP
{

  public delegate void EventPropertyValueDelegate(List<KeyValuePair<string, string>> keyvals);

  public interface IUpnpEventSource
  {
    string ServiceId { get; }

    IUpnpSubscription Subscribe();
  }

  public interface IUpnpSubscription : IDisposable
  {
    ActionResult TryRenew();

    void Cancel();

    event EventPropertyValueDelegate PropertyValuesUpdated;

    event SubscriptionStatusDelegate SubscriptionStatusChanged;
  }
}
