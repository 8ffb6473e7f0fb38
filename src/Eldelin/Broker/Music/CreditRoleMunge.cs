/*
 * Maps metadata credit types to the broker's music CreditType, deriving the metadata type from a
 * role string when none is passed, and lists every known role with its mapped type.
 */
using System;
using System.Collections.Generic;
using Eldelin.Broker.Api;
using Zalsabex.Broker.Api;
using Zalsabex.Broker;
using Zalsabex.Broker.Music;

namespace Eldelin.Broker.Music
{
    public static class CreditRoleMunge
    {
        public static CreditType GetCreditType(String role, Eldelin.Msg.Metadata.CreditType? type = null)
        {
            // An explicit type takes precedence; the role string is looked up only when type is
            // null.
            switch (type ?? Eldelin.Metadata.CreditTypeMunge.GetCreditType(role))
            {
                case Eldelin.Msg.Metadata.CreditType.CreditTypeMusicPerformer:
                    return CreditType.Performer;
                case Eldelin.Msg.Metadata.CreditType.CreditTypeMusicPublisher:
                    return CreditType.Publisher;
				case Eldelin.Msg.Metadata.CreditType.CreditTypeMusicConductor:
					return CreditType.Conductor;
				case Eldelin.Msg.Metadata.CreditType.CreditTypeMusicArranger:
					return CreditType.Arranger;
				case Eldelin.Msg.Metadata.CreditType.CreditTypeMusicProducer:
					return CreditType.Producer;
				case Eldelin.Msg.Metadata.CreditType.CreditTypeMusicOther:
					return CreditType.Other;
				case Eldelin.Msg.Metadata.CreditType.CreditTypeMusicLabel:
					return CreditType.Label;
            }

            // Any metadata credit type outside the seven music cases throws, including one
            // obtained from the role lookup.
            throw new InvalidOperationException();
        }

        public static IEnumerable<Tuple<String, CreditType>> AllRoles
        {
            get
            {
                foreach (var role in Eldelin.Metadata.CreditTypeMunge.AllRoles)
                {
                    // Each role's listed type is passed along with its name, so the mapping does
                    // not depend on looking the name up again. The sequence is lazy, so an
                    // unmapped type throws during enumeration.
                    yield return Tuple.Create(role.Item1, GetCreditType(role.Item1, role.Item2));
                }
            }
        }

    }
}
