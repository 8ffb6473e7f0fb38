/*
 * Classifies a Credit as musical, production or composer work. Each Credit overload first returns
 * false when the performer id type is PerformerIdTypeLax, and otherwise passes the credit's type
 * to the matching CreditType? overload.
 */
using System;
using Eldelin.Msg.Metadata;

namespace Eldelin.Metadata
{
    public static class CreditUtil
    {
        public static bool IsMusicalCredit(Credit cr)
        {
            // Lax performer ids make any credit non-musical whatever its type, so the switch below
            // is not reached for them and cannot throw.
            if (cr.PerformerId.Type == Eldelin.Msg.Metadata.PerformerIdType.PerformerIdTypeLax)
                return false; 
            return IsMusicalCredit(cr.Type);
        }

        public static bool IsMusicalCredit(CreditType? creditType)
        {
            if (creditType != null)
                switch ((CreditType)creditType)
                {
                    case CreditType.Performance:
                    case CreditType.Conductor:
                    case CreditType.Soloist:
                    case CreditType.Director:
                        return true;
                    case CreditType.Song:
                    case CreditType.Source:
                    case CreditType.Production:
                        return false;
                }
            // A null type, or any value outside the seven listed cases, reaches this throw instead
            // of returning false.
            throw new InvalidOperationException();
        }

        public static bool IsProductionCredit(Credit cr)
        {
            if (cr.PerformerId.Type == Eldelin.Msg.Metadata.PerformerIdType.PerformerIdTypeLax)
                return false;
            return IsProductionCredit(cr.Type);
        }

        public static bool IsProductionCredit(CreditType? creditType)
        {
            // Null compares unequal here, so a missing type gives false, unlike IsMusicalCredit,
            // which throws.
            return creditType == CreditType.Production;
        }
        public static bool IsComposerCredit(Credit cr)
        {
            if (cr.PerformerId.Type == Eldelin.Msg.Metadata.PerformerIdType.PerformerIdTypeLax)
                return false;
            return IsComposerCredit(cr.Type);
        }

        public static bool IsComposerCredit(CreditType? creditType)
        {
            return creditType == CreditType.Song;
        }
    }
}
