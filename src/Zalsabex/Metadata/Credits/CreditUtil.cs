/*
 * Classifies credits by credit type and role name. Each check that takes a Credit first returns
 * false when its PerformerId.Type is 99, then defers to the CreditType or role-name overload.
 * Notable production roles come from one fixed set built once in the static constructor, and every
 * role comparison is an exact, case-sensitive string match.
 */
using System;
using System.Collections.Generic;

namespace Zalsabex.Metadata.Credits
{
    public static class CreditUtil
    {
        public static HashSet<string> NotableProductionRoles { get; private set; }

        /// <summary>
        /// The set uses the default string comparer, so a role must match an entry's spelling and
        /// case exactly: "Producer" matches, but "producer" does not.
        /// </summary>
        static CreditUtil()
        {
            NotableProductionRoles =
                    new HashSet<string>(new string[] {
                    "Arrangement Director", "Audio Production", "Compilation",
                    "Compilation Producer", "Curation", "Director", "Editor",
                    "Engineer", "Liner Notes", "Mastering", "Mixing",
                    "Mixing Engineer", "Mixing Producer", "Music Director",
                    "Music Supervisor", "Original Album Producer",
                    "Original Engineering", "Original Idea", "Original Lyrics",
                    "Original Mix", "Original Recording Producer", "Producer",
                    "Recording", "Remastering", "Remix Producer", "Remixing",
                    "Score Producer", "Soundtrack Producer", "Transcription",
                    "Vocal Director" });
        }

        public static bool IsMusicalCredit(Credit cr)
        {
            if (cr.PerformerId.Type == 99)
                return false;
            return IsMusicalCredit(cr.Type);
        }

        /// <summary>
        /// Any CreditType value not named in the switch, such as an out-of-range integer cast to
        /// the enum, reaches the throw instead of returning a result.
        /// </summary>
        public static bool IsMusicalCredit(CreditType type)
        {
            switch (type)
            {
                case CreditType.MainPerformer:
                case CreditType.Performer:
                case CreditType.Conductor:
                case CreditType.Ensemble:
                    return true;
                case CreditType.Composer:
                case CreditType.Production:
                case CreditType.Unknown:
                    return false;
            }
            throw new InvalidOperationException();
        }

        public static bool IsProductionCredit(Credit cr)
        {
            if (cr.PerformerId.Type == 99)
                return false;
            return IsProductionCredit(cr.Type);
        }

        public static bool IsProductionCredit(CreditType type)
        {
            return type == CreditType.Production;
        }

        /// <summary>
        /// A credit needs both the Production type and a role in NotableProductionRoles. A
        /// Production credit with the role "Vocals" returns false.
        /// </summary>
        public static bool IsNotableProductionCredit(Credit cr)
        {
            if (cr.PerformerId.Type == 99)
                return false;
            if (cr.Type != CreditType.Production)
                return false;

            return NotableProductionRoles.Contains(cr.Role);
        }

        /// <summary>
        /// Unlike IsNotableProductionCredit, this checks only the role name and ignores the credit
        /// type and performer.
        /// </summary>
        public static bool IsNotableProductionRole(string role)
        {
            return NotableProductionRoles.Contains(role);
        }

        public static bool IsComposerCredit(Credit cr)
        {
            if (cr.PerformerId.Type == 99)
                return false;
            return IsComposerCredit(cr.Type);
        }

        public static bool IsComposerCredit(CreditType type)
        {
            return type == CreditType.Composer;
        }

        /// <summary>
        /// The call goes through IsComposerCredit(Credit), so the PerformerId.Type check runs here
        /// too before the role name is tested.
        /// </summary>
        public static bool IsMainComposerCredit(Credit cr)
        {
            if (!IsComposerCredit(cr))
                return false;
            return IsMainComposerCreditRole(cr.Role);
        }

        public static bool IsMainComposerCreditRole(string role)
        {
            return (role == "Composer" ||
                    role == "Lyricist" ||
                    role == "Librettist" ||
                    role == "Previous Attribution");
        }

        public static bool IsMainArrangerCreditRole(string role)
        {
            return (role == "Arranger" ||
                    role == "Orchestration");
        }
    }
}
