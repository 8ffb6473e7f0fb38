/*
 * Callback signature reporting whether a subscription is currently active.
 */
namespace Zalsabex.Audio.UPnP
{

  public delegate void SubscriptionStatusDelegate(bool is_subscribed);

}
