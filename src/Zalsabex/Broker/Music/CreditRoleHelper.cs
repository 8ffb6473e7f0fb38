/*
 * Resolves credit role names to credit types through one shared Credits catalog, and converts
 * those types to the broker API and message enums. GetType and GetCreditRoles both look the role
 * up in the catalog. AllRoles enumerates every catalog role paired with its API type, which relies
 * on ToApi. The two converters map the same seven values one to one.
 */
using System;
using System.Collections.Generic;

using CreditRole = Zalsabex.Metadata.Credits.CreditRole;
using CreditType = Zalsabex.Metadata.Credits.CreditType;
using Credits = Zalsabex.Metadata.Credits.Credits;

namespace Zalsabex.Broker.Music
{
    static public class CreditRoleHelper
    {
        /// <summary>
        /// Returns the type of the first role the catalog gives for this name and ignores any
        /// further matches. The lookup must yield at least one role, or reading element zero
        /// throws.
        /// </summary>
        public static CreditType GetType(string role)
        {
            CreditRole[] creditRole = GetCreditRoles(role);

            return creditRole[0].Type;
        }

        public static IEnumerable<Tuple<string, Zalsabex.Broker.Api.CreditType>> AllRoles
        {
            // Iterator: the catalog is walked only when the caller enumerates, and each
            // enumeration walks it again.
            get
            {
                foreach (var credit in _credits.AllRoles)
                    yield return Tuple.Create(credit.Name, credit.Type.ToApi());
            }
        }
        public static Eldelin.Msg.Metadata.CreditType ToMETAMSG(this CreditType type)
        {
            switch(type)
            {
                case CreditType.Performer:        return Eldelin.Msg.Metadata.CreditType.Performer;
                case CreditType.Composer:         return Eldelin.Msg.Metadata.CreditType.Composer;
                case CreditType.MainPerformer:           return Eldelin.Msg.Metadata.CreditType.MainPerformer;
                case CreditType.Conductor:        return Eldelin.Msg.Metadata.CreditType.Conductor;
                case CreditType.Ensemble:         return Eldelin.Msg.Metadata.CreditType.Ensemble;
                case CreditType.Production:         return Eldelin.Msg.Metadata.CreditType.Production;
                case CreditType.Unknown:            return Eldelin.Msg.Metadata.CreditType.Unknown;

                // Any value outside the seven listed throws InvalidOperationException instead of
                // returning a default.
                default:
                    throw new InvalidOperationException();
            }
        }
        public static Zalsabex.Broker.Api.CreditType ToApi(this CreditType type)
        {
            switch (type)
            {
                case CreditType.Performer: return Zalsabex.Broker.Api.CreditType.Performer;
                case CreditType.Composer: return Zalsabex.Broker.Api.CreditType.Composer;
                case CreditType.MainPerformer: return Zalsabex.Broker.Api.CreditType.MainPerformer;
                case CreditType.Conductor: return Zalsabex.Broker.Api.CreditType.Conductor;
                case CreditType.Ensemble: return Zalsabex.Broker.Api.CreditType.Ensemble;
                case CreditType.Production: return Zalsabex.Broker.Api.CreditType.Production;
                case CreditType.Unknown: return Zalsabex.Broker.Api.CreditType.Unknown;

                default:
                    throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Built once by the static initializer before the class is first used, and shared by all
        /// callers.
        /// </summary>
        private static Credits _credits = new Credits(null);

        public static CreditRole[] GetCreditRoles(string role)
        {
            return _credits.GetCredit(role);
        }
    }
}
