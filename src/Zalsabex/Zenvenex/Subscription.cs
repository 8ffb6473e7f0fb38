/*
 * Holds a subscription's state and converts it between a loosely typed object and a JDictionary.
 * The nested plan and promo are handed to SubscriptionPlan and SubscriptionPromo for both
 * directions. Parse reads every field as optional. ToJson writes the nullable fields only when
 * they are set.
 */
namespace Zalsabex.Zenvenex
{
	using System;
	using Base;
	using Zalsabex.JSONExtensions;

	public class Subscription
	{
		public string? Id { get; set; }
		public string? LegacySubscriptionId { get; set; }
		public string? Status { get; set; }
		public bool CancelsAtPeriodEnd { get; set; }
		public bool IsContentAccessible { get; set; }
		public DateTime? CreatedAt { get; set; }
		public DateTime? OriginalStartedAt { get; set; }
		public DateTime? StartedAt { get; set; }
		public DateTime? EndsAt { get; set; }
		public SubscriptionPlan? Plan { get; set; }
		public SubscriptionPromo? Promo { get; set; }
		public string? Gateway { get; set; }
		public bool IsTrialAvailable { get; set; }
		public bool AllowAddNewSubscription { get; set; }
		public bool PromoPriceIsActive { get; set; }

		/// <summary>
		/// Prefers the plan's PlanId and falls back to its Id. The result is null when there is no
		/// plan or when both values are null.
		/// </summary>
		public string? PlanId => Plan?.PlanId ?? Plan?.Id;

		public static Subscription? Parse(object? o)
		{
			if (o == null) return null;

			return new Subscription
			{
				Id = o.GetOptString("id"),
				LegacySubscriptionId = o.GetOptString("legacySubscriptionId"),
				Status = o.GetOptString("status"),
				CancelsAtPeriodEnd = o.GetOptBool("cancelsAtPeriodEnd") ?? false,
				IsContentAccessible = o.GetOptBool("isContentAccessible") ?? false,
				CreatedAt = o.GetOptDateTime("createdAt"),
				OriginalStartedAt = o.GetOptDateTime("originalStartedAt"),
				StartedAt = o.GetOptDateTime("startedAt"),
				EndsAt = o.GetOptDateTime("endsAt"),
				Plan = SubscriptionPlan.Parse(o.GetOptObject("plan")),
				Promo = SubscriptionPromo.Parse(o.GetOptObject("promo")),
				Gateway = o.GetOptString("gateway"),
				IsTrialAvailable = o.GetOptBool("isTrialAvailable") ?? false,
				AllowAddNewSubscription = o.GetOptBool("allowAddNewSubscription") ?? false,
				PromoPriceIsActive = o.GetOptBool("promoPriceIsActive") ?? false
			};
		}

		public object ToJson()
		{
			var o = new JDictionary();
			if (Id != null) o["id"] = Id;
			if (LegacySubscriptionId != null) o["legacySubscriptionId"] = LegacySubscriptionId;
			if (Status != null) o["status"] = Status;
			// Boolean flags are always written. A subscription parsed without a flag therefore
			// writes it back as an explicit false.
			o["cancelsAtPeriodEnd"] = CancelsAtPeriodEnd;
			o["isContentAccessible"] = IsContentAccessible;
			// Nullable dates, strings and nested objects are left out when unset rather than
			// written as null.
			if (CreatedAt.HasValue) o["createdAt"] = CreatedAt;
			if (OriginalStartedAt.HasValue) o["originalStartedAt"] = OriginalStartedAt;
			if (StartedAt.HasValue) o["startedAt"] = StartedAt;
			if (EndsAt.HasValue) o["endsAt"] = EndsAt;
			if (Plan != null) o["plan"] = Plan.ToJson();
			if (Promo != null) o["promo"] = Promo.ToJson();
			if (Gateway != null) o["gateway"] = Gateway;
			o["isTrialAvailable"] = IsTrialAvailable;
			o["allowAddNewSubscription"] = AllowAddNewSubscription;
			o["promoPriceIsActive"] = PromoPriceIsActive;
			return o;
		}
	}
}
