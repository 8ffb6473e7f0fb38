/*
 * Maps a subscription promo between a loosely typed JSON object and typed properties, with Parse
 * reading the same six camel-case keys that ToJson writes.
 */
using System;
using Zalsabex.JSONExtensions;

namespace Zalsabex.Zenvenex;

public class SubscriptionPromo
{
    public string?    PromoCode { get; set; }
    public double?    PromoPrice { get; set; }
    public string?    Description { get; set; }
    public DateTime?  PromoStartsAt { get; set; }
    public DateTime?  PromoEndsAt { get; set; }
    public int?       RepeatPlanPeriods { get; set; }

    /// <summary>
    /// A null input returns null rather than an empty promo, while any other object yields an
    /// instance whose fields come from the optional getters.
    /// </summary>
    public static SubscriptionPromo? Parse(object? o)
    {
        if (o is null) return null;
        return new SubscriptionPromo
        {
            PromoCode         = o.GetOptString("promoCode"),
            PromoPrice        = o.GetOptDouble("promoPrice"),
            Description       = o.GetOptString("description"),
            PromoStartsAt     = o.GetOptDateTime("promoStartsAt"),
            PromoEndsAt       = o.GetOptDateTime("promoEndsAt"),
            RepeatPlanPeriods = o.GetOptInt("repeatPlanPeriods"),
        };
    }

    /// <summary>
    /// Only non-null properties become keys, so a promo with every field null serializes to an
    /// empty dictionary.
    /// </summary>
    public object ToJson()
    {
        var o = new Base.JDictionary();
        if (PromoCode != null)   o["promoCode"]         = PromoCode;
        if (PromoPrice != null)  o["promoPrice"]        = PromoPrice;
        if (Description != null) o["description"]       = Description;
        if (PromoStartsAt != null) o["promoStartsAt"]   = PromoStartsAt;
        if (PromoEndsAt != null)   o["promoEndsAt"]     = PromoEndsAt;
        if (RepeatPlanPeriods != null) o["repeatPlanPeriods"] = RepeatPlanPeriods;
        return o;
    }
}
