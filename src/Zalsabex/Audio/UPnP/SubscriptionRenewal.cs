/*
 * Keeps an event subscription alive. It first tries to renew the existing one and, if that fails
 * and resubscribe allows it, replaces it with a new one. try_publish(expected, replacement)
 * decides whether a replacement takes the slot this call started from. A false result means
 * another renewal has already superseded it, so the new subscription is cancelled. ActionResult's
 * first argument is the failure flag.
 */
using System;
using System.Threading.Tasks;

namespace Zalsabex.Audio.UPnP
{
	public static class SubscriptionRenewal
	{
		public static async Task<ActionResult> RenewAsync(
			IUpnpEventSource service,
			IUpnpSubscription existing,
			EventPropertyValueDelegate on_properties,
			Func<IUpnpSubscription, IUpnpSubscription, bool> try_publish,
			Func<Func<ActionResult>, Task<ActionResult>> send,
			Func<Task<IUpnpSubscription>> subscribe,
			bool resubscribe = true,
			Action<string> log = null)
		{
			// Kept as the expected current value for every try_publish call, even after existing
			// is cancelled.
			var started_from = existing;

			if (existing != null)
			{
				var renew_result = await send(existing.TryRenew);

				log?.Invoke($"try renew after renew: {service.ServiceId}, failed: {renew_result.Failed}");

				if (!renew_result.Failed || !resubscribe) {
					return new ActionResult(renew_result);
				}

				// Cleanup errors are swallowed so they cannot stop the resubscribe.
				try {
					existing.PropertyValuesUpdated -= on_properties;
				} catch {}
				try {
					existing.Cancel();
				} catch {}
			}

			var new_sub = await subscribe();

			if (new_sub == null)
			{
				// Clears the published slot, if it still holds the old subscription.
				try_publish(started_from, null);
				return new ActionResult(true, "resubscribe failed");
			}

			if (!try_publish(started_from, new_sub))
			{
				log?.Invoke("try renew superseded, discarding subscription: " + service.ServiceId);
				try {
					new_sub.Cancel();
				} catch {}
				return new ActionResult(true, "renewal superseded");
			}

			// There is no timeout, so the method waits until the first status change. TrySetResult
			// ignores later changes. Continuations run asynchronously, so the code after the await
			// does not execute inside the event handler.
			var wait_for_active = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

			SubscriptionStatusDelegate status = (x) => wait_for_active.TrySetResult(x);

			new_sub.PropertyValuesUpdated += on_properties;
			new_sub.SubscriptionStatusChanged += status;

			var success = await wait_for_active.Task;

			new_sub.SubscriptionStatusChanged -= status;

			log?.Invoke($"try renew end, service reset: {service.ServiceId}, subscribed: {success}");

			if (!success) {
				// Withdraws the failed subscription, but only if it is still the published one.
				try_publish(new_sub, null);
				try {
					new_sub.PropertyValuesUpdated -= on_properties;
				} catch {}
				try {
					new_sub.Cancel();
				} catch {}
			}

			return new ActionResult(!success, null);
		}
	}
}
