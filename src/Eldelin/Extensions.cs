/*
 * Converts both nullable date forms into message DateTime values, giving null when no date is
 * present.
 */
using Eldelin.Msg.Common;
using Zalsabex;

namespace Eldelin
{
    public static class Extensions
    {
        #region Public Methods

        public static Msg.Common.DateTime? ToMessage(this NullDate date)
        {
            return date == null ? null : new Msg.Common.DateTime(date);
        }

        public static Msg.Common.DateTime? ToMessage(this NullDateValue date)
        {
            // Absence is read from Exists here, not from a null reference.
            return date.Exists ? new Msg.Common.DateTime(date) : null;
        }

        #endregion
    }
}
